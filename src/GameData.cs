using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Builds the room objects of the House scene from the "room_objects" rows and puts the hero in his
/// saved room.
/// </summary>
public class GameData : MonoBehaviour {

    private AreaObjects startRoom;

    private void Start()
    {
        Transform level = GameObject.Find("Level").transform;
        foreach (DbObject dbRoomObject in DbManager.instance.fetch("room_objects"))
        {
            Transform floor = level.FindChild("floor_" + dbRoomObject.getDataValue("floor_index"));
            if (floor != null)
            {
                addRoomObject(floor.gameObject, dbRoomObject, Convert.ToInt32(dbRoomObject.getDataValue("floor_index")), null);
            }
        }

        Character character = Character.getInstance();
        Transform room = level.FindChild(character.model.floor_name).FindChild(character.model.room_name);
        GameObject waypoint = room.FindChild("waypoint").gameObject;
        character.setCurrentWayPoint(waypoint);
        character.pathfinder.targetWayPoint = waypoint;
        character.transform.position = waypoint.transform.position;
        RoomTrigger door = room.GetComponent<AreaClick>().getDoor();
        if (door != null)
        {
            door.charHere(true);
        }
        // Checked once Character.Start has run too: a fight there begins as on arrival.
        startRoom = room.GetComponent<AreaObjects>();
        Invoke("checkStartRoom", 0);
    }

    private void checkStartRoom()
    {
        startRoom.checkForEnemies();
        if (Character.getInstance().isNearEnemy)
        {
            Character.getInstance().fightingManager.checkEnemiesAttackFirst();
        }
    }

    /// <summary>
    /// Builds the row's object from its prefab under floor/room_&lt;room&gt;/ ("enemies" for an enemy,
    /// else "objects") at x, y, with its interactive component configured from the row.
    /// </summary>
    public void addRoomObject(GameObject floorObj_in, DbObject roomObjectData_in, int floorIndex_in, ArrayList knownRooms_in)
    {
        string room = roomObjectData_in.getDataValue("room");
        string containerName = roomObjectData_in.getDataValue("type") == "enemy" ? "enemies" : "objects";
        Transform container = floorObj_in.transform.FindChild("room_" + room).FindChild(containerName);

        GameObject roomObject = (GameObject)Instantiate(Resources.Load(roomObjectData_in.getDataValue("prefab")));
        roomObject.name = roomObjectData_in.getDataValue("name");
        roomObject.transform.parent = container;
        roomObject.transform.localPosition = new Vector3(float.Parse(roomObjectData_in.getDataValue("x")), float.Parse(roomObjectData_in.getDataValue("y")));

        string componentName = roomObjectData_in.getDataValue("interactive_component");
        if (componentName == string.Empty) return;

        BaseInteractiveComponent interactiveComponent = (BaseInteractiveComponent)roomObject.AddComponent(Type.GetType(componentName));
        interactiveComponent.floorNum = floorIndex_in;
        interactiveComponent.configurate(roomObjectData_in, knownRooms_in != null && knownRooms_in.Contains(room));
    }
}
