/*
 * Runs quests stored as rows in the "quests" table, each with a "state" counter and step fields
 * named "a1", "a2" and so on. startNextQuest picks a random quest in state "0". nextStepForQuest
 * moves the state forward, acts on the new step (phone message, relocation or finish) and then
 * calls analizeQuest to prepare the step after it, either spawning an enemy or advancing once
 * more. Game events come in through heroComesToRoom, enemyKilled, deadManUsed and
 * interactiveObjectUsed, and each one advances a quest whose current step matches it. tempSms
 * hands the latest message to the phone UI.
 */
using UnityEngine;
using System.Collections;
using System;

public class QuestsManager : MonoBehaviour {

    /// <summary>
    /// Holds the "from" and "body" of the latest quest message; addSms replaces it before it posts
    /// "showQuestPhone".
    /// </summary>
    public Hashtable tempSms;

    private System.Random rnd = new System.Random();

    #region Singleton
    private static QuestsManager mgr = new QuestsManager();
    public static QuestsManager getI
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
    public QuestsManager()
    {
        mgr = this;
    }
    #endregion

    public void startNextQuest(int floorNum)
    {
        // The criterion narrows the next fetch to quests that have not started (state "0").
        DbManager.instance.addEqualCriteria("state", "0");
        ArrayList arrListQuests = DbManager.instance.fetch("quests");
        // When every candidate is ruled out, no quest is started.
        DbObject dbQuest = getRandomQuest(arrListQuests);
        if (dbQuest == null) return;
        Debug.Log(dbQuest);
        nextStepForQuest(dbQuest);
    }

    private DbObject getRandomQuest(ArrayList unknownQuestsList)
    {
        if (unknownQuestsList.Count == 0) return null;
        // Next(0, Count) returns an index from 0 to Count - 1.
        int index = rnd.Next(0, unknownQuestsList.Count);
        DbObject resultDbQuest = (DbObject)unknownQuestsList[index];
        // A "special" quest is only usable when its object exists with state "not_used". Otherwise
        // it is removed from the list and another pick is made by recursion, which ends with null
        // once the list is empty.
        if (resultDbQuest.getDataValue("name").Contains("special"))
        {
            DbObject dbObj = checkSpecialQuest(resultDbQuest);
            if (dbObj == null)
            {
                unknownQuestsList.RemoveAt(index);
                resultDbQuest = getRandomQuest(unknownQuestsList);
            }
            else
            {
                string room = dbObj.getDataValue("room");
                switch (room)
                {
                    // Room names are cut to one letter so that addSms can later read the location
                    // back at fixed positions.
                    case "left": room = "l"; break;
                    case "right": room = "r"; break;
                    case "center": room = "c"; break;
                }
                string floor = dbObj.getDataValue("floor_index");
                // Prefixes the quest name with the object's location and saves the row, e.g. room
                // "left" on floor 3 turns "special_tv" into "l_3_special_tv".
                resultDbQuest.setDataValue("name", room + "_" + floor + "_" + resultDbQuest.getDataValue("name"));
                DbManager.instance.save(resultDbQuest);
            }
        }
        return resultDbQuest;
    }

    private DbObject checkSpecialQuest(DbObject randomQuestData)
    {
        DbObject resultDbObj_out = null;

        // The first 8 characters, the length of "special_", are skipped, so "special_tv" searches
        // for objects named "tv".
        string objName = randomQuestData.getDataValue("name").Substring(8);
        Debug.Log(objName);

        DbManager.instance.addEqualCriteria("name", objName);
        ArrayList arrListObjs = DbManager.instance.fetch("room_objects");

        Debug.Log(arrListObjs.Count);
        if (arrListObjs.Count > 0)
        {
            // The first object in state "not_used" wins; null is returned when there is none.
            foreach (DbObject dbObj in arrListObjs)
            {
                if (dbObj.getDataValue("state") == "not_used")
                {
                    resultDbObj_out = dbObj;
                    break;
                }
            }
        }

        return resultDbObj_out;
    }

