// Stand-in for the localisation plug-in: texts by key from Resources/Localization/<language>.json
// beside the program, the current language and its change event.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public class LanguageManager
{
    private static LanguageManager instance;
    public static LanguageManager Instance { get { return instance ?? (instance = new LanguageManager()); } }

    public event Action<LanguageManager> OnChangeLanguage;
    public string language = "en";
    private Dictionary<string, string> texts;

    private LanguageManager() { load(); }

    /// <summary>null for a key the language lacks.</summary>
    public string GetTextValue(string key)
    {
        string value;
        return texts.TryGetValue(key, out value) ? value : null;
    }

    public void ChangeLanguage(string language_in)
    {
        language = language_in;
        load();
        if (OnChangeLanguage != null) OnChangeLanguage(this);
    }

    private void load()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", language + ".json");
        texts = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
    }
}
