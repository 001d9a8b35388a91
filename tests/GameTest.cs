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

    /// <summary>
    /// The first row of the table whose field holds the value.
    /// </summary>
    protected static DbObject row(string table, string field, string value)
    {
        return DbManager.instance.getDataFromTable(table, field, value);
    }

    /// <summary>
    /// Writes one value of the row and saves it.
    /// </summary>
    protected static void put(DbObject row_in, string key, object value)
    {
        row_in.setDataValue(key, value);
        DbManager.instance.save(row_in);
    }

    protected static void runSeconds(float seconds)
    {
        Engine.RunFrames((int)(seconds / Time.deltaTime));
    }
}
