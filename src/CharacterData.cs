/*
 * Gives the hero's saved values as typed properties over the first row of the "character" table.
 * Each getter fetches that row again and parses its text. Each setter goes through
 * setCharacterValue, which sets one value and saves the row; DbManager.save then writes the whole
 * database to the save file. The inventory is changed through the "inventory" table.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The hero's saved state. Like the settings, every property reads or writes the single
/// "character" row directly, so the state is saved as it changes.
/// </summary>
public class CharacterData : MonoBehaviour {

    /// <summary>
    /// The character row as read by configurate: speed, dexterity, strength, weapon_bonus_factor,
    /// double_weapon_factor and tripple_weapon_factor.
    /// </summary>
    public DbObject specs;

    /// <summary>
    /// Returns this so the call can be chained. specs holds the row as fetched at this call.
    /// </summary>
    public CharacterData configurate()
    {
        specs = characterRow;
        return this;
    }

    private DbObject characterRow
    {
        // fetch applies and then clears any pending equal criteria, so a read made between
        // addEqualCriteria and its own fetch would filter the character table by them. An empty
        // table makes the index throw.
        get { return DbManager.instance.fetch("character")[0] as DbObject; }
    }

    private void setCharacterValue(string key_in, object value_in)
    {
        // The row is read, changed and saved by its id. A setter call therefore writes the save
        // file once.
        DbObject dbCharacter = characterRow;
        dbCharacter.setDataValue(key_in, value_in);
        DbManager.instance.save(dbCharacter);
    }

    public string current_weapon
    {
        get { return characterRow.getDataValue("current_weapon"); }
        set { setCharacterValue("current_weapon", value); }
    }

    public string floor_name
    {
        get { return characterRow.getDataValue("floor_name"); }
        set { setCharacterValue("floor_name", value); }
    }

    public string room_name
    {
        get { return characterRow.getDataValue("room_name"); }
        set { setCharacterValue("room_name", value); }
    }

    public float moveSpeed
    {
        // Parsing with the invariant culture reads "2.5" as 2.5 on any machine locale.
        get { return float.Parse(characterRow.getDataValue("moveSpeed"), CultureInfo.InvariantCulture); }
        set { setCharacterValue("moveSpeed", value); }
    }

    public float health
    {
        get { return float.Parse(characterRow.getDataValue("health"), CultureInfo.InvariantCulture); }
        set { setCharacterValue("health", value); }
    }

    public float food
    {
        get { return float.Parse(characterRow.getDataValue("food"), CultureInfo.InvariantCulture); }
        set { setCharacterValue("food", value); }
    }

    public float hungeFactor
    {
        get { return float.Parse(characterRow.getDataValue("hungeFactor"), CultureInfo.InvariantCulture); }
        set { setCharacterValue("hungeFactor", value); }
    }

    public float hungeToHealthFactor
    {
        get { return float.Parse(characterRow.getDataValue("hungeToHealthFactor"), CultureInfo.InvariantCulture); }
        set { setCharacterValue("hungeToHealthFactor", value); }
    }

    public bool isPoison
    {
        // Convert.ToBoolean takes "True" or "false" in any case, gives false for null and throws
        // on other text.
        get { return Convert.ToBoolean(characterRow.getDataValue("isPoison")); }
        set { setCharacterValue("isPoison", value); }
    }

    public void useWeapon(Dictionary<string, string> weaponConfig_in)
    {
        // Only the "name" entry is used. A config without it throws KeyNotFoundException.
        current_weapon = weaponConfig_in["name"];
    }

    /// <summary>
    /// Deletes one inventory row of that item.
    /// </summary>
    public void removeInventoryItem(string identity_in)
    {
        // The criterion must be added just before this fetch, which uses it up. Only the first
        // match is deleted; with no match nothing changes.
        DbManager.instance.addEqualCriteria("identity", identity_in);
        ArrayList arrListItems = DbManager.instance.fetch("inventory");
        if (arrListItems.Count > 0)
        {
            DbManager.instance.delete(arrListItems[0] as DbObject);
        }
    }
}
