using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs the hero's fight with the enemies of a room: while the fight is on and he is ready, he
/// attacks every couple of seconds; each blow of his is answered by a live enemy.
/// </summary>
public class FightingManager : MonoBehaviour {

    public event Action<BaseEnemy> attackEnemyNow_evnt;

    public bool fightingIsBegin;

    public ArrayList currentEnemies = new ArrayList();

    private const float attackInterval = 2f;

    // One enemy strike in four misses.
    private const int missChance = 25;

    private Character character;

    private BaseSkeletonAnimation heroAnimation;

    private string finishedHeroAnimation;

    private BaseEnemy targetEnemy;

    private float attackTimer;

    private System.Random rnd = new System.Random();

    public void configurate()
    {
        character = GetComponent<Character>();
        heroAnimation = transform.FindChild("main").GetComponent<BaseSkeletonAnimation>();
        heroAnimation.onAnimationFinished_evnt += heroAnimationFinished;
        NotificationCenter.getI.addCallback("HeroAttackMoment", heroAttackMoment);
        NotificationCenter.getI.addCallback("heroWantToRunFromEnemy", heroWantToRunFromEnemy);
    }

    /// <summary>
    /// The hero has come up to the enemies: the fight begins and a live enemy strikes first.
    /// </summary>
    public void checkEnemiesAttackFirst()
    {
        fightingIsBegin = true;
        attackTimer = 0;
        enemyAttack();
    }

    private void Update()
    {
        if (!fightingIsBegin || !character.isReadyForAttack) return;

        // He strikes from his stance, not while a hurt or a weapon change still plays.
        attackTimer += Time.deltaTime;
        bool isHeroFree = heroAnimation.skeletonAnimation.loop || heroAnimation.skeletonAnimation.AnimationName == finishedHeroAnimation;
        if (attackTimer < attackInterval || !isHeroFree) return;

        attackTimer = 0;
        targetEnemy = getLiveEnemy();
        if (targetEnemy != null && attackEnemyNow_evnt != null)
        {
            attackEnemyNow_evnt(targetEnemy);
        }
    }

    /// <summary>
    /// The blow is rolled between the weapon's damage_min and damage_max. A survivor strikes back;
    /// after the last kill the fight ends and the room is checked again.
    /// </summary>
    private void heroAttackMoment(object sender_in)
    {
        if (!fightingIsBegin || targetEnemy == null || targetEnemy.isDead) return;

        Dictionary<string, string> weaponDamage = WeaponsChecker.getI.getDamageForWeapon(character.weaponsControl.currentWeaponName);
        float damageMin = float.Parse(weaponDamage["damage_min"]);
        float damageMax = float.Parse(weaponDamage["damage_max"]);
        targetEnemy.attacked(damageMin + (float)rnd.NextDouble() * (damageMax - damageMin));

        if (getLiveEnemy() != null)
        {
            enemyAttack();
            return;
        }

        character.fightingIsEnded();
        targetEnemy.transform.parent.parent.GetComponent<AreaObjects>().checkForEnemies();
    }

    private void heroAnimationFinished(BaseSkeletonAnimation animation_in)
    {
        finishedHeroAnimation = animation_in.skeletonAnimation.AnimationName;
    }

    private void heroWantToRunFromEnemy(object sender_in)
    {
        fightingIsBegin = false;
        enemyAttack();
    }

    /// <summary>
    /// A live enemy strikes the hero: its damage times the difficulty, or 0 for a miss.
    /// </summary>
    private void enemyAttack()
    {
        BaseEnemy enemy = getLiveEnemy();
        if (enemy == null) return;

        float damage = 0;
        if (rnd.Next(0, 100) >= missChance)
        {
            damage = enemy.damage * SavesManager.getI.currentDifficultyKoeff;
        }
        character.attacked(damage);
    }

    private BaseEnemy getLiveEnemy()
    {
        foreach (BaseEnemy enemy in currentEnemies)
        {
            if (enemy != null && !enemy.isDead) return enemy;
        }
        return null;
    }
}
