/*
 * Tests the hero's walking in a started house. Clicks on rooms start a path, and Engine.RunFrame
 * steps it while the tests check animation names, facing, position, room data, doors, shadow masks
 * and notifications. One test builds a small WayPoint graph by hand to check findWay. posted
 * registers a list that collects a notification's senders, so it must be called before the action
 * that posts.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WalkingTests : GameTest
{
    static DbObject heroRow() => row("character", "id", "1");
    static RoomTrigger door(string path) => Scenes.find(path).GetComponent<RoomTrigger>();
    static BaseSkeletonAnimation body(Character hero) => hero.transform.FindChild("main").GetComponent<BaseSkeletonAnimation>();
    static string anim(Character hero) => body(hero).skeletonAnimation.AnimationName;
    /// <summary>
    /// The redirect test expects these objects while a path is changed mid-walk and none after
    /// arrival.
    /// </summary>
    static int temps() => GameObject.FindGameObjectsWithTag("temp_waypoint_character").Length;

    static List<object> posted(string name)
    {
        List<object> senders = new List<object>();
        NotificationCenter.getI.addCallback(name, senders.Add);
        return senders;
    }

    [Fact]
    public void clickWalksHeroUpTheStairsIntoTheRoom()
    {
        // The hero starts on floor 49, and quest_1 is set to wait for goto_r_50, so reaching
        // floor_50/room_right finishes it.
        put(heroRow(), "floor_name", "floor_49");
        DbObject quest = row("quests", "name", "quest_1");
        quest.setDataValue("state", "2");
        put(quest, "a2", "goto_r_50");
        Character hero = startHouse();
        List<object> arrivals = posted("characterComesToRoom");
        HashSet<string> states = new HashSet<string>();
        bool facedLeft = false;

        Scenes.click(Scenes.find("floor_50/room_right"));
        // The 1000-frame cap ends the loop even if he never stops.
        for (int i = 0; i < 1000 && hero.pathfinder.isMoving; i++)
        {
            states.Add(anim(hero));
            facedLeft |= body(hero).isFlippedX;
            Engine.RunFrame();
        }

        // Only walk and walk_stairs_up may appear. He faces left at some point, then ends
        // unflipped and idle.
        Assert.Equal(new HashSet<string> { "walk", "walk_stairs_up" }, states);
        Assert.True(facedLeft);
        Assert.False(body(hero).isFlippedX);
        Assert.Equal("idle", anim(hero));
        Assert.Equal("floor_50/room_right", hero.model.floor_name + "/" + hero.model.room_name);
        Assert.True(hero.transform.position == Scenes.find("floor_50/room_right/waypoint").transform.position);
        Assert.Single(arrivals);
        Transform masks = hero.transform.FindChild("shadow_masks");
        Assert.True(masks.FindChild("right_room_mask").gameObject.activeInHierarchy);
        Assert.False(masks.FindChild("left_room_mask").gameObject.activeInHierarchy);
        // The floor_49 left door stays open. The target room's door is closed with him inside.
        Assert.True(door("floor_49/left_trigger").isOpened);
        Assert.False(door("floor_50/right_trigger").isOpened);
        Assert.True(door("floor_50/right_trigger").charIsHere);
        Assert.Equal("finished", row("quests", "name", "quest_1").getDataValue("state"));
        Assert.Equal("True", row("achievements", "name", "achievement_35").getDataValue("is_unlocked"));
    }

    [Fact]
    public void lockedRoomIsToldNotEntered()
    {
        Character hero = startHouse();
        List<object> locked = posted("clickedLockedRoom");
        Vector3 at = hero.transform.position;

        Scenes.click(Scenes.find("floor_2/room_right"));
        runSeconds(1);

        Assert.Single(locked);
        // The locked floor_2 right room posts once and shows this line for 4 s; he stays put on
        // floor_3.
        Assert.Equal("Locked. I need a key.", hero.talker.currentText);
        Assert.Equal(4f, hero.talker.showTime);
        Assert.False(hero.pathfinder.isMoving);
        Assert.True(hero.transform.position == at);
        Assert.Equal("floor_3", hero.model.floor_name);
    }

    [Fact]
    public void speedSwitcherStepsOnFromHisSavedWalkingSpeed()
    {
        // Saved speed 3 becomes 4 on one click. The first frame of walking then moves him 4 * 70 *
        // deltaTime from x -200. Example: a 0.02 s frame gives 5.6.
        put(heroRow(), "moveSpeed", "3");
        Character hero = startHouse();
        List<object> changed = posted("gameplaySpeedChanged");
        GameObject switcher = GameObject.Find("UI").transform.FindChild("speed_switcher").gameObject;

        Scenes.click(switcher);
        Assert.Single(changed);
        Assert.Equal(4f, hero.model.moveSpeed);
        Scenes.click(Scenes.find("floor_3/room_center"));
        Assert.Equal(-200 + 4 * 70 * Time.deltaTime, hero.transform.position.x, 3);

        // After two more clicks the pathfinder speed is back at 3, and the next frame moves 3 * 70
        // * deltaTime.
        Scenes.click(switcher);
        Scenes.click(switcher);
        float x = hero.transform.position.x;
        Engine.RunFrame();
        Assert.Equal(3f, hero.pathfinder.moveSpeed);
        Assert.Equal(x + 3 * 70 * Time.deltaTime, hero.transform.position.x, 3);
    }

    [Fact]
    public void findWayGivesTheShortestChainOrNothing()
    {
        GameObject[] p = new GameObject[6];
        for (int i = 0; i < p.Length; i++) p[i] = new GameObject("p" + i);
        // Points 0 to 4 form a ring and point 5 has no links. From 0, the way to 3 through 4 takes
        // two steps instead of three through 1 and 2.
        int[][] links = { new[] { 1, 4 }, new[] { 0, 2 }, new[] { 1, 3 }, new[] { 2, 4 }, new[] { 0, 3 }, new int[0] };
        for (int i = 0; i < p.Length; i++)
            p[i].AddComponent<WayPoint>().connectedPoints = System.Array.ConvertAll(links[i], j => p[j]);
        WayPoint start = p[0].GetComponent<WayPoint>();

        // The way is listed from the target back, without the start: p3 then p4.
        Assert.Equal(new object[] { p[3], p[4] }, start.findWay(p[3], 0, 0, null).ToArray());
        // An unreachable point and the start itself both give an empty way.
        Assert.Empty(start.findWay(p[5], 0, 0, null));
        Assert.Empty(start.findWay(p[0], 0, 0, null));
    }

    [Fact]
    public void clickOnHisOwnRoomOrOneNoWayReachesLeavesHimStanding()
    {
        Character hero = startHouse();
        // Emptying point_door's links cuts floor_3's right room off from the rest.
        Scenes.find("floor_3/room_right/point_door").GetComponent<WayPoint>().connectedPoints = new GameObject[0];

        // Neither the cut-off room nor room_left starts a walk; the reachable room_center does.
        Scenes.click(Scenes.find("floor_3/room_right"));
        Scenes.click(Scenes.find("floor_3/room_left"));
        runSeconds(1);
        Assert.False(hero.pathfinder.isMoving);
        Assert.Equal("idle", anim(hero));

        Scenes.click(Scenes.find("floor_3/room_center"));
        Scenes.settle(false);
        Assert.Equal("room_center", hero.model.room_name);
    }

    [Fact]
    public void clickWhileWalkingRedirectsFromWhereHeStands()
    {
        Character hero = startHouse();
        Scenes.click(Scenes.find("floor_2/room_left"));
        // He waits until he is on the stairs going down (at most 300 frames), then keeps walking
        // 0.2 s more.
        for (int i = 0; i < 300 && anim(hero) != "walk_stairs_down"; i++) Engine.RunFrame();
        runSeconds(0.2f);
        Assert.False(body(hero).isFlippedX);

        // Redirecting upward turns him around on the next frame and adds temporary waypoints.
        Scenes.click(Scenes.find("floor_4/room_left"));
        Engine.RunFrame();
        Assert.Equal("walk_stairs_up", anim(hero));
        Assert.True(body(hero).isFlippedX);
        Assert.NotEqual(0, temps());

        runSeconds(0.1f);
        float y = hero.transform.position.y;
        // A second redirect mid-stairs keeps him climbing from where he stands instead of
        // restarting.
        Scenes.click(Scenes.find("floor_4/room_right"));
        Engine.RunFrame();
        Assert.Equal("walk_stairs_up", anim(hero));
        Assert.True(hero.transform.position.y > y);

        Scenes.settle(false);
        Assert.Equal("floor_4/room_right", hero.model.floor_name + "/" + hero.model.room_name);
        // Arriving clears every temporary waypoint.
        Assert.Equal(0, temps());
    }

    [Fact]
    public void doorOfTheRoomAheadOpensThenClosesBehindHim()
    {
        // Starting in room_center, walking right must open the right door on the way and post
        // enemyInRoom once.
        put(heroRow(), "room_name", "room_center");
        Character hero = startHouse();
        List<object> enemies = posted("enemyInRoom");
        RoomTrigger right = door("floor_3/right_trigger");
        bool seenOpen = false;

        Scenes.click(Scenes.find("floor_3/room_right"));
        for (int i = 0; i < 300 && hero.pathfinder.isMoving; i++)
        {
            seenOpen |= right.isOpened;
            Engine.RunFrame();
        }

        Assert.True(seenOpen);
        Assert.Single(enemies);
        // Once he is in, the door is closed again, charIsHere is false and the hall door never
        // opened.
        Assert.False(right.isOpened);
        Assert.False(right.charIsHere);
        Assert.False(door("floor_3/hall_trigger").isOpened);
    }
}
