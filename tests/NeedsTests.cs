/*
 * Drives the hero's needs without waiting for timers: the hunger and lift ticks are posted through
 * NotificationCenter by name, and eating, healing, poisoning and choosing a weapon are called
 * directly on the hero or the UI. Perks are set on SettingsManager, and their countdown states are
 * held in the perks table. Inventory is counted by fetching rows with a criterion, and results are
 * read from the hero's model, its last sound event and the skeleton of its "main" part.
 */
using UnityEngine;
using Xunit;

public class NeedsTests : GameTest
{
    static void tick(string name) { NotificationCenter.getI.postNotification(name, null); }

    static string perkState(string name) { return row("perks", "name", name).getDataValue("state"); }

    static int count(string identity)
    {
        // The criterion is added just before the fetch, so it limits that fetch to rows of this
        // identity.
        DbManager.instance.addEqualCriteria("identity", identity);
        return DbManager.instance.fetch("inventory").Count;
    }

    static SkeletonAnimation main(Character hero) { return hero.transform.FindChild("main").GetComponent<SkeletonAnimation>(); }

    static string slot(Character hero) { return main(hero).skeleton.Data.FindSlot("weapon").AttachmentName; }

    static void choose(string weapon)
    {
        GameObject.Find("UI").transform.FindChild("weapons_changer").GetComponent<UI_PC_WeaponsChanger>().chooseWeapon(weapon);
    }

    [Fact]
    public void hungerTickDrainsFoodAndCountsDownTheActivePerk()
    {
        Character hero = startHouse();
        SettingsManager.getI.activePerk = "ACTIVE_PERK_2";
        // State "2" counts down one per tick: 2 goes to "1", then to "ready".
        put(row("perks", "name", "ACTIVE_PERK_2"), "state", "2");
        tick("hungerIteration");
        // A tick with no perk takes 1 food: 100 becomes 99.
        Assert.Equal(99f, hero.model.food);
        Assert.Equal(100f, hero.model.health);
        Assert.Equal("1", perkState("ACTIVE_PERK_2"));
        tick("hungerIteration");
        Assert.Equal("ready", perkState("ACTIVE_PERK_2"));
    }

    [Fact]
    public void activePerk1SkipsTheTickOnlyAboveNinetyAfterItsCountdown()
    {
        Character hero = startHouse();
        SettingsManager.getI.activePerk = "ACTIVE_PERK_1";
        // With ACTIVE_PERK_1 at "92", the first tick leaves food at 100 and counts the state down
        // to "91"; the second tick takes food to 99.
        put(row("perks", "name", "ACTIVE_PERK_1"), "state", "92");
        tick("hungerIteration");
        Assert.Equal(100f, hero.model.food);
        Assert.Equal("91", perkState("ACTIVE_PERK_1"));
        tick("hungerIteration");
        Assert.Equal(99f, hero.model.food);
    }

    [Fact]
    public void passivePerksHalveHungerAndQuintupleStarvation()
    {
        Character hero = startHouse();
        SettingsManager.getI.passivePerk = "PASSIVE_PERK_2";
        tick("hungerIteration");
        // PASSIVE_PERK_2 halves the drain: 100 becomes 99.5.
        Assert.Equal(99.5f, hero.model.food);
        hero.model.food = 0;
        SettingsManager.getI.passivePerk = "";
        tick("hungerIteration");
        // With no food, a tick costs 2 health instead: 100 becomes 98.
        Assert.Equal(98f, hero.model.health);
        SettingsManager.getI.passivePerk = "PASSIVE_PERK_5";
        tick("hungerIteration");
        // PASSIVE_PERK_5 makes this 10: 98 becomes 88, while the food stays 0.
        Assert.Equal(88f, hero.model.health);
        Assert.Equal(0f, hero.model.food);
    }

    [Fact]
    public void poisonedShowsTheTextAndEachTickCostsOneMore()
    {
        Character hero = startHouse();
        int poisonTicks = 0;
        // This callback counts the poisonIteration posts.
        NotificationCenter.getI.addCallback("poisonIteration", s => poisonTicks++);
        hero.poisoned();
        Assert.True(hero.model.isPoison);
        Transform text = GameObject.Find("UI").transform.FindChild("ui_pc_poison_text").FindChild("text");
        Assert.Equal("Poisoned!", text.GetComponent<tk2dTextMesh>().shownText);
        tick("hungerIteration");
        // One hunger tick while poisoned costs 1 health (100 to 99) and posts one poisonIteration.
        Assert.Equal(99f, hero.model.health);
        Assert.Equal(1, poisonTicks);
    }

    [Fact]
    public void liftTickStarvesWithoutStatsUpdateUntilTheNextUpdateAsksForDeath()
    {
        Character hero = startHouse();
        tick("liftIteration");
        // A lift tick drains food like a hunger tick: 100 becomes 99.
        Assert.Equal(99f, hero.model.food);
        hero.model.food = 0;
        hero.model.health = 1;
        // With no food and 1 health, the lift tick takes health to 0, yet a frame later the level
        // is still "empty"; only after a hunger tick does the next frame load Death.
        tick("liftIteration");
        Engine.RunFrame();
        Assert.Equal(0f, hero.model.health);
        Assert.Equal("empty", Application.loadedLevelName);
        tick("hungerIteration");
        Engine.RunFrame();
        Assert.Equal("Death", Application.loadedLevelName);
    }