    private void nextStepForQuest(DbObject questData)
    {
        string state = questData.getDataValue("state");
        // State is stored as a string, so it is parsed, incremented and written back, e.g. "2"
        // becomes "3", which selects step field "a3".
        questData.setDataValue("state", (Convert.ToInt32(state) + 1).ToString());

        string need = "a" + questData.getDataValue("state");
        need = questData.getDataValue(need);

        // An empty step value is treated the same as "finish".
        if (need == string.Empty)
        {
            need = "finish";
        }

        // At most one branch runs. A step that matches none of them only moves the state forward.
        if (need == "finish")
        {
            finishQuest(questData);
        }
        else if (need.Contains("sms"))
        {
            addSms(questData, need);
        }
        else if (need.Contains("goto"))
        {
            gotoRandomRoom();
        }

        DbManager.instance.save(questData);

        // After a step that does not finish the quest, analizeQuest may move the state again, so
        // the row is saved both before and after that call.
        if (need != "finish")
            analizeQuest(questData);
        DbManager.instance.save(questData);
    }

    private void analizeQuest(DbObject questData)
    {
        // Looks one step ahead without changing the state, e.g. state 3 reads "a4".
        string need = "a" + (Convert.ToInt32(questData.getDataValue("state")) + 1);
        need = questData.getDataValue(need);

        if (need == string.Empty)
        {
            need = "finish";
        }

        if (need == "finish")
        {
            finishQuest(questData);
        }
        else if (need.Contains("enemy"))
        {
            addEnemy(questData);
        }
        else if (need == "dead_man")
        {
            preDeadMan(questData);
        }
        else if (need.Contains("special"))
        {
            preSpecialObject(questData);
        }
    }

    private void addSms(DbObject questData, string state)
    {
        // Sender and body texts are looked up by keys built from the step value.
        string sendName = LanguageManager.Instance.GetTextValue("Quest SMS from: " + state);
        string smsText = LanguageManager.Instance.GetTextValue("Quest SMS body: " + state);

        // When the body contains "XXX", it is filled with a floor number and the next step is
        // written as a "goto_<room>_<floor>" target.
        if (smsText.Contains("XXX"))
        {
            string gotoFloorNum = "NULL";
            string gotoRoom = "NULL";

            string needObj = questData.getDataValue("name");
            string obtainedStateString = "a" + (Convert.ToInt32(questData.getDataValue("state")) + 2);
            // For a special quest whose name contains the object two steps ahead, the location
            // comes from the prefix added by getRandomQuest. The first letter is the room and the
            // floor takes one or two characters, e.g. "l_3_special_tv" gives "l" and "3", and
            // "l_12_special_tv" gives "l" and "12".
            if (needObj.Contains("special") && needObj.Contains(questData.getDataValue(obtainedStateString)))
            {
                gotoRoom = needObj.Substring(0, 1);
                gotoFloorNum = needObj.Substring(2, 2).Contains("_") ? needObj.Substring(2, 1) : needObj.Substring(2, 2);
            }
            else
            {
                // need chenge floors
                Hashtable ht = gotoRandomRoom();
                // Otherwise gotoRandomRoom chooses a floor and side near the hero.
                gotoFloorNum = ht["floor_num"].ToString();
                gotoRoom = ht["room"].ToString();
            }

            smsText = smsText.Replace("XXX", gotoFloorNum);
            int nextState = Convert.ToInt32(questData.getDataValue("state")) + 1;
            questData.setDataValue("a" + nextState, "goto_" + gotoRoom + "_" + gotoFloorNum);
            // The goto step becomes the current step, and heroComesToRoom compares the hero's
            // arrival against it.
            questData.setDataValue("state", nextState);
        }

        tempSms = new Hashtable();
        tempSms.Add("from", sendName);
        tempSms.Add("body", smsText);
        NotificationCenter.getI.postNotification("showQuestPhone", this);
    }

