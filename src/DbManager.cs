using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

/// <summary>
/// The game's small database: tables of rows of string values, each row known by its "id". It is
/// read from the save file under persistentDataPath when there is one, else from the default
/// database in Resources; changes are written back to the save file.
/// </summary>
public class DbManager {

    private Dictionary<string, List<Dictionary<string, string>>> tables;

    private List<KeyValuePair<string, string>> equalCriteria = new List<KeyValuePair<string, string>>();

    private static string savePath
    {
        get { return Path.Combine(Application.persistentDataPath, "save.json"); }
    }

    private static string defaultPath
    {
        get { return Path.Combine(AppContext.BaseDirectory, "Resources", "database.json"); }
    }

    #region Singleton
    private static DbManager mgr = new DbManager();
    public static DbManager instance
    {
        get
        {
            return mgr;
        }
    }

    /// <summary>
    /// Reads the save file, as the game does when it starts.
    /// </summary>
    public DbManager()
    {
        tables = load(File.Exists(savePath) ? savePath : defaultPath);
        mgr = this;
    }
    #endregion

    /// <summary>
    /// Filters the next fetch only; several criteria are all required.
    /// </summary>
    public void addEqualCriteria(string field, string value)
    {
        equalCriteria.Add(new KeyValuePair<string, string>(field, value));
    }

    /// <summary>
    /// Copies of the table's rows that meet the pending criteria, which are then cleared.
    /// </summary>
    public ArrayList fetch(string tableName)
    {
        ArrayList resultRows = new ArrayList();
        foreach (Dictionary<string, string> row in tables[tableName])
        {
            DbObject dbObj = new DbObject(tableName, row);
            if (equalCriteria.TrueForAll(criteria => dbObj.getDataValue(criteria.Key) == criteria.Value))
            {
                resultRows.Add(dbObj);
            }
        }
        equalCriteria.Clear();
        return resultRows;
    }

    public DbObject getDataFromTable(string tableName, string field, string value)
    {
        addEqualCriteria(field, value);
        ArrayList arrListRows = fetch(tableName);
        return arrListRows.Count > 0 ? arrListRows[0] as DbObject : null;
    }

    /// <summary>
    /// Writes the row over the one with its id, adding it when the table has no such id.
    /// </summary>
    public void save(DbObject dbObj)
    {
        List<Dictionary<string, string>> rows = tables[dbObj.tableName];
        int index = rows.FindIndex(row => row["id"] == dbObj.getDataValue("id"));
        if (index == -1)
        {
            rows.Add(new Dictionary<string, string>(dbObj.values));
        }
        else
        {
            rows[index] = new Dictionary<string, string>(dbObj.values);
        }
        flush();
    }

    /// <summary>
    /// Adds the row under a new id; without flushNow it is written with the next write or flush.
    /// </summary>
    public void insert(DbObject dbObj, bool flushNow)
    {
        List<Dictionary<string, string>> rows = tables[dbObj.tableName];
        int newId = 1;
        foreach (Dictionary<string, string> row in rows)
        {
            newId = Math.Max(newId, Convert.ToInt32(row["id"]) + 1);
        }
        dbObj.setDataValue("id", newId);
        rows.Add(new Dictionary<string, string>(dbObj.values));
        if (flushNow)
        {
            flush();
        }
    }

    public void delete(DbObject dbObj)
    {
        tables[dbObj.tableName].RemoveAll(row => row["id"] == dbObj.getDataValue("id"));
        flush();
    }

    /// <summary>
    /// Puts every table back to the default database, with the same ids.
    /// </summary>
    public void deleteAllUserData()
    {
        tables = load(defaultPath);
        flush();
    }

    public void flush()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(savePath, JsonSerializer.Serialize(tables));
    }

    private static Dictionary<string, List<Dictionary<string, string>>> load(string path)
    {
        return JsonSerializer.Deserialize<Dictionary<string, List<Dictionary<string, string>>>>(File.ReadAllText(path));
    }
}