    [Fact]
    public void eatAddsEnergyAndUsesOneItem()
    {
        Character hero = startHouse();
        // One apple adds 10 food (100 to 110) and uses one item, which leaves one apple.
        hero.eat("apple", false);
        Assert.Equal(110f, hero.model.food);
        Assert.Equal(1, count("apple"));
        Assert.Equal("eat", hero.eventSounds.lastEvent);
    }

    [Fact]
    public void poisonedFoodCostsEightHealthAndCanKill()
    {
        Character hero = startHouse();
        // A poisoned apple costs 8 health (100 to 92); from 5 health it kills, and Death loads at
        // the end of the next frame.
        hero.eat("apple", true);
        Assert.Equal(92f, hero.model.health);
        Assert.Equal("hero_hurt", hero.eventSounds.lastEvent);
        hero.model.health = 5;
        hero.eat("apple", true);
        Engine.RunFrame();
        Assert.Equal("Death", Application.loadedLevelName);
    }

    [Fact]
    public void passivePerk2FoodCostsItsEnergyButNeverBelowOneHealth()
    {
        Character hero = startHouse();
        SettingsManager.getI.passivePerk = "PASSIVE_PERK_2";
        hero.model.health = 5;
        // With PASSIVE_PERK_2 each apple leaves health at 5 or 1, never below 1; after the loop
        // food is 400 and no apple rows are left.
        for (int i = 0; i < 30; i++)
        {
            hero.eat("apple", false);
            Assert.Contains(hero.model.health, new[] { 5f, 1f });
        }
        Assert.Equal(400f, hero.model.food);
        Assert.Equal(0, count("apple"));
    }

    [Fact]
    public void useMedicalAddsHealthAndUsesOneItem()
    {
        Character hero = startHouse();
        // A bandage adds 20 health (100 to 120), and none is left.
        hero.useMedical("bandage");
        Assert.Equal(120f, hero.model.health);
        Assert.Equal(0, count("bandage"));
        Assert.Equal("healthy", hero.eventSounds.lastEvent);
    }

    [Fact]
    public void weaponChosenAwayFromEnemiesIsDrawnAtTheNextFight()
    {
        Character hero = startHouse();
        // Chosen away from enemies, the weapon becomes current in the model, but it isn't drawn
        // and its slot stays empty.
        choose("knife");
        Assert.Equal("knife", hero.model.current_weapon);
        Assert.False(hero.weaponsControl.isWithWeaponNow);
        Assert.Null(slot(hero));
        Scenes.click(Scenes.find("floor_3/room_right"));
        while (!hero.fightingManager.fightingIsBegin) Engine.RunFrame();
        Assert.Equal("cold_pick", main(hero).AnimationName);
        Assert.Equal("char_images/weapons/knife", slot(hero));
    }

    [Fact]
    public void changerAndInventoryChoicesBecomeCurrent()
    {
        Character hero = startHouse();
        // The changer sits on a new object of the scene, so its Awake has run before chooseWeapon.
        new GameObject("changer").AddComponent<WeaponsChanger>().chooseWeapon("bat");
        Assert.Equal("bat", hero.weaponsControl.currentWeaponName);
        hero.weaponChangedByInventory(InventoryItemsConfigsBase.getI.getConfigForItem("pistol"));
        Assert.Equal("pistol", hero.model.current_weapon);
        Assert.Equal("gun", hero.weaponsControl.currentWeaponType);
        Assert.False(hero.weaponsControl.isWithWeaponNow);
    }

    [Fact]
    public void swapNearEnemiesHidesTheOldWeaponThenPicksTheNew()
    {
        // The zombie does no damage, so the hero is unhurt while he swaps.
        put(row("enemies", "name", "enemy_zombie"), "damage", "0");
        Character hero = startHouse();
        Scenes.click(Scenes.find("floor_3/room_right"));
        while (!hero.fightingManager.fightingIsBegin) Engine.RunFrame();
        choose("pistol");
        Assert.Equal("cold_hide", main(hero).AnimationName);
        Assert.Equal("hero_cold_hide", hero.eventSounds.lastEvent);
        Assert.Null(slot(hero));
        // After 2.1 seconds the hide has finished and the pistol is being drawn; 2 more seconds
        // bring it to idle and ready to attack.
        runSeconds(2.1f);
        Assert.Equal("gun_pick", main(hero).AnimationName);
        Assert.Equal("hero_gun_pick", hero.eventSounds.lastEvent);
        Assert.Equal("char_images/weapons/pistol", slot(hero));
        runSeconds(2);
        Assert.Equal("gun_idle", main(hero).AnimationName);
        Assert.True(hero.isReadyForAttack);
    }
}
