using UnityEngine;

/// <summary>
/// An enemy in a room, with the health and damage of its "enemies" row.
/// </summary>
public class BaseEnemy : BaseInteractiveComponent {

    public bool isDead;

    public float health;

    public float damage;

    public override void configurate(DbObject dbObject_in, bool isKnownRoom)
    {
        base.configurate(dbObject_in, isKnownRoom);

        DbObject dbEnemy = EnemiesManager.getI.getEnemyDataByName(name);
        health = float.Parse(dbEnemy.getDataValue("health"));
        damage = float.Parse(dbEnemy.getDataValue("damage"));
        isDead = state == "dead";
    }

    /// <summary>
    /// A blow of the hero. At 0 health the enemy is dead: its row keeps it dead and the quests are
    /// told.
    /// </summary>
    public void attacked(float damage_in)
    {
        health -= damage_in;
        if (health > 0) return;

        health = 0;
        isDead = true;
        state = "dead";
        QuestsManager.getI.enemyKilled(this);
    }
}