    private void finishQuest(DbObject questData)
    {
        // A quest whose name contains "quest_7" also unlocks "achievement_38".
        if (questData.getDataValue("name").Contains("quest_7"))
        {
            AchievementsManager.getI.achievementUnlocked("achievement_38");
        }

        questData.setDataValue("state", "finished");
        // Experience is given when the phone is closed rather than at once. setExperienceForQuest
        // removes its own callback, so one finish pays out only once.
        NotificationCenter.getI.addCallback("closeQuestPhone", setExperienceForQuest);
    }

    private void setExperienceForQuest(object sender_in)
    {
        NotificationCenter.getI.removeCallback("closeQuestPhone", setExperienceForQuest);
        // Each finished quest adds a fixed 100.
        ExperienceManager.getI.addExperience(100);
    }

    private Hashtable gotoRandomRoom()
    {
        Hashtable resultHt_out = new Hashtable();

        ArrayList arrListFloors = DbManager.instance.fetch("floors");

        // The hero's floor is the number after "floor_" in the floor name, e.g. "floor_12" gives
        // 12.
        int floorHeroNow = Convert.ToInt32(Character.getInstance().model.floor_name.Substring("floor_".Length));
        // Next(5, 10) gives a distance of 5 to 9 floors.
        int randFloor = rnd.Next(5, 10);
        Debug.Log(floorHeroNow - randFloor);
        // When going down would reach floor 1 or lower, the distance is negated so the target lies
        // above, e.g. hero on 6 with distance 5 gives 1, so the search goes up 5 floors.
        if (floorHeroNow - randFloor <= 1)
        {
            randFloor = -randFloor;
        }
        if (randFloor > 0)
        {
            // Steps down one floor per pass until the distance runs out, e.g. hero on 12 with
            // distance 5 ends on floor 7.
            for (int i = floorHeroNow - 1; i > 0; i--)
            {
                randFloor--;
                if (randFloor <= 0)
                {
                    resultHt_out.Add("floor_num", i);
                    // Next(0, 101) gives 0 to 100, so 0 to 49 picks left and 50 to 100 picks
                    // right.
                    string room = (rnd.Next(0, 101) < 50) ? "l" : "r";
                    resultHt_out.Add("room", room);
                    break;
                }
            }
        }
        else
        {
            // Steps up by the same count, e.g. hero on 6 with distance -5 ends on floor 11.
            for (int i = floorHeroNow + 1; i > 0; i++)
            {
                randFloor++;
                if (randFloor >= 0)
                {
                    resultHt_out.Add("floor_num", i);
                    string room = (rnd.Next(0, 101) < 50) ? "l" : "r";
                    resultHt_out.Add("room", room);
                    break;
                }
            }
        }

        // The table holds "floor_num" as an int and "room" as "l" or "r".
        return resultHt_out;
    }

