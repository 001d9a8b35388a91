using UnityEngine;
using System.Collections;

/// <summary>
/// What a room holds: its enemies under the "enemies" child and its objects under "objects".
/// </summary>
public class AreaObjects : MonoBehaviour {

    public ArrayList enemies = new ArrayList();

    /// <summary>
    /// Posts "enemyInRoom" while one of the room's enemies lives, else "noEnemyInRoom"; a room
    /// without a live enemy is checked, so its objects can be used.
    /// </summary>
    public void checkForEnemies()
    {
        enemies = new ArrayList();
        bool isEnemyAlive = false;
        Transform enemiesContainer = transform.FindChild("enemies");
        for (int i = 0; i < enemiesContainer.childCount; i++)
        {
            BaseEnemy enemy = enemiesContainer.GetChild(i).GetComponent<BaseEnemy>();
            enemies.Add(enemy);
            isEnemyAlive = isEnemyAlive || !enemy.isDead;
        }

        if (isEnemyAlive)
        {
            NotificationCenter.getI.postNotification("enemyInRoom", this);
            return;
        }

        Transform objectsContainer = transform.FindChild("objects");
        for (int i = 0; i < objectsContainer.childCount; i++)
        {
            BaseInteractiveComponent roomObject = objectsContainer.GetChild(i).GetComponent<BaseInteractiveComponent>();
            if (roomObject != null)
            {
                roomObject.isChecked = true;
            }
        }
        NotificationCenter.getI.postNotification("noEnemyInRoom", this);
    }
}
