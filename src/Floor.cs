using UnityEngine;

/// <summary>
/// Marks a floor of the house. On the first floor the floor object is itself the room, so its
/// waypoint sits right under it.
/// </summary>
public class Floor : MonoBehaviour {

    public bool isFirstFloor;
}
