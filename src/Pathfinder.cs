using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Moves this object along waypoint paths one step per frame and reports facing, vertical
/// direction, floor changes and arrival through its events.
/// </summary>
public class Pathfinder :  MonoBehaviour
{
    public event Action<bool> checkFlipX;
    public event Action<int> checkYDirection;
    public event Action<Dictionary<string, string>> checkFloorAndWaypoint;
    public event Action<Pathfinder> onMovingEnded;

    public GameObject currentWayPoint = null;
    public GameObject targetWayPoint = null;

    private GameObject nextPoint = null;

    private ArrayList movingPath = new ArrayList();

    // The temp waypoints this mover made, for removeTempWaypoints.
    private ArrayList tempWaypoints = new ArrayList();

    public object currentArea = null;

    public bool isMoving = false;
    public float moveSpeed = 0;

    /// <summary>
    /// Returns false without moving when the area is null, its waypoint is already the target or
    /// no path leads there; otherwise starts the coroutine and returns true.
    /// </summary>
    public bool findPath(object inArea)
    {
        GameObject area = inArea as GameObject;

        if (area == null)
            return false;

        //if end point is start
        if (targetWayPoint != null && area != null)
            if (targetWayPoint == area.transform.FindChild("waypoint").gameObject)
            {
                return false;//end
            }
            else
            {
                // A new target replaces a running walk, so the old coroutine is stopped before a
                // new path is built.
                if (isMoving)
                    StopCoroutine("moving");
            }


        targetWayPoint = area.transform.FindChild("waypoint").gameObject;
        GameObject originalWayPoint = currentWayPoint;

        // The temp object is created on every call, even when not moving; it is kept so
        // removeTempWaypoints can destroy it later.
        GameObject tempWayPointObj = new GameObject("temp_waypoint");

        tempWayPointObj.tag = (this.name == "Character") ? "temp_waypoint_character" : "temp_waypoint_enemy";
        tempWaypoints.Add(tempWayPointObj);


        // Mid-walk the character is between two waypoints, so a temporary point at its position
        // linked to both ends becomes the start of the new path.
        if (isMoving)
        {
            //create temp way point
            tempWayPointObj.transform.position = this.transform.position;
            tempWayPointObj.transform.parent = currentWayPoint.transform.parent;
            WayPoint checkWayPoint = tempWayPointObj.AddComponent<WayPoint>();
            checkWayPoint.connectedPoints = new GameObject[2];
            checkWayPoint.connectedPoints[0] = currentWayPoint;
            checkWayPoint.connectedPoints[1] = nextPoint;

            currentWayPoint.GetComponent<WayPoint>().addTempWaypoint(tempWayPointObj);
            nextPoint.GetComponent<WayPoint>().addTempWaypoint(tempWayPointObj);
            currentWayPoint = tempWayPointObj;

        }

        //get start floor
        int floorStartNum = -1;
        // Floor number comes from the name after its first six characters, e.g. a floor named
        // "floor_3" gives 3; "Home" maps to 100. First-floor rooms carry the floor name
        // themselves, other rooms take it from their parent.
        Transform startFloor = currentWayPoint.transform.parent;
        if (startFloor.name == "Home")
            floorStartNum = 100;
        else
            if(startFloor.GetComponent<Floor>() != null && startFloor.GetComponent<Floor>().isFirstFloor)
                floorStartNum = Convert.ToInt32(startFloor.name.Substring(6)); //house hack for second floor
            else
                floorStartNum = Convert.ToInt32(startFloor.parent.name.Substring(6));

        //get end floor
        int floorEndNum = -1;
        Transform targetFloor = targetWayPoint.transform.parent;
        if (targetFloor.name == "Home")
            floorEndNum = 100;
        else
           if (targetFloor.GetComponent<Floor>() != null && targetFloor.GetComponent<Floor>().isFirstFloor)
               floorEndNum = Convert.ToInt32(targetFloor.name.Substring(6)); //house hack for second floor
           else
               floorEndNum = Convert.ToInt32(targetFloor.parent.name.Substring(6));
   
               

        movingPath = currentWayPoint.GetComponent<WayPoint>().findWay(targetWayPoint, floorStartNum, floorEndNum, null);
        // If the path runs through the point we were heading to, starting from the temp point
        // would double back, so the search is redone from the original waypoint.
        if (movingPath.Contains(nextPoint))
        {
            currentWayPoint = originalWayPoint;
            movingPath = currentWayPoint.GetComponent<WayPoint>().findWay(targetWayPoint, floorStartNum, floorEndNum, null);
        }

        // findWay yields the path end-first, so it is reversed to walk from the start.
        movingPath.Reverse();
        isMoving = movingPath.Count > 0;

        StartCoroutine("moving");

        return isMoving;

    }

