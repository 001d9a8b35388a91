using UnityEngine;
using Xunit;

// The engine is one shared world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty scene, the default database, English and fresh game singletons.
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        Application.LoadLevel("empty");
        Engine.RunFrame();
        Engine.QuitRequested = false;
        DbManager.instance.deleteAllUserData();
        if (LanguageManager.Instance.language != "en") LanguageManager.Instance.ChangeLanguage("en");
        new NotificationCenter();
        new QuestsManager();
        new CutscenesManager();
        new SavesManager();
        new VipUpgradesManager();
    }

    /// <summary>
    /// The House as the example builds it, after its first frame; the hero.
    /// </summary>
    protected static Character startHouse()
    {
        Scenes.buildHouse();
        Engine.RunFrame();
        return Character.getInstance();
    }

    protected static void runSeconds(float seconds)
    {
        Engine.RunFrames((int)(seconds / Time.deltaTime));
    }
}
