using System;

/// <summary>
/// The state of perks in the "perks" table: "ready", or a number of hunger ticks left before the
/// perk is ready again.
/// </summary>
public class PerksManager {

    #region Singleton
    private static PerksManager mgr = new PerksManager();
    public static PerksManager getI
    {
        get
        {
            return mgr;
        }
    }

    public PerksManager()
    {
        mgr = this;
    }
    #endregion

    public string getStateOfCurrentActivePerk()
    {
        return DbManager.instance.getDataFromTable("perks", "name", SettingsManager.getI.activePerk).getDataValue("state");
    }

    /// <summary>
    /// One tick for the active perk: a numeric state counts down by one and becomes "ready" at 0.
    /// </summary>
    public void characterPathIteration()
    {
        DbObject dbPerk = DbManager.instance.getDataFromTable("perks", "name", SettingsManager.getI.activePerk);
        int ticksLeft;
        if (dbPerk == null || !Int32.TryParse(dbPerk.getDataValue("state"), out ticksLeft)) return;

        ticksLeft--;
        dbPerk.setDataValue("state", ticksLeft <= 0 ? "ready" : ticksLeft.ToString());
        DbManager.instance.save(dbPerk);
    }
}
