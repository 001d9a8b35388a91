/// <summary>
/// Marks achievements unlocked in the "achievements" table.
/// </summary>
public class AchievementsManager {

    #region Singleton
    private static AchievementsManager mgr = new AchievementsManager();
    public static AchievementsManager getI
    {
        get
        {
            return mgr;
        }
    }

    public AchievementsManager()
    {
        mgr = this;
    }
    #endregion

    /// <summary>
    /// Unlocks it once; an unlocked achievement stays as it is.
    /// </summary>
    public void achievementUnlocked(string achievementName_in)
    {
        DbObject dbAchievement = DbManager.instance.getDataFromTable("achievements", "name", achievementName_in);
        if (dbAchievement.getDataValue("is_unlocked") == "True") return;

        dbAchievement.setDataValue("is_unlocked", "True");
        DbManager.instance.save(dbAchievement);
    }
}
