/*
 * generateData stores the floor count and starts the generateFloors coroutine. That coroutine
 * reads the objects_storage rows once, then for each floor waits a frame, inserts the floor row
 * and three room rows, and raises onFloorGenerated_evnt with that floor's index. After the last
 * floor it calls flush and then raises onAllGenerated_evnt. The instance property builds its own
 * host GameObject the first time it is read while none exists.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Fills the house for a new game over several frames, one floor a frame: a "floors" row and, for
/// each room, a random objects_storage entry as a room_objects row.
/// </summary>
public class RandomDataGenerator : MonoBehaviour {

    public event Action<int> onFloorGenerated_evnt;
    public event Action<RandomDataGenerator> onAllGenerated_evnt;

    private int floorsCount;

    private System.Random rnd = new System.Random();

    private static RandomDataGenerator _instance;
    public static RandomDataGenerator instance
    {
        get
        {
            if (_instance == null)
            {
                // The component lives on a new GameObject named "RandomDataGenerator", so any
                // caller can start generation without setting up a scene object.
                _instance = new GameObject("RandomDataGenerator").AddComponent<RandomDataGenerator>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Starts the generation; the first floor is made on the next frame.
    /// </summary>
    public void generateData(int floorsCount_in)
    {
        floorsCount = floorsCount_in;
        // The coroutine is started by name, so renaming generateFloors means changing this string
        // too.
        StartCoroutine("generateFloors");
    }

    private IEnumerator generateFloors()
    {
        ArrayList arrListStorage = DbManager.instance.fetch("objects_storage");
        string[] rooms = { "left", "center", "right" };

        // Floors are numbered from 1, matching the "floor_" + index names GameData looks up. A
        // count of 0 or less builds no floors but still flushes and raises onAllGenerated_evnt.
        for (int floorIndex = 1; floorIndex <= floorsCount; floorIndex++)
        {
            // This wait comes before each floor is built, so even the first floor is made a frame
            // after generateData. Yielding a value that is neither null nor a yield instruction
            // makes Unity wait one frame.
            yield return Time.deltaTime;

            DbObject dbFloor = new DbObject("floors");
            dbFloor.setDataValue("floor_index", floorIndex);
            DbManager.instance.insert(dbFloor, false);

            foreach (string room in rooms)
            {
                // Next(0, Count) gives an index from 0 to Count - 1, so with 3 storage rows each
                // room gets row 0, 1 or 2. Rooms draw independently, so the same entry can fill
                // several rooms.
                DbObject dbStorage = arrListStorage[rnd.Next(0, arrListStorage.Count)] as DbObject;
                DbObject dbRoomObject = new DbObject("room_objects");
                dbRoomObject.setDataValue("floor_index", floorIndex);
                dbRoomObject.setDataValue("room", room);
                dbRoomObject.setDataValue("x", 0);
                dbRoomObject.setDataValue("y", 0);
                dbRoomObject.setDataValue("name", dbStorage.getDataValue("name"));
                dbRoomObject.setDataValue("type", dbStorage.getDataValue("type"));
                dbRoomObject.setDataValue("prefab", dbStorage.getDataValue("prefab"));
                dbRoomObject.setDataValue("interactive_component", dbStorage.getDataValue("interactive_component"));
                // The storage row's base_state becomes the room object's starting state.
                dbRoomObject.setDataValue("state", dbStorage.getDataValue("base_state"));
                DbManager.instance.insert(dbRoomObject, false);
            }

            if (onFloorGenerated_evnt != null)
            {
                onFloorGenerated_evnt(floorIndex);
            }
        }

        // Flushing once, after every floor has been inserted, means a listener of
        // onFloorGenerated_evnt should not count on earlier floors having been flushed.
        DbManager.instance.flush();

        if (onAllGenerated_evnt != null)
        {
            onAllGenerated_evnt(this);
        }
    }
}
