/// <summary>
/// The rows of "objects_storage": what each room object is made of (type, prefab,
/// interactive_component, base_state).
/// </summary>
public class ObjectStorageDataManager {

    #region Singleton
    private static ObjectStorageDataManager mgr = new ObjectStorageDataManager();
    public static ObjectStorageDataManager getI
    {
        get
        {
            return mgr;
        }
    }

    public ObjectStorageDataManager()
    {
        mgr = this;
    }
    #endregion

    public DbObject getDataForItemWithName(string itemName_in)
    {
        return DbManager.instance.getDataFromTable("objects_storage", "name", itemName_in);
    }
}
