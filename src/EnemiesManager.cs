/// <summary>
/// Enemy rows of the "enemies" table: health, damage and the x of each room side.
/// </summary>
public class EnemiesManager {

    #region Singleton
    private static EnemiesManager mgr = new EnemiesManager();
    public static EnemiesManager getI
    {
        get
        {
            return mgr;
        }
    }

    public EnemiesManager()
    {
        mgr = this;
    }
    #endregion

    public DbObject getEnemyDataByName(string enemyName_in)
    {
        return DbManager.instance.getDataFromTable("enemies", "name", enemyName_in);
    }
}