    /// <summary>
    /// Reads the target from the current step, the "goto_r_5" that addSms wrote: room "r", floor 5.
    /// It then clears that room's enemies and their rows and spawns the enemy named in the next step.
    /// </summary>
    private void addEnemy(DbObject questData)
    {
        // move enemy on to a new floor
        string state = "a" + Convert.ToInt32(questData.getDataValue("state"));
        string gotoNeed = questData.getDataValue(state);
        // The floor number starts after the "goto_r_" prefix, and the room letter is the
        // character right after "goto_".
        int floorIndex = Convert.ToInt32(gotoNeed.Substring("goto_r_".Length));
        string room = gotoNeed.Substring("goto_".Length, 1);
        switch (room)
        {
            case "l": room = "left"; break;
            case "r": room = "right"; break;
            case "c": room = "center"; break;
        }

        // The state moves past the goto step onto the step that names the enemy to place.
        int nextState = Convert.ToInt32(questData.getDataValue("state")) + 1;
        questData.setDataValue("state", nextState);
        string nameObjInQuest = questData.getDataValue("a" + nextState);
        // The scene is searched by path: Level, then floor_<n>, then room_<side>, then its
        // "enemies" and "objects" children.
        Transform floor = GameObject.Find("Level").transform.FindChild("floor_" + floorIndex);
        Transform enemies = floor.FindChild("room_" + room).FindChild("enemies");
        int enemiesCount = enemies.childCount;
        if (enemiesCount != 0)
        {
            // Children are gathered into a list first and handled from that list.
            ArrayList arrListEnemiesForDestroy = new ArrayList();
            for (int i = 0; i < enemiesCount; i++)
            {
                arrListEnemiesForDestroy.Add(enemies.GetChild(i).gameObject);
            }
            for (int i = 0; i < arrListEnemiesForDestroy.Count; i++)
            {
                DbManager.instance.addEqualCriteria("name", (arrListEnemiesForDestroy[i] as GameObject).name);
                DbManager.instance.addEqualCriteria("floor_index", floorIndex.ToString());
                DbManager.instance.addEqualCriteria("room", room);
                // Each enemy's first room_objects row matching name, floor and room is deleted
                // before the enemy object is destroyed.
                DbManager.instance.delete(DbManager.instance.fetch("room_objects")[0] as DbObject);
                Destroy((arrListEnemiesForDestroy[i] as GameObject));
            }
        }

        Transform roomObjects = floor.FindChild("room_" + room).FindChild("objects");
        int roomObjectsCount = roomObjects.childCount;
        if (roomObjectsCount != 0)
        {
            ArrayList arrListRoomObjsForDestroy = new ArrayList();
            for (int i = 0; i < roomObjectsCount; i++)
            {
                arrListRoomObjsForDestroy.Add(roomObjects.GetChild(i).gameObject);
            }
            for (int i = 0; i < arrListRoomObjsForDestroy.Count; i++)
            {
                GameObject obj = (arrListRoomObjsForDestroy[i] as GameObject);
                // Among the room objects, only "tv" and "change_man" are removed along with their
                // rows; all others stay.
                if (obj.name == "tv" || obj.name == "change_man")
                {
                    DbManager.instance.addEqualCriteria("name", obj.name);
                    DbManager.instance.addEqualCriteria("floor_index", floorIndex.ToString());
                    DbManager.instance.addEqualCriteria("room", room);
                    DbManager.instance.delete(DbManager.instance.fetch("room_objects")[0] as DbObject);
                    Destroy(obj);
                }
            }
        }

        // new
        DbObject newEnemy = new DbObject("room_objects");
        newEnemy.setDataValue("floor_index", floorIndex);
        newEnemy.setDataValue("room", room);
        DbObject dbEnemyPos = EnemiesManager.getI.getEnemyDataByName(nameObjInQuest);
        // The x position is taken from the enemy data's "<room>_x" field, e.g. "left_x" for the
        // left room.
        float roomPos = float.Parse(dbEnemyPos.getDataValue(room + "_x"));
        newEnemy.setDataValue("x", roomPos);
        newEnemy.setDataValue("y", 0);
        newEnemy.setDataValue("name", nameObjInQuest);
        // Type, prefab and component come from the item's storage data, and its "base_state"
        // becomes the new row's state.
        DbObject dbObjData = ObjectStorageDataManager.getI.getDataForItemWithName(nameObjInQuest);
        newEnemy.setDataValue("type", dbObjData.getDataValue("type"));
        newEnemy.setDataValue("prefab", dbObjData.getDataValue("prefab"));
        newEnemy.setDataValue("interactive_component", dbObjData.getDataValue("interactive_component"));
        newEnemy.setDataValue("state", dbObjData.getDataValue("base_state"));

        // insert
        DbManager.instance.insert(newEnemy, true);

        // visual
        GameObject floorObj = GameObject.Find("Level").transform.FindChild("floor_" + floorIndex).gameObject;
        // The floor is activated before GameData builds the enemy object on it.
        floorObj.SetActive(true);
        GameObject.Find("GameData").GetComponent<GameData>().addRoomObject(floorObj, newEnemy, floorIndex, null);
    }

