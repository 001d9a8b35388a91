using UnityEngine;
using System;

/// <summary>
/// The door of a room (left_, right_, home_ or hall_trigger under a floor); it also knows whether
/// the hero is in that room.
/// </summary>
public class RoomTrigger : MonoBehaviour {

    public bool charIsHere;

    public bool isOpened;

    public void openDoor()
    {
        isOpened = true;
        Character.getInstance().eventSounds.ReceiveEvent("door_open");
    }

    public void closeDoor(bool isSilent_in)
    {
        isOpened = false;
        if (!isSilent_in)
        {
            Character.getInstance().eventSounds.ReceiveEvent("door_close");
        }
    }

    /// <summary>
    /// The hero is now in this room. Unless silent (as when he is placed there at the start), the
    /// entry is reported to the quests, the hall counting as the center room.
    /// </summary>
    public void charHere(bool isSilent_in)
    {
        charIsHere = true;
        if (isSilent_in) return;

        string room = name.Substring(0, name.IndexOf("_trigger")).Replace("hall", "center");
        QuestsManager.getI.heroComesToRoom(Convert.ToInt32(transform.parent.name.Substring("floor_".Length)), room);
    }
}
