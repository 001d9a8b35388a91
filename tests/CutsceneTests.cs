/*
 * Plays the cutscene scene, built by Scenes.buildCutscenes from what the CutscenesManager
 * singleton is set to, and runs it frame by frame. The checks cover what is shown (skeleton skin,
 * the last sound event), the loading texts during the house generation, the unlock flags in the
 * database and the level that is loaded at the end. Seconds are run through runSeconds, and a key
 * press lasts exactly one frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CutsceneTests : GameTest
{
    private static EventSounds play(string name, bool showcase = false, bool end = false)
    {
        // These fields are set before the build and before the first frame, which runs Start on
        // the new behaviours.
        CutscenesManager.getI.cutsceneForShow = name;
        CutscenesManager.getI.isShowcaseMode = showcase;
        CutscenesManager.getI.isEnd = end;
        EventSounds sounds = Scenes.buildCutscenes().GetComponent<EventSounds>();
        Engine.RunFrame();
        return sounds;
    }

    private static List<string> playToLevel()
    {
        List<string> texts = new List<string>();
        tk2dTextMesh text = null;
        // Level loads only take effect at the end of a frame, so the name is checked after each
        // frame; 400 frames is the limit when nothing loads.
        for (int i = 0; i < 400 && Application.loadedLevelName == "empty"; i++)
        {
            Engine.RunFrame();
            GameObject found = GameObject.Find("loading_txt");
            if (found != null) text = found.GetComponent<tk2dTextMesh>();
            // ReferenceEquals is used because Object's == treats a destroyed object as null. On
            // the frame the level load destroys loading_txt, Find gives null, but the kept mesh
            // still adds its last text.
            if (!ReferenceEquals(text, null)) texts.Add(text.shownText);
        }
        return texts;
    }

    private static bool unlocked(string table, string name)
    {
        // The flag is stored as the string "True" or "False".
        return DbManager.instance.getDataFromTable(table, "name", name).getDataValue("is_unlocked") == "True";
    }

    private static void pressKey()
    {
        Engine.PressAnyKey();
        Engine.RunFrame();
    }

    [Fact]
    public void openingPlaysThenGeneratesTheHouse()
    {
        EventSounds sounds = play("start_1");

        Assert.Null(GameObject.Find("end_1"));
        Assert.Null(GameObject.Find("end_3"));
        // GameTest resets the language to English, which gives the "ENG" skin.
        Assert.Equal("ENG", GameObject.Find("start_1").GetComponent<SkeletonAnimation>().skeleton.skinName);
        Assert.Equal("start_1", sounds.lastEvent);
        List<string> texts = playToLevel();
        Assert.Equal("House", Application.loadedLevelName);
        Assert.Contains("Random generation: 1%", texts);
        // The second to last text is the final percentage, just before "Loading...".
        Assert.Equal("Random generation: 98%", texts[^2]);
        Assert.Equal("Loading...", texts[^1]);
        Assert.Equal(99, DbManager.instance.fetch("floors").Count);
        Assert.False(unlocked("cutscenes", "start_1"));
    }

    [Fact]
    public void aKeyDuringTheGenerationDoesNotGenerateTheHouseAgain()
    {
        // By 2.5 seconds the first second, in which keys are ignored, is over, so the key is
        // handled, and the floor count must still be 99.
        play("start_1");
        runSeconds(2.5f);
        pressKey();
        playToLevel();
        Assert.Equal(99, DbManager.instance.fetch("floors").Count);
    }

    [Fact]
    public void labelTakesTheFontOfEachLanguageUntilDestroyed()
    {
        tk2dFontData en = new tk2dFontData(), ru = new tk2dFontData();
        GameObject label = new GameObject("label");
        tk2dTextMesh mesh = label.AddComponent<tk2dTextMesh>();
        LocalizationMultiTypeText multi = label.AddComponent<LocalizationMultiTypeText>();
        multi.fontNames = new[] { "en", "ru" };
        multi.fontsData = new[] { en, ru };
        Engine.RunFrame();
        Assert.Same(en, mesh.shownFont);

        LanguageManager.Instance.ChangeLanguage("ru");
        Assert.Same(ru, mesh.shownFont);
        LanguageManager.Instance.ChangeLanguage("xx");
        Assert.Same(ru, mesh.shownFont);

        // Destroy only queues the object, so the following RunFrame is what removes the label
        // before the next language change.
        Object.Destroy(label);
        Engine.RunFrame();
        LanguageManager.Instance.ChangeLanguage("en");
        Assert.Same(ru, mesh.shownFont);
    }

    [Theory]
    [InlineData("ru", "RU", "end_1_ru")]
    [InlineData("xx", "", "end_1")]
    public void languageGivesSkinAndSound(string language, string skin, string sound)
    {
        LanguageManager.Instance.ChangeLanguage(language);
        EventSounds sounds = play("end_1", true);

        Assert.Equal(skin, GameObject.Find("end_1").GetComponent<SkeletonAnimation>().skeleton.skinName);
        Assert.Equal(sound, sounds.lastEvent);
    }

    [Theory]
    [InlineData("end_2", "achievement_7", false)]
    [InlineData("end_3", "achievement_8", true)]
    public void gameEndingUnlocksAndReturnsToMenu(string ending, string achievement, bool quits)
    {
        play(ending, false, true);
        // After 2.1 seconds the ending has unlocked its rows and loaded main_menu; only end_3 also
        // sets QuitRequested.
        runSeconds(2.1f);

        Assert.True(unlocked("cutscenes", ending));
        Assert.True(unlocked("achievements", achievement));
        Assert.Equal("main_menu", Application.loadedLevelName);
        Assert.Equal(quits, Engine.QuitRequested);
    }

    [Fact]
    public void showcaseSkipReturnsToMenuWithoutUnlocking()
    {
        EventSounds sounds = play("end_3", true);
        runSeconds(1.2f);
        pressKey();

        Assert.Equal("main_menu", Application.loadedLevelName);
        Assert.Equal("stop", sounds.lastEvent);
        Assert.False(unlocked("cutscenes", "end_3"));
        Assert.False(unlocked("achievements", "achievement_8"));
        Assert.False(Engine.QuitRequested);
    }

    [Fact]
    public void keyInTheFirstSecondIsIgnoredThenSkipsToGeneration()
    {
        EventSounds sounds = play("start_1");
        // A key at 0.5 seconds is inside the ignored first second; after 0.6 more seconds, a
        // second key skips the cutscene, and start_1 is destroyed at the end of that key's frame.
        runSeconds(0.5f);
        pressKey();
        Assert.Equal("start_1", sounds.lastEvent);
        Assert.NotNull(GameObject.Find("start_1"));

        runSeconds(0.6f);
        pressKey();
        Assert.Equal("stop", sounds.lastEvent);
        Assert.Null(GameObject.Find("start_1"));
        Assert.Equal("Loading...", playToLevel()[^1]);
        Assert.Equal("House", Application.loadedLevelName);
    }
}