    private void preDeadMan(DbObject questData)
    {
        // Advances the state by one so that the current step becomes "dead_man", which deadManUsed
        // waits for.
        int nextState = Convert.ToInt32(questData.getDataValue("state")) + 1;
        questData.setDataValue("state", nextState);
    }

    private void preSpecialObject(DbObject questData)
    {
        // Advances the state by one onto the "special" step, which interactiveObjectUsed matches
        // against.
        int nextState = Convert.ToInt32(questData.getDataValue("state")) + 1;
        questData.setDataValue("state", nextState);
    }

    /**************** quests managment *****************/

    public void heroComesToRoom(int floorNum, string room)
    {
        ArrayList arrListQuests = DbManager.instance.fetch("quests");

        switch (room)
        {
            case "left": room = "l"; break;
            case "right": room = "r"; break;
            case "center": room = "c"; break;
        }

        // Full room names are cut to the letter that goto steps use, so floor 4 and "left" build
        // "goto_l_4".
        string need = "goto_" + room + "_" + floorNum;

        foreach (DbObject dbObj in arrListQuests)
        {
            // Quests that have not started ("0") or are "finished" are skipped. Any other quest
            // advances when its current step equals the target.
            if (dbObj.getDataValue("state") == "0")
            {
                continue;
            }
            if (dbObj.getDataValue("state") == "finished")
            {
                continue;
            }
            string state = dbObj.getDataValue("a" + dbObj.getDataValue("state"));
            Debug.Log("need: " + state);
            if (state == need)
            {
                nextStepForQuest(dbObj);
            }
        }
    }

    /// <summary>
    /// The current step holds the enemy name and the step before it holds the
    /// "goto_&lt;room&gt;_&lt;floor&gt;" location. Both must match the killed enemy.
    /// </summary>
    public void enemyKilled(BaseEnemy enemy)
    {
        string enemyName = enemy.name;
        ArrayList arrListQuests = DbManager.instance.fetch("quests");

        foreach (DbObject dbObj in arrListQuests)
        {
            if (dbObj.getDataValue("state") == "0")
            {
                continue;
            }

            string state = dbObj.getDataValue("a" + dbObj.getDataValue("state"));
            if (state == enemyName)
            {
                // The location is the step before the current one, e.g. state 4 reads "a3".
                string gotoNeed = dbObj.getDataValue("a" + (Convert.ToInt32(dbObj.getDataValue("state")) - 1));
                int floorIndex = Convert.ToInt32(gotoNeed.Substring("goto_r_".Length));
                string room = gotoNeed.Substring("goto_".Length, 1);
                switch (room)
                {
                    case "l": room = "left"; break;
                    case "r": room = "right"; break;
                    case "c": room = "center"; break;
                }

                // The room is checked by substring on the enemy's grandparent name, e.g. "left"
                // inside "room_left".
                if (floorIndex == enemy.floorNum && enemy.transform.parent.parent.name.Contains(room))
                {
                    nextStepForQuest(dbObj);
                }
            }
        }
    }

    public void deadManUsed()
    {
        ArrayList arrListQuests = DbManager.instance.fetch("quests");

        foreach (DbObject dbObj in arrListQuests)
        {
            if (dbObj.getDataValue("state") == "0")
            {
                continue;
            }

            string state = dbObj.getDataValue("a" + dbObj.getDataValue("state"));
            // A started quest advances when its current step is exactly "dead_man".
            if (state == "dead_man")
            {
                nextStepForQuest(dbObj);
            }
        }
    }

    public void interactiveObjectUsed(string objectName)
    {
        ArrayList arrListQuests = DbManager.instance.fetch("quests");

        foreach (DbObject dbObj in arrListQuests)
        {
            if (dbObj.getDataValue("state") == "0")
            {
                continue;
            }

            string state = dbObj.getDataValue("a" + dbObj.getDataValue("state"));
            // The used object's name is matched with a "special_" prefix, so using "tv" matches a
            // step "special_tv".
            if (state == "special_" + objectName)
            {
                nextStepForQuest(dbObj);
            }
        }
    }
}
