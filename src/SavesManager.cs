/*
 * Handles save-level upkeep: it wipes user data when the stored database version is below a
 * threshold, resets progress for a new game while keeping some tables, and caches the difficulty
 * multiplier. The multiplier is loaded from the difficulty setting on first read and loaded again
 * whenever that setting changes.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Globalization;

public class SavesManager : MonoBehaviour {

    /// <summary>
    /// Zero marks the value as not loaded, so the getter loads it on first use. A stored multiplier
    /// of exactly 0 would therefore be loaded again on every read.
    /// </summary>
    private float _currentDifficultyKoeff = 0;
    public float currentDifficultyKoeff
    {
        get
        {
            if (_currentDifficultyKoeff == 0)
            {
                refreshDifficultyKoeff();
            }
            return _currentDifficultyKoeff;
        }
    }

    #region Singleton
    private static SavesManager mgr = new SavesManager();
    public static SavesManager getI
    {
        get
        {
            return mgr;
        }
    }

    public SavesManager()
    {
        mgr = this;
    }
    #endregion

    public void checkDbVersion()
    {
        // The version is parsed with the invariant culture so that "." is read as the decimal
        // point on every locale. Any value below 0.021 deletes all user data.
        float dbVersion_system = float.Parse((DbManager.instance.fetch("system")[0] as DbObject).getDataValue("db_version"), CultureInfo.InvariantCulture);

        if (dbVersion_system < 0.021f)
        {
            DbManager.instance.deleteAllUserData();
        }
    }

    public void beginNewGame()
    {
        SettingsManager.getI.clearTutorialProgress();

        // The rows to keep are fetched before deleteAllUserData and written back after it.
        DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
        ArrayList arrListJournals = DbManager.instance.fetch("journal");
        ArrayList arrListPerks = DbManager.instance.fetch("perks");
        ArrayList arrListDictFragments = DbManager.instance.fetch("dictaphone");
        ArrayList arrListCutScenes = DbManager.instance.fetch("cutscenes");
        ArrayList arrListAchievementVars = DbManager.instance.fetch("achievement_vars");

        DbManager.instance.deleteAllUserData();

        DbManager.instance.save(dbObjSettings);

        // Journal rows are inserted again in reverse of their fetched order, as new rows holding
        // only identity and is_new.
        arrListJournals.Reverse();
        for (int i = 0; i < arrListJournals.Count; i++)
        {
            DbObject dbObj = new DbObject("journal");
            dbObj.setDataValue("identity", (arrListJournals[i] as DbObject).getDataValue("identity"));
            dbObj.setDataValue("is_new", (arrListJournals[i] as DbObject).getDataValue("is_new"));
            DbManager.instance.insert(dbObj, false);
        }

        for (int i = 0; i < arrListDictFragments.Count; i++)
        {
            DbManager.instance.save(arrListDictFragments[i] as DbObject);
        }

        for (int i = 0; i < arrListPerks.Count; i++)
        {
            DbObject dbPerkOld = arrListPerks[i] as DbObject;
            // Each old perk row takes its state from the row found in the table after the wipe,
            // and is then saved.
            DbObject dbPerkReal = DbManager.instance.getDataFromTable("perks", "name", dbPerkOld.getDataValue("name"));
            dbPerkOld.setDataValue("state", dbPerkReal.getDataValue("state"));
            DbManager.instance.save(dbPerkOld);
        }

        for (int i = 0; i < arrListCutScenes.Count; i++)
        {
            DbManager.instance.save(arrListCutScenes[i] as DbObject);
        }

        for (int i = 0; i < arrListAchievementVars.Count; i++)
        {
            DbManager.instance.save(arrListAchievementVars[i] as DbObject);
        }

        // Every new game sets the "vegan_flag" achievement variable to "True".
        DbObject tmpObj = DbManager.instance.getDataFromTable("achievement_vars", "name", "vegan_flag");
        tmpObj.setDataValue("value", "True");
        DbManager.instance.save(tmpObj);

        // flush runs once, after all the saves and inserts above.
        DbManager.instance.flush();
    }

    public void difficultyLevelChanged(string selectedDifficultyLevel)
    {
        DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
        dbObjSettings.setDataValue("difficulty", selectedDifficultyLevel);
        DbManager.instance.save(dbObjSettings);

        // The cached multiplier is reloaded at once so the next read sees the new level.
        refreshDifficultyKoeff();
    }

    private void refreshDifficultyKoeff()
    {
        DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
        // The multiplier comes from a generation variable named after the setting, e.g. difficulty
        // "hard" reads "difficulty_hard".
        _currentDifficultyKoeff = float.Parse(RandomGenerationAssistant.getI.getRandomGenerationVar("difficulty_" + dbObjSettings.getDataValue("difficulty")), CultureInfo.InvariantCulture);
    }
}
