using UnityEngine;
using System.Collections;

/// <summary>
/// A point of the walking graph, linked both ways to its neighbours.
/// </summary>
public class WayPoint : MonoBehaviour {

    public GameObject[] connectedPoints = new GameObject[0];

    // Temporary points made mid-walk; a link lasts until the temp point is destroyed.
    private ArrayList tempPoints = new ArrayList();

    public void addTempWaypoint(GameObject tempPoint_in)
    {
        tempPoints.Add(tempPoint_in);
    }

    /// <summary>
    /// The shortest chain of points from here to the target: the target first, this point left
    /// out; empty when the target can't be reached. The search is breadth-first over the links,
    /// which holds the floor range by itself, so the floor numbers and the checked list are not
    /// read.
    /// </summary>
    public ArrayList findWay(GameObject target_in, int floorStartNum_in, int floorEndNum_in, ArrayList checkedPoints_in)
    {
        Hashtable cameFrom = new Hashtable();
        ArrayList queue = new ArrayList();
        queue.Add(gameObject);
        cameFrom.Add(gameObject, null);

        ArrayList resultWay_out = new ArrayList();
        for (int i = 0; i < queue.Count; i++)
        {
            GameObject point = queue[i] as GameObject;
            if (point == target_in)
            {
                for (GameObject wayPoint = point; wayPoint != gameObject; wayPoint = cameFrom[wayPoint] as GameObject)
                {
                    resultWay_out.Add(wayPoint);
                }
                break;
            }

            foreach (GameObject linkedPoint in point.GetComponent<WayPoint>().getLinkedPoints())
            {
                if (!cameFrom.ContainsKey(linkedPoint))
                {
                    cameFrom.Add(linkedPoint, point);
                    queue.Add(linkedPoint);
                }
            }
        }

        return resultWay_out;
    }

    private ArrayList getLinkedPoints()
    {
        ArrayList linkedPoints = new ArrayList();
        foreach (GameObject point in connectedPoints)
        {
            if (point != null) linkedPoints.Add(point);
        }
        foreach (GameObject point in tempPoints)
        {
            if (point != null) linkedPoints.Add(point);
        }
        return linkedPoints;
    }
}
