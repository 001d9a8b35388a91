/*
 * Presents the single "settings" row as typed properties, applies the saved screen resolution and
 * records which of four tutorial hints have been shown. Every getter reads the row again and every
 * setter writes and saves it straight away, so the private fields only mirror the last value read
 * or written. Tutorial progress is a four-character string of "0" and "1" flags, indexed by
 * tutorial ID.
 */
using UnityEngine;
using System;

public class SettingsManager : MonoBehaviour {

    private int _soundsLevel;

    private int _musicLevel;

    private string _passivePerk;

    private string _activePerk;

    private string _resolutionWidth;

    private string _resolutionHeight;

    private bool _isWindowed;

    #region Singleton
    private static SettingsManager mgr = new SettingsManager();
    public static SettingsManager getI
    {
        get
        {
            return mgr;
        }
    }

    /// <summary>
    /// The constructor stores itself in mgr, so getI returns whichever instance was constructed
    /// last.
    /// </summary>
    public SettingsManager()
    {
        mgr = this;
    }
    #endregion

//================================ Getters and Setters ================================

    public int soundsLevel
    {
        get
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            string resultSound = dbObjSettings.getDataValue("sound");
            // Convert.ToInt32 parses the stored string, and non-numeric text throws a
            // FormatException.
            _soundsLevel = Convert.ToInt32(resultSound);
            return _soundsLevel;
        }
        set
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            // The level is stored as a string and saved to the database straight away.
            dbObjSettings.setDataValue("sound", value.ToString());
            DbManager.instance.save(dbObjSettings);
            _soundsLevel = value;
        }
    }

    public int musicLevel
    {
        get
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            string resultMusic = dbObjSettings.getDataValue("music");
            _musicLevel = Convert.ToInt32(resultMusic);
            return _musicLevel;
        }
        set
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            dbObjSettings.setDataValue("music", value.ToString());
            DbManager.instance.save(dbObjSettings);
            _musicLevel = value;
        }
    }

    public string passivePerk
    {
        get
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            // Perk names are stored and returned as plain strings, with no checking.
            _passivePerk = dbObjSettings.getDataValue("passive_perk");
            return _passivePerk;
        }
        set
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            dbObjSettings.setDataValue("passive_perk", value);
            DbManager.instance.save(dbObjSettings);
            _passivePerk = value;
        }
    }

    public string activePerk
    {
        get
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            _activePerk = dbObjSettings.getDataValue("active_perk");
            return _activePerk;
        }
        set
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            dbObjSettings.setDataValue("active_perk", value);
            DbManager.instance.save(dbObjSettings);
            _activePerk = value;
        }
    }

    public string resolutionWidth
    {
        get
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            // Width and height are kept as strings. resetResolution reads "0" as "no chosen
            // resolution".
            _resolutionWidth = dbObjSettings.getDataValue("resol_w");
            return _resolutionWidth;
        }
        set
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            dbObjSettings.setDataValue("resol_w", value);
            DbManager.instance.save(dbObjSettings);
            _resolutionWidth = value;
        }
    }

    public string resolutionHeight
    {
        get
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            _resolutionHeight = dbObjSettings.getDataValue("resol_h");
            return _resolutionHeight;
        }
        set
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            dbObjSettings.setDataValue("resol_h", value);
            DbManager.instance.save(dbObjSettings);
            _resolutionHeight = value;
        }
    }

    public bool isWindowed
    {
        get
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            // Convert.ToBoolean accepts "True" or "False" in any letter case and throws on any
            // other text.
            _isWindowed = Convert.ToBoolean(dbObjSettings.getDataValue("is_windowed"));
            return _isWindowed;
        }
        set
        {
            DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
            dbObjSettings.setDataValue("is_windowed", value);
            DbManager.instance.save(dbObjSettings);
            _isWindowed = value;
        }
    }

    //================================================================================

    public void resetResolution()
    {
        // A width of "0" means no saved choice, and the last entry of Screen.resolutions is
        // applied.
        if (getI.resolutionWidth != "0")
        {
            int width = Convert.ToInt32(SettingsManager.getI.resolutionWidth);
            int height = Convert.ToInt32(SettingsManager.getI.resolutionHeight);
            Resolution[] resols = Screen.resolutions;
            int selectedIndex = -1;

            // The saved size is applied only when the display lists that exact width and height.
            // Otherwise the last listed resolution is used and the saved values are reset to "0".
            for (int i = 0; i < resols.Length; i++)
            {
                if (resols[i].width == width && resols[i].height == height)
                {
                    selectedIndex = i;
                    break;
                }
            }

            if (selectedIndex != -1)
            {
                // Fullscreen is the opposite of the windowed flag.
                Screen.SetResolution(width, height, !SettingsManager.getI.isWindowed);
            }
            else
            {
                Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length - 1].width,
                                    Screen.resolutions[Screen.resolutions.Length - 1].height,
                                    !SettingsManager.getI.isWindowed);
                SettingsManager.getI.resolutionWidth = "0";
                SettingsManager.getI.resolutionHeight = "0";
            }
        }
        else
        {
            Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length - 1].width,
                                Screen.resolutions[Screen.resolutions.Length - 1].height,
                                !SettingsManager.getI.isWindowed);
        }
    }

    public bool letMeShowTutorial(int tutorialID)
    {
        bool resultWannaSeeHint = false;

        DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
        string bitClearStr = dbObjSettings.getDataValue("tutor_prgrs");

        // A "0" at the tutorial's index means the hint has not been shown yet, so it should show
        // now. An index past the string's end throws.
        if (bitClearStr[tutorialID] == '0')
        {
            resultWannaSeeHint = true;
        }

        string bitCompleteStr = string.Empty;

        // The string is rebuilt from its first four characters with the given index set to "1",
        // e.g. "0100" and ID 2 give "0110". The hint is marked as shown whether or not it was new.
        for (int i = 0; i < 4; i++)
        {
            if (i != tutorialID)
            {
                bitCompleteStr += bitClearStr[i].ToString();
            }
            else 
            {
                bitCompleteStr += "1";
            }
        }

        dbObjSettings.setDataValue("tutor_prgrs", bitCompleteStr);
        DbManager.instance.save(dbObjSettings);

        return resultWannaSeeHint;
    }

    public void clearTutorialProgress()
    {
        DbObject dbObjSettings = DbManager.instance.fetch("settings")[0] as DbObject;
        // All four hints are marked as not shown again.
        dbObjSettings.setDataValue("tutor_prgrs", "0000");
        DbManager.instance.save(dbObjSettings);
    }
}
