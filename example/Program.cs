// The start: builds the House (or the cutscene scene), plays it, turns the arguments into the
// player's clicks and key presses, and prints what the game did.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Printed when there are no arguments, and the House is still built and reported then. It is
    /// printed again on an unknown command, just before Main returns 2.
    /// </summary>
    private const string usage = @"usage: dotnet run --project example -- [new] [command ...]
  new                  begin a new game first (everything back to the defaults but the kept data)
  floor_N/room_X       click that room (floor_1..floor_99; room_left, room_center, room_right)
  hover:PATH, out:PATH, use:PATH
                       hover, leave or click a room object, e.g. use:floor_3/room_left/objects/bed
  speed                click the gameplay speed switcher
  weapon:NAME          choose a weapon in the weapons changer (hands, knife, bat, axe, pistol)
  eat:ITEM, heal:ITEM  eat or use an inventory item (apple, bandage)
  tick:NAME            the game clock posts a tick (hungerIteration, liftIteration)
  quest, phone         start the next quest; close the quest phone
  wait:SECONDS         let the game play on
  cutscene:NAME[:showcase|:end]
                       play a cutscene (start_1, end_1, end_2, end_3) instead of the House
  key                  press a key";

    public static int Main(string[] args)
    {
        if (args.Length == 0) Console.WriteLine(usage);
        // Only a leading new counts, and it is dropped from args. A later new is an unknown
        // command.
        if (args.Length > 0 && args[0] == "new")
        {
            SavesManager.getI.beginNewGame();
            args = args[1..];
        }
        // Only the first command picks the scene. For cutscene:end_2:end, parts is {cutscene,
        // end_2, end}, so isEnd is true and isShowcaseMode false.
        if (args.Length > 0 && args[0].StartsWith("cutscene:"))
        {
            string[] parts = args[0].Split(':');
            CutscenesManager.getI.cutsceneForShow = parts[1];
            CutscenesManager.getI.isShowcaseMode = parts.Length > 2 && parts[2] == "showcase";
            CutscenesManager.getI.isEnd = parts.Length > 2 && parts[2] == "end";
            Scenes.buildCutscenes();
            Console.WriteLine("cutscene scene: " + parts[1]);
        }
        else
        {
            Scenes.buildHouse();
            // The callbacks are added before the first frame, so notifications posted from it on
            // are printed.
            listen();
            Engine.RunFrame();
            Console.WriteLine("House: hero in " + heroPlace());
        }

        foreach (string command in args)
        {
            // A cutscene command was used above to choose the scene; any later one is skipped.
            if (command.StartsWith("cutscene:")) continue;
            Console.WriteLine("> " + command);
            if (!run(command))
            {
                Console.WriteLine(usage);
                return 2;
            }
            if (GameObject.Find("Character") != null) report();
        }
        // The cutscene scene plays up to 1500 frames. For the House, settle(true) returns exactly
        // 200 only if the hero was still from its first frame. Then, after at least one command,
        // the last report already shows that state and the final one is skipped.
        if (GameObject.Find("Character") == null) play(1500);
        else if (Scenes.settle(true) <= 200 && args.Length > 0 && GameObject.Find("Character") != null) return 0;
        report();
        return 0;
    }

    private static bool run(string command)
    {
        // "wait:1.5" gives argument "1.5"; a command without a colon gets null.
        string[] parts = command.Split(':');
        string argument = parts.Length > 1 ? parts[1] : null;
        switch (parts[0])
        {
            case "speed": Scenes.click(GameObject.Find("speed_switcher")); break;
            // An unknown path makes Scenes.find throw an ArgumentException, which is not caught
            // here or in Main.
            case "hover": Scenes.find(argument).GetComponent<tk2dUIItem>().SimulateHoverOver(); break;
            case "out": Scenes.find(argument).GetComponent<tk2dUIItem>().SimulateHoverOut(); break;
            case "use": Scenes.click(Scenes.find(argument)); break;
            case "weapon": GameObject.Find("UI").transform.FindChild("weapons_changer").GetComponent<UI_PC_WeaponsChanger>().chooseWeapon(argument); break;
            case "eat": Character.getInstance().eat(argument, false); break;
            case "heal": Character.getInstance().useMedical(argument); break;
            case "tick": NotificationCenter.getI.postNotification(argument, null); break;
            case "quest": QuestsManager.getI.startNextQuest(0); break;
            case "phone": NotificationCenter.getI.postNotification("closeQuestPhone", null); break;
            case "key": Engine.PressAnyKey(); break;
            case "wait":
                // Seconds become frames: with a Time.deltaTime of 0.02, wait:3 plays 150 frames.
                // It returns without settling.
                play((int)(float.Parse(argument) / Time.deltaTime));
                return true;
            default:
                // Any other word that isn't a floor path is unknown, so Main prints the usage and
                // returns 2.
                if (!command.StartsWith("floor_")) return false;
                Scenes.click(Scenes.find(command));
                break;
        }
        // The House plays until the hero has been still for 200 frames, fights ignored. The
        // cutscene scene gets one frame.
        if (GameObject.Find("Character") != null) Scenes.settle(false);
        else play(1);
        return true;
    }

    /// <summary>
    /// Kept across calls, so the last mesh found is still read on frames where Find no longer
    /// returns the overlay.
    /// </summary>
    private static tk2dTextMesh loadingText;
    private static string lastLoadingText = string.Empty;

    /// <summary>
    /// Plays the frames, printing the loading overlay's text as it changes (every third of the random
    /// generation), until a level is asked for.
    /// </summary>
    private static void play(int frames)
    {
        // The loop ends once a level is asked for, so fewer frames may run.
        for (int i = 0; i < frames && Application.loadedLevelName == null; i++)
        {
            Engine.RunFrame();
            GameObject overlayText = GameObject.Find("loading_txt");
            if (overlayText != null) loadingText = overlayText.GetComponent<tk2dTextMesh>();
            if (ReferenceEquals(loadingText, null) || loadingText.shownText == lastLoadingText) continue;
            lastLoadingText = loadingText.shownText;
            // The last word without its sign: " 66%" gives 66, printed since 66 % 33 is 0. Values
            // 1, 33 and 99 print too, but 50 and 100 don't. Text without a percent counts as 0, so
            // each of its changes prints.
            string percent = lastLoadingText.Contains("%") ? lastLoadingText.Substring(lastLoadingText.LastIndexOf(' ') + 1).TrimEnd('%') : "0";
            if (percent == "1" || Convert.ToInt32(percent) % 33 == 0) Console.WriteLine("  loading overlay: " + lastLoadingText);
        }
    }

    private static void listen()
    {
        // Each cast takes the sender as the type posted with that notification. For enemyInRoom
        // that is the room's AreaObjects, whose parent is its floor.
        NotificationCenter.getI.addCallback("characterComesToRoom", sender => Console.WriteLine("  hero arrives in " + heroPlace()));
        NotificationCenter.getI.addCallback("uiTalkingTextShow", sender => Console.WriteLine("  hero says: " + ((Talker)sender).currentText));
        NotificationCenter.getI.addCallback("enemyInRoom", sender => Console.WriteLine("  enemy in " + ((AreaObjects)sender).transform.parent.name + "/" + ((AreaObjects)sender).name));
        NotificationCenter.getI.addCallback("HeroAttackMoment", sender => Console.WriteLine("  hero strikes"));
        NotificationCenter.getI.addCallback("showQuestPhone", sender => Console.WriteLine("  SMS from " + QuestsManager.getI.tempSms["from"] + ": " + QuestsManager.getI.tempSms["body"]));
        NotificationCenter.getI.addCallback("gameplaySpeedChanged", sender => Console.WriteLine("  gameplay speed x" + ((UI_PC_SpeedSwitcher)sender).currentGameplaySpeedScale + ", hero walks at " + Character.getInstance().pathfinder.moveSpeed));
        // Each lambda captures its own loop variable, so it prints the name it was added for.
        foreach (string shown in new[] { "uiShowSleepingManager", "uiShowTutorialMarkers", "uiShowTutorialAttack", "newExperienceLevel", "showWeaponsChanger", "hideWeaponsChanger", "weaponChangedByChanger" })
            NotificationCenter.getI.addCallback(shown, sender => Console.WriteLine("  " + shown));
    }

    /// <summary>
    /// Each UI object's text prints once per run, when report first sees it; later changes aren't
    /// printed.
    /// </summary>
    private static readonly HashSet<GameObject> printedTexts = new HashSet<GameObject>();

    private static void report()
    {
        GameObject ui = GameObject.Find("UI");
        for (int i = 0; ui != null && i < ui.transform.childCount; i++)
        {
            Transform shown = ui.transform.GetChild(i);
            Transform text = shown.FindChild("text");
            if (text != null && printedTexts.Add(shown.gameObject))
                Console.WriteLine("  over the hero: " + text.GetComponent<tk2dTextMesh>().shownText);
        }
        GameObject hero = GameObject.Find("Character");
        if (hero != null)
        {
            Character character = hero.GetComponent<Character>();
            Console.WriteLine("  hero: " + heroPlace() + ", health " + character.model.health + ", food " + character.model.food + ", weapon " + character.weaponsControl.currentWeaponName + ", music " + character.currentGlobalTrack);
        }
        if (Application.loadedLevelName != null) Console.WriteLine("  level asked: " + Application.loadedLevelName);
        if (Engine.QuitRequested) Console.WriteLine("  quit asked");
    }

    private static string heroPlace()
    {
        // Gives e.g. "floor_3/room_left" from the hero's model.
        Character character = Character.getInstance();
        return character.model.floor_name + "/" + character.model.room_name;
    }
}
