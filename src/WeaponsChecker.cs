/*
 * Computes a weapon's damage figures from its item config and the character's speed, dexterity and
 * strength. A stat is required when its config value is above 0. When all required stats are met,
 * their values are summed and scaled by a perk factor into a flat bonus; otherwise damage drops to
 * 67 percent. Every figure is returned as a string rounded to one decimal.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class WeaponsChecker {

    #region Singleton
    private static WeaponsChecker mgr = new WeaponsChecker();
    public static WeaponsChecker getI
    {
        get
        {
            return mgr;
        }
    }

    public WeaponsChecker()
    {
        mgr = this;
    }
    #endregion

    //INPUT: weapon name as string
    //OUTPUT: Dictionary ("base_damage_min", "base_damage_max", "bonus", "damage_min", "damage_max", end "skill_condition")

    public Dictionary<string, string> getDamageForWeapon(string weaponName_in)
    {
        // Stats are parsed as integers and then held as floats for the bonus math.
        float spd = System.Convert.ToInt32(Character.getInstance().model.specs.getDataValue("speed"));
        float dex = System.Convert.ToInt32(Character.getInstance().model.specs.getDataValue("dexterity"));
        float str = System.Convert.ToInt32(Character.getInstance().model.specs.getDataValue("strength"));

        // This factor applies to weapons that need one stat. Two- and three-stat weapons switch to
        // their own factors below.
        float perk_factor = float.Parse(Character.getInstance().model.specs.getDataValue("weapon_bonus_factor"), CultureInfo.InvariantCulture);

        Dictionary<string, string> weaponConfig = InventoryItemsConfigsBase.getI.getConfigForItem(weaponName_in);

        // Config numbers are parsed with the current culture, while the factors use the invariant
        // culture.
        float baseDamage_min = float.Parse(weaponConfig["damage_min"]);
        float baseDamage_max = float.Parse(weaponConfig["damage_max"]);

        float basePointsSum = 0.0f;

        int reqSkillsAmount = 0;
        int metSkillsAmount = 0;

        // Only a stat that is required and met adds its full value to the sum.
        if (float.Parse(weaponConfig["str"]) > 0)
        {
            reqSkillsAmount++;
            if (str >= float.Parse(weaponConfig["str"]))
            {
                basePointsSum += str;
                metSkillsAmount++;
            }
        }

        if (float.Parse(weaponConfig["dex"]) > 0)
        {
            reqSkillsAmount++;
            if (dex >= float.Parse(weaponConfig["dex"]))
            {
                basePointsSum += dex;
                metSkillsAmount++;
            }
        }

        if (float.Parse(weaponConfig["spd"]) > 0)
        {
            reqSkillsAmount++;
            if (spd >= float.Parse(weaponConfig["spd"]))
            {
                basePointsSum += spd;
                metSkillsAmount++;
            }
        }

        Dictionary<string, string> weaponStatsDict = new Dictionary<string, string>();
        weaponStatsDict.Add("base_damage_min", baseDamage_min.ToString());
        weaponStatsDict.Add("base_damage_max", baseDamage_max.ToString());

        // A weapon that requires no stats has both counts at 0, so it takes this branch with a
        // bonus of 0.
        if (metSkillsAmount == reqSkillsAmount)
        {
            if (reqSkillsAmount == 2)
            {
                perk_factor = float.Parse(Character.getInstance().model.specs.getDataValue("double_weapon_factor"), CultureInfo.InvariantCulture);
            }
            else if (reqSkillsAmount == 3)
            {
                perk_factor = float.Parse(Character.getInstance().model.specs.getDataValue("tripple_weapon_factor"), CultureInfo.InvariantCulture);
            }

            float bonus = basePointsSum * perk_factor;
            // Convert.ToInt32 rounds to the nearest integer, so the bonus keeps one decimal, e.g.
            // 1.26 becomes 12.6, then 13, then 1.3.
            bonus = System.Convert.ToInt32(bonus * 10) / 10.0f;
            baseDamage_min += bonus;
            baseDamage_max += bonus;
            weaponStatsDict.Add("bonus", bonus.ToString());
        }
        else
        {
            // Missing any required stat scales both damages to 67 percent and records a bonus of
            // "0", e.g. 10 to 20 becomes 6.7 to 13.4.
            baseDamage_min *= 0.67f;
            baseDamage_max *= 0.67f;
            weaponStatsDict.Add("bonus", "0");
        }

        // Final damages are rounded to one decimal in the same way as the bonus.
        baseDamage_min = System.Convert.ToInt32(baseDamage_min * 10) / 10.0f;
        baseDamage_max = System.Convert.ToInt32(baseDamage_max * 10) / 10.0f;

        weaponStatsDict.Add("damage_min", baseDamage_min.ToString());
        weaponStatsDict.Add("damage_max", baseDamage_max.ToString());

        // "True" only when every required stat is met.
        weaponStatsDict.Add("skill_condition", (metSkillsAmount == reqSkillsAmount).ToString());

        return weaponStatsDict;
    }
}
