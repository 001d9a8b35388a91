/*
 * Tracks home upgrades (table, bed, kitchen, door) that are built from craft recipes in the
 * "craft" table. Crafting one deletes its recipe, raises the level in the first "home_progress"
 * row and marks the recipe for the following level as known, then rebuilds the recipe cache. The
 * cache maps each result_identity to its first craft row and is built on first use.
 * isCanCraftThisRecipe reads the cache to check a recipe's required home level.
 */
using UnityEngine;
using System.Collections;
using System;

public class VipUpgradesManager {

    private Hashtable _craftData;
    private Hashtable craftData 
    {
        get
        {
            if (_craftData == null)
            {
                loadCraftData();
            }
            return _craftData;
        }
    }


    #region Singleton
    private static VipUpgradesManager mgr = new VipUpgradesManager();
    public static VipUpgradesManager getI
    {
        get
        {
            return mgr;
        }
    }

    public VipUpgradesManager()
    {
        mgr = this;
    }
    #endregion

    public void crafted(string craftedName)
    {
        Debug.Log(craftedName);
        DbManager.instance.addEqualCriteria("result_identity", craftedName);
        // The crafted recipe is found by result identity and deleted.
        DbObject dbObjCraftRecepet = DbManager.instance.fetch("craft")[0] as DbObject;
        DbManager.instance.delete(dbObjCraftRecepet);

        string upgradeName = getUpgradeNameByRecipeIdentity(craftedName);

        DbObject dbUpgrade = DbManager.instance.fetch("home_progress")[0] as DbObject;
        // Levels are stored as strings, so "2" becomes "3" and is saved.
        int nextLevel = Convert.ToInt32(dbUpgrade.getDataValue(upgradeName)) + 1;
        dbUpgrade.setDataValue(upgradeName, nextLevel.ToString());
        DbManager.instance.save(dbUpgrade);

        // While the new level is below the stored max, the recipe "<upgrade>_<level+1>" is marked
        // known, e.g. bed reaching level 2 with a max of 4 unlocks "bed_3".
        if (nextLevel < Convert.ToInt32(dbUpgrade.getDataValue(upgradeName + "_max")))
        {
            DbManager.instance.addEqualCriteria("result_identity", upgradeName + "_" + (nextLevel + 1));
            DbObject dbObjCraftRecepetNext = DbManager.instance.fetch("craft")[0] as DbObject;
            dbObjCraftRecepetNext.setDataValue("is_known", "True");
            DbManager.instance.save(dbObjCraftRecepetNext);
        }

        // The cache is rebuilt so it no longer holds the deleted recipe.
        loadCraftData();
    }

    public string getUpgradeNameByRecipeIdentity(string recipeIdentity)
    {
        string upgradeName = string.Empty;

        // The checks run in order and a later match overwrites an earlier one, so an identity
        // containing both "table" and "door" gives "door". With no match the result is an empty
        // string.
        if (recipeIdentity.Contains("table"))
        {
            upgradeName = "table";
        }
        if (recipeIdentity.Contains("bed"))
        {
            upgradeName = "bed";
        }
        if (recipeIdentity.Contains("kitchen"))
        {
            upgradeName = "kitchen";
        }
        if (recipeIdentity.Contains("door"))
        {
            upgradeName = "door";
        }

        return upgradeName;
    }

    public int getNextLevelByUpgradeName(string upgradeName)
    {
        DbObject dbUpgrade = DbManager.instance.fetch("home_progress")[0] as DbObject;
        // Returns the stored level as it is, without adding one.
        return Convert.ToInt32(dbUpgrade.getDataValue(upgradeName));
    }

    public int getMaxLevelByUpgradeName(string upgradeName)
    {
        DbObject dbUpgrade = DbManager.instance.fetch("home_progress")[0] as DbObject;
        return Convert.ToInt32(dbUpgrade.getDataValue(upgradeName + "_max"));
    }

    public bool isCanCraftThisRecipe(string resultIdentity, DbObject homeProgressData)
    {
        bool resultCanCrafted = true;

        // The Hashtable indexer returns null for an identity that is not in the cache.
        DbObject dbObjCraft = (DbObject)craftData[resultIdentity];

        string needUpgradeFromTo = dbObjCraft.getDataValue("need");
        if (needUpgradeFromTo != null && needUpgradeFromTo != string.Empty)
        {
            // The requirement has the form "<level>_<upgrade>" with a one-digit level, e.g.
            // "2_kitchen" needs a kitchen level of 2 or more.
            int needLevel = Convert.ToInt32(needUpgradeFromTo.Substring(0, 1));
            string upgradeName = needUpgradeFromTo.Substring(needLevel.ToString().Length + "_".Length);
            if (Convert.ToInt32(homeProgressData.getDataValue(upgradeName)) < needLevel)
            { //дом прокачен слабее нам нужного
                resultCanCrafted = false;
            }
        }

        return resultCanCrafted;
    }

    public void loadCraftData()
    {
        ArrayList arrListCraft = DbManager.instance.fetch("craft");
        _craftData = new Hashtable();
        foreach (DbObject dbObjCraft in arrListCraft)
        {
            // Only the first row for each result_identity is kept, and later duplicates are
            // skipped.
            if (craftData[dbObjCraft.getDataValue("result_identity")] == null)
            {
                craftData.Add(dbObjCraft.getDataValue("result_identity"), dbObjCraft);
            }
        }
    }
}
