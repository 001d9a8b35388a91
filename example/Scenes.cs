// The engine's part: it builds the scenes that the engine would load from its scene files (which are
// not written here) and plays them frame by frame, turning the player's input into clicks and keys.
using System;
using UnityEngine;

public static class Scenes
{
    public const int floorsCount = 99;

    /// <summary>
    /// The House: Level with floor_1..floor_99, each with room_left, room_center (the hall with the
    /// stairs) and room_right, their waypoints and door triggers; "UI"; "GameData"; then "Character",
    /// whose parts are added so that each Awake finds what it looks up.
    /// </summary>
    public static void buildHouse()
    {
        Transform level = new GameObject("Level").transform;
        GameObject previousStairs = null;
        for (int floorIndex = 1; floorIndex <= floorsCount; floorIndex++)
        {
            GameObject floor = child(level, "floor_" + floorIndex, 0, floorIndex * 100);
            floor.AddComponent<Floor>();
            GameObject left = room(floor, "room_left", -200), center = room(floor, "room_center", 0), right = room(floor, "room_right", 200);
            GameObject stairs = child(center.transform, "point_stairs", 100, 0);
            foreach (GameObject side in new[] { left, right })
            {
                GameObject door = child(side.transform, "point_door", side == left ? 100 : -100, 0);
                link(side.transform.FindChild("waypoint").gameObject, door);
                link(door, center.transform.FindChild("waypoint").gameObject);
            }
            link(stairs, center.transform.FindChild("waypoint").gameObject);
            if (previousStairs != null) link(previousStairs, center.transform.FindChild("waypoint").gameObject);
            previousStairs = stairs;
            foreach (string trigger in new[] { "left_trigger", "hall_trigger", "right_trigger" })
                child(floor.transform, trigger, 0, 0).AddComponent<RoomTrigger>();
        }
        AreaClick lockedRoom = level.FindChild("floor_2").FindChild("room_right").GetComponent<AreaClick>();
        lockedRoom.isLocked = true;
        lockedRoom.problem = "locked_door";

        Transform ui = new GameObject("UI").transform;
        GameObject changer = child(ui, "weapons_changer", 0, 0);
        changer.AddComponent<UI_PC_WeaponsChanger>();
        changer.SetActive(false);
        child(ui, "speed_switcher", 0, 0).AddComponent<UI_PC_SpeedSwitcher>();

        new GameObject("GameData").AddComponent<GameData>();

        GameObject hero = child(child(level, "characters", 0, 0).transform, "Character", 0, 0);
        BaseSkeletonAnimation main = skeleton(hero, "main"), shadow = skeleton(hero, "shadow");
        main.connectedAnimation = shadow;
        shadow.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
        GameObject effects = child(hero.transform, "effects", 0, 0);
        effects.AddComponent<CharacterEffectsManager>();
        child(effects.transform, "blood_in_fight_1", 0, 0).SetActive(false);
        GameObject masks = child(hero.transform, "shadow_masks", 0, 0);
        foreach (string mask in new[] { "left_room_mask", "center_room_mask", "right_room_mask" })
            child(masks.transform, mask, 0, 0);
        hero.AddComponent<CharacterData>();
        hero.AddComponent<WeaponsControl>();
        hero.AddComponent<FightingManager>();
        hero.AddComponent<Pathfinder>();
        hero.AddComponent<Talker>();
        hero.AddComponent<EventSounds>();
        hero.AddComponent<BoxCollider>().enabled = false;
        hero.AddComponent<Character>();
    }

    /// <summary>
    /// The cutscene scene: CutscenesShowcase with its sound events and the four cutscenes, hidden
    /// until one is played.
    /// </summary>
    public static CutscenesShowcase buildCutscenes()
    {
        GameObject showcaseObject = new GameObject("cutscenes");
        SkeletonAnimation[] cutscenes = new SkeletonAnimation[4];
        string[] names = { "start_1", "end_1", "end_2", "end_3" };
        for (int i = 0; i < cutscenes.Length; i++)
        {
            GameObject cutscene = child(showcaseObject.transform, names[i], 0, 0);
            cutscene.SetActive(false);
            cutscenes[i] = cutscene.AddComponent<SkeletonAnimation>();
            cutscenes[i].AnimationName = "animation";
        }
        showcaseObject.AddComponent<EventSounds>();
        CutscenesShowcase showcase = showcaseObject.AddComponent<CutscenesShowcase>();
        showcase.startOne = cutscenes[0];
        showcase.endOne = cutscenes[1];
        showcase.endTwo = cutscenes[2];
        showcase.endThree = cutscenes[3];
        return showcase;
    }

    /// <summary>
    /// The object at a path under Level, such as "floor_3/room_left" or "floor_3/room_left/objects/bed".
    /// </summary>
    public static GameObject find(string path)
    {
        Transform found = GameObject.Find("Level").transform;
        foreach (string part in path.Split('/')) found = found == null ? null : found.FindChild(part);
        if (found == null) throw new ArgumentException("nothing at Level/" + path);
        return found.gameObject;
    }

    /// <summary>
    /// The player clicks the object at the path (a room, a room object, the speed switcher...).
    /// </summary>
    public static void click(GameObject clicked)
    {
        clicked.GetComponent<tk2dUIItem>().SimulateDown();
    }

    /// <summary>
    /// Plays frames until the hero has stood still for four seconds, out of any fight when
    /// untilFightEnds (at most two minutes); the frames played.
    /// </summary>
    public static int settle(bool untilFightEnds)
    {
        int frames = 0;
        for (int calmFrames = 0; calmFrames < 200 && frames < 6000; frames++)
        {
            Engine.RunFrame();
            GameObject hero = GameObject.Find("Character");
            if (hero == null) break;
            Character character = hero.GetComponent<Character>();
            bool isBusy = character.pathfinder.isMoving || (untilFightEnds && character.fightingManager.fightingIsBegin);
            calmFrames = isBusy ? 0 : calmFrames + 1;
        }
        return frames;
    }

    private static GameObject child(Transform parent, string name, float x, float y)
    {
        GameObject created = new GameObject(name);
        created.transform.parent = parent;
        created.transform.localPosition = new Vector3(x, y);
        return created;
    }

    private static GameObject room(GameObject floor, string name, float x)
    {
        GameObject created = child(floor.transform, name, x, 0);
        child(created.transform, "waypoint", 0, 0);
        child(created.transform, "enemies", 0, 0);
        child(created.transform, "objects", 0, 0);
        created.AddComponent<AreaClick>();
        created.AddComponent<AreaObjects>();
        return created;
    }

    private static void link(GameObject a, GameObject b)
    {
        foreach (GameObject point in new[] { a, b })
            if (point.GetComponent<WayPoint>() == null) point.AddComponent<WayPoint>();
        a.GetComponent<WayPoint>().connectedPoints = append(a.GetComponent<WayPoint>().connectedPoints, b);
        b.GetComponent<WayPoint>().connectedPoints = append(b.GetComponent<WayPoint>().connectedPoints, a);
    }

    private static GameObject[] append(GameObject[] points, GameObject point)
    {
        GameObject[] result = new GameObject[points.Length + 1];
        points.CopyTo(result, 0);
        result[points.Length] = point;
        return result;
    }

    private static BaseSkeletonAnimation skeleton(GameObject hero, string name)
    {
        GameObject created = child(hero.transform, name, 0, 0);
        created.AddComponent<SkeletonAnimation>();
        return created.AddComponent<BaseSkeletonAnimation>();
    }
}
