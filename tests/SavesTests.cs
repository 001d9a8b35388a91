/*
 * Checks what survives saving and restarting. Covers what a new game keeps, how the saved db
 * version and difficulty are read, settings, resolution reset, tutorial progress, crafting
 * upgrades, weapon damage and the talker's fight lines. Constructing a new DbManager or
 * SavesManager stands in for a restart, so values are written first and read back from rows or
 * managers afterwards.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

public class SavesTests : GameTest
{
    static DbManager db => DbManager.instance;
    static SettingsManager set => SettingsManager.getI;
    static VipUpgradesManager vip => VipUpgradesManager.getI;
    static string get(string table, string name, string key) => row(table, "name", name).getDataValue(key);
    /// <summary>
    /// One character per tutorial. Showing tutorial 3 turns "1000" into "1001".
    /// </summary>
    static string tutor => row("settings", "id", "1").getDataValue("tutor_prgrs");

    [Fact]
    public void newGameResetsAllButTheKeptData()
    {
        set.musicLevel = 2;
        set.letMeShowTutorial(1);
        put(row("character", "id", "1"), "floor_name", "floor_5");
        put(row("perks", "name", "ACTIVE_PERK_1"), "state", "50");
        put(row("perks", "name", "ACTIVE_PERK_1"), "level", "3");
        put(row("dictaphone", "name", "fragment_1"), "is_found", "True");
        put(row("cutscenes", "name", "end_2"), "is_unlocked", "True");
        DbObject j = new DbObject("journal");
        j.setDataValue("identity", "note_1");
        j.setDataValue("is_new", true);
        j.setDataValue("text", "x");
        db.insert(j, true);
        // The following new DbManager reopens the stored data, so every assertion reads what
        // beginNewGame left.
        SavesManager.getI.beginNewGame();
        new DbManager();
        Assert.Equal(2, set.musicLevel);
        // Music level is kept, but tutorial progress is cleared to "0000".
        Assert.Equal("0000", tutor);
        // The active perk's state "50" becomes "ready", while its level 3 is kept.
        Assert.Equal("ready3", get("perks", "ACTIVE_PERK_1", "state") + get("perks", "ACTIVE_PERK_1", "level"));
        // vegan_flag is not written here, yet it must read True after the new game.
        Assert.Equal("TrueTrueTrue", get("dictaphone", "fragment_1", "is_found") + get("cutscenes", "end_2", "is_unlocked") + get("achievement_vars", "vegan_flag", "value"));
        // The note is kept with identity and is_new True, but its text reads empty.
        j = Assert.Single(db.fetch("journal").ToArray()) as DbObject;
        Assert.Equal("note_1True", j.getDataValue("identity") + j.getDataValue("is_new") + j.getDataValue("text"));
        // The saved floor_5 is not kept; a new game starts on floor_3.
        Assert.Equal("floor_3", startHouse().model.floor_name);
    }

    [Theory]
    [InlineData("0.02", 5)]
    [InlineData("0.021", 1)]
    public void checkDbVersionWipesOnlyOlderSavesWhateverTheCulture(string version, int sound)
    {
        set.soundsLevel = 1;
        put(row("system", "id", "1"), "db_version", version);
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as the decimal separator, so a culture-dependent parse of "0.02"
        // would read differently. The finally block restores the culture for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { SavesManager.getI.checkDbVersion(); }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Equal(sound, set.soundsLevel);
    }

    [Fact]
    public void difficultyIsStoredAndSetsTheKoeff()
    {
        // Difficulty koeff is 1 by default and 2 after "hard". A fresh SavesManager reads "hard"
        // back from settings.
        Assert.Equal(1f, SavesManager.getI.currentDifficultyKoeff);
        SavesManager.getI.difficultyLevelChanged("hard");
        Assert.Equal(2f, SavesManager.getI.currentDifficultyKoeff);
        new DbManager();
        Assert.Equal("hard", row("settings", "id", "1").getDataValue("difficulty"));
        Assert.Equal(2f, new SavesManager().currentDifficultyKoeff);
    }

    [Fact]
    public void settingsAreThereAfterARestart()
    {
        set.soundsLevel = 1; set.musicLevel = 2; set.isWindowed = false;
        set.passivePerk = "PASSIVE_PERK_1"; set.activePerk = "ACTIVE_PERK_2";
        set.resolutionWidth = "800"; set.resolutionHeight = "600";
        new DbManager();
        Assert.Equal("1 2 False PASSIVE_PERK_1 ACTIVE_PERK_2 800x600", $"{set.soundsLevel} {set.musicLevel} {set.isWindowed} {set.passivePerk} {set.activePerk} {set.resolutionWidth}x{set.resolutionHeight}");
    }

    [Theory]
    [InlineData("1280", "720", false, 1280, "1280x720")]
    [InlineData("1024", "768", true, 1920, "0x0")]
    [InlineData("0", "0", false, 1920, "0x0")]
    public void resetResolutionUsesAListedSizeOrTheLast(string w, string h, bool windowed, int width, string saved)
    {
        set.resolutionWidth = w;
        set.resolutionHeight = h;
        set.isWindowed = windowed;
        set.resetResolution();
        Assert.Equal(width, Screen.width);
        Assert.Equal(!windowed, Screen.fullScreen);
        Assert.Equal(saved, set.resolutionWidth + "x" + set.resolutionHeight);
    }

    [Fact]
    public void aTutorialShowsOnceUntilProgressIsCleared()
    {
        int shown = 0;
        NotificationCenter.getI.addCallback("uiShowTutorialMarkers", s => shown++);
        startHouse();
        // Walking to floor 4 and back must show the tutorial markers once and mark only the first
        // tutorial.
        foreach (string room in new[] { "floor_4/room_left", "floor_3/room_left" })
        {
            Scenes.click(Scenes.find(room));
            Scenes.settle(true);
        }
        Assert.Equal(1, shown);
        Assert.Equal("1000", tutor);
        Assert.True(set.letMeShowTutorial(3));
        Assert.Equal("1001", tutor);
        // After clearing, tutorial 0 may be shown again.
        set.clearTutorialProgress();
        Assert.True(set.letMeShowTutorial(0));
    }

    static DbObject recipe(string id) => db.getDataFromTable("craft", "result_identity", id);

    [Fact]
    public void craftingRaisesTheLevelAndRevealsTheNext()
    {
        // Crafting bed_1 removes its recipe, sets bed's next level to 1 and marks bed_2 as known.
        vip.crafted("bed_1");
        Assert.Null(recipe("bed_1"));
        Assert.Equal(1, vip.getNextLevelByUpgradeName("bed"));
        Assert.Equal("True", recipe("bed_2").getDataValue("is_known"));
        vip.crafted("bed_2");
        Assert.Equal("True", recipe("bed_3").getDataValue("is_known"));
        // Crafting kitchen_1 in between leaves the bed chain alone; after bed_3, bed's next and
        // max levels are both 3.
        vip.crafted("kitchen_1");
        vip.crafted("bed_3");
        Assert.Equal(3, vip.getNextLevelByUpgradeName("bed"));
        Assert.Equal(3, vip.getMaxLevelByUpgradeName("bed"));
        Assert.Equal(1, vip.getNextLevelByUpgradeName("kitchen"));
    }

    [Fact]
    public void aRecipeNeedsItsUpgradeLevel()
    {
        Assert.True(vip.isCanCraftThisRecipe("bed_2", row("home_progress", "id", "1")));
        // bed_3 is refused until kitchen_1 is crafted, so its check depends on the kitchen upgrade
        // as well as bed.
        Assert.False(vip.isCanCraftThisRecipe("bed_3", row("home_progress", "id", "1")));
        vip.crafted("kitchen_1");
        Assert.True(vip.isCanCraftThisRecipe("bed_3", row("home_progress", "id", "1")));
    }

    static string[] damage(string weapon)
    {
        var d = WeaponsChecker.getI.getDamageForWeapon(weapon);
        // Returns the four fields in a fixed order, so each test row is compared as one array.
        return new[] { d["bonus"], d["damage_min"], d["damage_max"], d["skill_condition"] };
    }

    [Fact]
    public void damageFollowsTheHeroSkills()
    {
        startHouse();
        // The melee weapons report skill_condition True; the pistol reports False and bonus 0.
        Assert.Equal(new[] { "0", "2", "4", "True" }, damage("hands"));
        Assert.Equal(new[] { "0.6", "5.6", "8.6", "True" }, damage("knife"));
        Assert.Equal(new[] { "1.6", "7.6", "10.6", "True" }, damage("bat"));
        Assert.Equal(new[] { "3", "13", "17", "True" }, damage("axe"));
        Assert.Equal(new[] { "0", "5.4", "8", "False" }, damage("pistol"));
    }

    [Theory]
    [InlineData("hurt", "Ouch!|That hurts!|Argh!")]
    public void fightWordsAreRandomLinesWithoutSound(string key, string lines)
    {
        Talker talker = startHouse().talker, said = null, hid = null;
        NotificationCenter.getI.addCallback("uiTalkingTextShow", s => said = (Talker)s);
        NotificationCenter.getI.addCallback("uiTalkingTextHide", s => hid = (Talker)s);
        // talk may say nothing on a call, so silent calls are skipped. Any line that is spoken
        // must come from the list and have sound off.
        for (int i = 0; i < 30; i++)
        {
            said = null;
            talker.talk(key);
            if (said == null) continue;
            Assert.Contains(said.currentText, lines.Split('|'));
            Assert.False(said.isSoundOn);
        }
        // stop must post uiTalkingTextHide with the talker as sender.
        talker.stop();
        Assert.Same(talker, hid);
    }
}
