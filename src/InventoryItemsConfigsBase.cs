using System.Collections.Generic;

/// <summary>
/// Item configs from "items_config": name, weapon_type, damage_min/max, str, dex, spd, energy,
/// health. "hands" is configured as a weapon too.
/// </summary>
public class InventoryItemsConfigsBase {

    #region Singleton
    private static InventoryItemsConfigsBase mgr = new InventoryItemsConfigsBase();
    public static InventoryItemsConfigsBase getI
    {
        get
        {
            return mgr;
        }
    }

    public InventoryItemsConfigsBase()
    {
        mgr = this;
    }
    #endregion

    public Dictionary<string, string> getConfigForItem(string itemName_in)
    {
        DbObject dbItem = DbManager.instance.getDataFromTable("items_config", "name", itemName_in);
        return new Dictionary<string, string>(dbItem.values);
    }
}
