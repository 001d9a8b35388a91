/// <summary>
/// Which cutscene the cutscene scene plays and how it was opened; set by whoever opens that scene.
/// </summary>
public class CutscenesManager {

    public string cutsceneForShow;
    public bool isShowcaseMode;
    public bool isEnd;

    #region Singleton
    private static CutscenesManager mgr = new CutscenesManager();
    public static CutscenesManager getI
    {
        get
        {
            return mgr;
        }
    }

    public CutscenesManager()
    {
        mgr = this;
    }
    #endregion

    public void unlockCutscene(string cutsceneName_in)
    {
        DbObject dbCutscene = DbManager.instance.getDataFromTable("cutscenes", "name", cutsceneName_in);
        dbCutscene.setDataValue("is_unlocked", "True");
        DbManager.instance.save(dbCutscene);
    }
}
