using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One row of a database table: string values by key. Values of any type are kept in their
/// invariant string form, so "0.5" and "True" read back the same on every machine.
/// </summary>
public class DbObject {

    internal readonly string tableName;
    internal readonly Dictionary<string, string> values;

    public DbObject(string tableName_in) : this(tableName_in, new Dictionary<string, string>())
    {
    }

    internal DbObject(string tableName_in, Dictionary<string, string> values_in)
    {
        tableName = tableName_in;
        values = new Dictionary<string, string>(values_in);
    }

    /// <summary>
    /// An empty string when the row lacks the key.
    /// </summary>
    public string getDataValue(string key)
    {
        string value;
        return values.TryGetValue(key, out value) ? value : string.Empty;
    }

    public void setDataValue(string key, object value)
    {
        values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public override string ToString()
    {
        return tableName + " " + getDataValue("id") + " " + getDataValue("name");
    }
}