    private bool gotDestination()
    {
        return currentWayPoint == targetWayPoint;
    }


    /// <summary>
    /// Walks the path until the target is reached or a live enemy stops it; in both cases
    /// onMovingEnded fires and temp waypoints are removed. An empty path skips the walk but still
    /// removes temp waypoints.
    /// </summary>
    private System.Collections.IEnumerator moving()
    {
        if (movingPath.Count > 0)
        {
            int pointIndex = 0;

            while (!gotDestination())
            {
                //next point
                nextPoint = movingPath[pointIndex] as GameObject;

                //make it same z
                this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, nextPoint.transform.position.z);

                //callFlip X
                bool newFlipX = nextPoint.transform.position.x < currentWayPoint.transform.position.x;
                if (checkFlipX != null)
                    checkFlipX(newFlipX);


                //check direction Y
                int directionY = 0;
                // Height differences of 1 unit or less count as level, so small slopes do not
                // change the vertical pose.
                if (currentWayPoint.transform.position.y - nextPoint.transform.position.y > 1)
                    directionY = -1;
                if (nextPoint.transform.position.y - currentWayPoint.transform.position.y > 1)
                    directionY = 1;

				//hack steps around indoor steps in one room
				if (currentWayPoint.name == "point_hall_top" && newFlipX && directionY == 0)
					directionY = -1;
				// The hall steps have no height difference between these points, so the vertical
				// direction is forced from the facing.
				if (currentWayPoint.name == "point_hall_middle" && !newFlipX && directionY == 0)
					directionY = 1;

                if (checkYDirection != null)
                    checkYDirection(directionY);

                //moving
                // Speed is scaled by 70 and frame time; the point is reached only when the
                // position matches exactly, which MoveTowards guarantees once the remaining
                // distance is under one step.
                this.transform.position = Vector3.MoveTowards(this.transform.position, nextPoint.transform.position, moveSpeed * 70 * Time.deltaTime);

                //setNewPoint
                if (this.transform.position == nextPoint.transform.position)
                {
                    currentWayPoint = nextPoint;
                    pointIndex++;

                    //check for final waypoint to open door
                    if (movingPath.Count != pointIndex && this.GetComponent<Character>() != null)
                    {
    
                        // Looks ahead to open a door before arriving: a room waypoint directly
                        // next, or one right after the hall's bottom-left point.
                        if (((movingPath[pointIndex] as GameObject).name == "point_hall_bottom_left") && ((movingPath[pointIndex + 1] as GameObject).name == "waypoint"))
                        {
                            (movingPath[pointIndex + 1] as GameObject).transform.parent.GetComponent<AreaClick>().checkByPathfinder();
                        }
                        else if ((movingPath[pointIndex] as GameObject).name == "waypoint")
                        {
                            (movingPath[pointIndex] as GameObject).transform.parent.GetComponent<AreaClick>().checkByPathfinder();
                        }
                    }


                    //check for change floor
                    if (nextPoint.name == "waypoint")
                    {
                        // Reported only on arriving at a room waypoint; Home has an empty room
                        // name, and a first-floor room reports its own name as both floor and
                        // room.
                        Dictionary<string, string> floorWaypointInfo = new Dictionary<string, string>();

                        //getFloor name
                        string floorName;
                        string roomName;
                        //house hack
                        if (currentWayPoint.transform.parent.name == "Home") //get Home
                        {
                            floorName = "Home";
                            roomName = String.Empty;
                        }
                        else if (currentWayPoint.transform.parent.GetComponent<Floor>() != null && currentWayPoint.transform.parent.GetComponent<Floor>().isFirstFloor) //get First floor
                        {
                            floorName = currentWayPoint.transform.parent.name;
                            roomName = currentWayPoint.transform.parent.name;
                        }
                        else //get other floor
                        {
                            floorName = currentWayPoint.transform.parent.parent.name;
                            roomName = currentWayPoint.transform.parent.name;
                        }

                        floorWaypointInfo.Add("floorName", floorName);
                        floorWaypointInfo.Add("roomName", roomName);


                        if (checkFloorAndWaypoint != null)
                            checkFloorAndWaypoint(floorWaypointInfo);
                    }


                    //check for finding enemy
                    if (currentWayPoint.transform.parent.name == "room_center")
                    {
                        // Stops in the center room while the first child enemy is alive; the loop
                        // break skips straight to the end-of-walk handling.
                        Transform enemiesContainer = currentWayPoint.transform.parent.FindChild("enemies");
                        if (enemiesContainer.childCount > 0 && !enemiesContainer.GetChild(0).GetComponent<BaseEnemy>().isDead)
                            break;
                    }
                }
                yield return Time.deltaTime;
            }

            // After an enemy stop the target becomes the point where he stands, so the next
            // findPath starts from there and may lead on to the old target.
            targetWayPoint = currentWayPoint;
            isMoving = false;

            if (onMovingEnded != null)
                onMovingEnded(this);
        }

