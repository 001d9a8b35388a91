/*
 * Fights in the House scene: rows of the database are edited with put before startHouse, so the
 * scene is built from them. Then the hero is sent into a room by clicks and run for seconds or
 * settled. texts() collects the damage labels under UI, one for each enemy strike on the hero,
 * shown as "-5" or "miss" by default. The tests check the fight flags, the music track, the weapon
 * slots on the hero's skeletons, the visible UI, and the saved enemy and quest state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FightTests : GameTest
{
    static List<string> texts()
    {
        Transform ui = GameObject.Find("UI").transform;
        // A child of UI without a "text" child gives null from FindChild and is skipped.
        return Enumerable.Range(0, ui.childCount).Select(i => ui.GetChild(i).FindChild("text"))
            .Where(t => t != null).Select(t => t.GetComponent<tk2dTextMesh>().shownText).ToList();
    }

    static BaseEnemy zombie() => Scenes.find("floor_3/room_right/enemies/enemy_zombie").GetComponent<BaseEnemy>();

    static string slot(Character hero, string part) =>
        hero.transform.FindChild(part).GetComponent<SkeletonAnimation>().skeleton.Data.FindSlot("weapon").AttachmentName;

    // The hero walks into floor_3/room_right and has his weapon drawn (before his first blow).
    static Character fight()
    {
        Character hero = startHouse();
        Scenes.click(Scenes.find("floor_3/room_right"));
        runSeconds(6);
        return hero;
    }

    [Fact]
    public void heroFightsTheEnemyOfTheRoomHeWalksInto()
    {
        // These rows are saved before startHouse, so the hero starts in room_center holding a
        // knife, with quest_2 in the given state.
        put(row("character", "id", "1"), "current_weapon", "knife");
        put(row("character", "id", "1"), "room_name", "room_center");
        put(row("quests", "name", "quest_2"), "state", "3");
        put(row("quests", "name", "quest_2"), "a2", "goto_r_3");
        Character hero = fight();
        Transform shadow = hero.transform.FindChild("shadow"), changer = GameObject.Find("UI").transform.FindChild("weapons_changer");

        Assert.True(hero.fightingManager.fightingIsBegin && hero.isReadyForAttack);
        Assert.Equal("fighting", hero.currentGlobalTrack);
        Assert.True(changer.gameObject.activeInHierarchy && shadow.gameObject.activeInHierarchy && shadow.localScale.y >= 1);
        Assert.Equal("char_images/weapons/knife", slot(hero, "main"));
        Assert.Equal("char_images/weapons/knife", slot(hero, "shadow"));
        // By the sixth second exactly one strike has landed, either a hit for 5 or a miss.
        Assert.Contains(texts().Single(), new[] { "-5", "miss" });

        Scenes.settle(true);

        Assert.True(zombie().isDead);
        Assert.Equal("dead", row("room_objects", "name", "enemy_zombie").getDataValue("state"));
        Assert.Equal("finished", ((DbObject)DbManager.instance.fetch("quests")[1]).getDataValue("state"));
        Assert.Equal("gameplay", hero.currentGlobalTrack);
        Assert.Null(slot(hero, "main"));
        Assert.Null(slot(hero, "shadow"));
        Assert.False(changer.gameObject.activeInHierarchy || shadow.gameObject.activeInHierarchy);
        // Each hit costs 5, so two "-5" labels leave 100 - 10 = 90.
        Assert.Equal(100 - 5 * texts().Count(t => t == "-5"), hero.model.health);
        // The blood effect is active exactly when at least one hit landed.
        Assert.Equal(texts().Contains("-5"), hero.transform.FindChild("effects").FindChild("blood_in_fight_1").gameObject.activeInHierarchy);
        // The reload rebuilds the House; the zombie stays dead because its "dead" state was saved
        // in room_objects.
        Application.LoadLevel("House");
        Engine.RunFrame();
        startHouse();
        Assert.True(zombie().isDead);
    }

    [Fact]
    public void aGameLeftMidFightFightsItOutOnItsNextStart()
    {
        // Starting the game in the zombie's room begins the fight at once, with one strike within
        // the first second.
        put(row("character", "id", "1"), "room_name", "room_right");
        Character hero = startHouse();
        runSeconds(1);

        Assert.True(hero.fightingManager.fightingIsBegin);
        Assert.Contains(texts().Single(), new[] { "-5", "miss" });
        Scenes.settle(true);
        Assert.Equal("dead", row("room_objects", "name", "enemy_zombie").getDataValue("state"));
    }

    [Fact]
    public void walkingPastAHallWithALiveEnemyStopsHimThere()
    {
        // With 1000 health the zombie can't be killed during the walk; moving it to floor 4's
        // center hall puts it on the way up to floor 5.
        put(row("enemies", "name", "enemy_zombie"), "health", "1000");
        put(row("room_objects", "name", "enemy_zombie"), "room", "center");
        put(row("room_objects", "name", "enemy_zombie"), "floor_index", "4");
        Character hero = startHouse();

        Scenes.click(Scenes.find("floor_5/room_left"));
        Scenes.settle(false);

        Assert.Equal("floor_4/room_center", hero.model.floor_name + "/" + hero.model.room_name);
        Assert.True(hero.fightingManager.fightingIsBegin);

        // Running up from the fight, he is stopped on the hall's stairs; a second click goes on.
        Scenes.click(Scenes.find("floor_5/room_left"));
        Scenes.settle(false);
        Assert.Equal("room_center", hero.model.room_name);
        Scenes.click(Scenes.find("floor_5/room_left"));
        Scenes.settle(false);
        Assert.Equal("floor_5/room_left", hero.model.floor_name + "/" + hero.model.room_name);
    }

    [Fact]
    public void clickingAnotherRoomMidFightTakesAPartingStrikeThenRunsThereAfterASecond()
    {
        // The 1000 health keeps the fight going, so the click below happens mid-fight.
        put(row("enemies", "name", "enemy_zombie"), "health", "1000");
        Character hero = fight();
        runSeconds(1.2f);
        bool flipped = hero.transform.FindChild("main").GetComponent<BaseSkeletonAnimation>().isFlippedX;
        float enemyHealth = zombie().health;

        Scenes.click(Scenes.find("floor_3/room_left"));
        runSeconds(0.9f);

        // Within 0.9 seconds one more strike lands as he turns to leave, so there are 2 labels,
        // and he is not moving yet.
        Assert.Equal(2, texts().Count);
        Assert.NotEqual(flipped, hero.transform.FindChild("main").GetComponent<BaseSkeletonAnimation>().isFlippedX);
        Assert.False(hero.pathfinder.isMoving);
        Scenes.settle(true);
        Assert.Equal("room_left", hero.model.room_name);
        Assert.Equal(2, texts().Count);
        // The enemy's health is unchanged, because the hero strikes no more once he has been sent
        // away.
        Assert.Equal(enemyHealth, zombie().health);
        Assert.Equal("gameplay", hero.currentGlobalTrack);
    }

    [Fact]
    public void clickingALockedRoomOrHisOwnMidFightKeepsHimFighting()
    {
        put(row("enemies", "name", "enemy_zombie"), "health", "1000");
        Character hero = fight();

        // One click is on his own room and one is on a locked room on floor_2; neither stops the
        // fight, and only the locked one makes him speak.
        Scenes.click(Scenes.find("floor_3/room_right"));
        Scenes.click(Scenes.find("floor_2/room_right"));

        Assert.Equal("Locked. I need a key.", hero.talker.currentText);
        Assert.True(hero.fightingManager.fightingIsBegin && !hero.isLockedForMoving);
        Assert.Single(texts());
        Scenes.settle(false);
        Assert.Equal("room_right", hero.model.room_name);
        Assert.True(zombie().health < 1000);
    }

    [Fact]
    public void threeMissesInARowUnlockAchievement29AndAHitStartsTheCountAgain()
    {
        Character hero = startHouse();
        // A 0 damage is a miss and a 5 is a hit: miss, miss, hit, miss, miss leaves a run of only
        // two misses.
        foreach (float damage in new[] { 0f, 0f, 5f, 0f, 0f }) hero.attacked(damage);
        string unlocked() => row("achievements", "name", "achievement_29").getDataValue("is_unlocked");

        Assert.Equal("False", unlocked());
        // This third miss in a row unlocks the achievement.
        hero.attacked(0);
        Assert.Equal("True", unlocked());
        Assert.Equal(new[] { "miss", "miss", "-5", "miss", "miss", "miss" }, texts());
    }

    [Fact]
    public void enemyStrikesShowTheDifficultyScaledDamageOrTheLocalisedMissOverTheHero()
    {
        // With Russian and hard difficulty, a hit shows "-10" and a miss shows the Russian word.
        LanguageManager.Instance.ChangeLanguage("ru");
        SavesManager.getI.difficultyLevelChanged("hard");
        put(row("enemies", "name", "enemy_zombie"), "health", "1000");
        Character hero = fight();
        runSeconds(10);

        Assert.All(texts(), t => Assert.Contains(t, new[] { "-10", "мимо" }));
        Assert.Equal(100 - 10 * texts().Count(t => t == "-10"), hero.model.health);
        // The third label is placed at the hero's x and y.
        Transform shown = GameObject.Find("UI").transform.GetChild(2);
        Assert.Equal(hero.transform.position.x, shown.position.x);
        Assert.Equal(hero.transform.position.y, shown.position.y);
    }

    [Fact]
    public void aStrikeTakingTheLastHealthAsksForTheDeathLevel()
    {
        Character hero = fight();

        // A strike of exactly his remaining health brings him to 0; the Death level loads at the
        // end of the next frame, and 0 is saved.
        hero.attacked(hero.model.health);
        Engine.RunFrame();

        Assert.Equal("Death", Application.loadedLevelName);
        Assert.Equal("0", ((DbObject)DbManager.instance.fetch("character")[0]).getDataValue("health"));
    }
}
