using UnityEngine;

/// <summary>
/// A room of the house that the player clicks to send the hero there. A locked room is not entered:
/// the hero tells its problem instead.
/// </summary>
public class AreaClick : MonoBehaviour {

    public bool isLocked;

    // The talk key the hero says when the locked room is clicked.
    public string problem;

    private void Awake()
    {
        gameObject.AddComponent<tk2dUIItem>().OnDown += clicked;
    }

    private void clicked()
    {
        if (isLocked)
        {
            NotificationCenter.getI.postNotification("clickedLockedRoom", this);
        }
        else
        {
            NotificationCenter.getI.postNotification("areaClicked", gameObject);
        }
    }

    /// <summary>
    /// The hero walks up to this room: its door opens and the room checks for enemies.
    /// </summary>
    public void checkByPathfinder()
    {
        RoomTrigger door = getDoor();
        if (door != null)
        {
            door.openDoor();
        }
        GetComponent<AreaObjects>().checkForEnemies();
    }

    /// <summary>
    /// room_left and room_right have left_trigger and right_trigger on their floor, the hall
    /// (room_center) hall_trigger; null when the floor has none for this room.
    /// </summary>
    public RoomTrigger getDoor()
    {
        Transform trigger = transform.parent.FindChild(name.Substring("room_".Length).Replace("center", "hall") + "_trigger");
        return trigger == null ? null : trigger.GetComponent<RoomTrigger>();
    }
}