        removeTempWaypoints();

    }

    /// <summary>
    /// Reports true and ends the move when a live enemy is in the character's current center room
    /// and the target floor is not above the current one.
    /// </summary>
    private bool checkForEnemyOnPath()
    {
        bool isEnemyOnPath = false;
        Debug.Log(Convert.ToInt32(targetWayPoint.transform.parent.parent.name.Substring(6)));
        Debug.Log(Convert.ToInt32(Character.getInstance().model.floor_name.Substring(6)));
        Debug.Log(Character.getInstance().model.room_name);
        bool isNearEnemy = analyseIfIsNearEnemy();
        Debug.Log(isNearEnemy);
        if (isNearEnemy && Character.getInstance().model.room_name == "room_center" && Convert.ToInt32(targetWayPoint.transform.parent.parent.name.Substring(6)) <= Convert.ToInt32(Character.getInstance().model.floor_name.Substring(6)))
        {
            isEnemyOnPath = true;
            if (onMovingEnded != null)
                onMovingEnded(this);

            removeTempWaypoints();
        }

        return isEnemyOnPath;

    }
    private bool analyseIfIsNearEnemy()
    {
        bool isEnemy = false;

       Transform enemiesContainer = GameObject.Find(Character.getInstance().model.floor_name).transform.FindChild(Character.getInstance().model.room_name).FindChild("enemies");
        for (int child = 0; child < enemiesContainer.childCount; child++)
        {
            if (!enemiesContainer.GetChild(child).GetComponent<BaseEnemy>().isDead)
            {
                isEnemy = true;
                break;
            }
        }
        return isEnemy;
    }

    /// <summary>
    /// Destroys every temp waypoint this mover made, so temp points left by earlier redirects are
    /// cleared as well, and those of other movers are kept.
    /// </summary>
    private void removeTempWaypoints()
    {
        foreach (GameObject tempWaypoint in tempWaypoints)
        {
            GameObject.Destroy(tempWaypoint);
        }
        tempWaypoints.Clear();
    }

}
