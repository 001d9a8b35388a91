using UnityEngine;
using Xunit;

public class HouseTests : GameTest
{
    [Fact]
    public void heroWalksToARoomOnAnotherFloor()
    {
        Character hero = startHouse();

        Scenes.click(Scenes.find("floor_5/room_left"));
        Scenes.settle(true);

        Assert.Equal("floor_5", hero.model.floor_name);
        Assert.Equal("room_left", hero.model.room_name);
        Assert.True(hero.transform.position == Scenes.find("floor_5/room_left/waypoint").transform.position);
    }
}
