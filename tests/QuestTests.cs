/*
 * Drives quests in a started house and checks their phone messages, quest rows, scene changes and
 * rewards. After startHouse, begin marks every other quest finished, records each showQuestPhone
 * notification as "from: body" text in sms, and asks QuestsManager to start the next quest, so
 * only the chosen quest can start. Helpers read quest columns through row, find scene components
 * by path, click a room and let the scene settle, and read the text of the newest UI child. phone
 * posts closeQuestPhone; the tests check experience and reward text only after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class QuestTests : GameTest
{
    /// <summary>
    /// Filled by the callback that begin adds, in arrival order, so sms[0] is the quest's first
    /// message and sms[1] the next.
    /// </summary>
    private readonly List<string> sms = new List<string>();
    static DbManager db => DbManager.instance;
    static QuestsManager qm => QuestsManager.getI;
    static void phone() => NotificationCenter.getI.postNotification("closeQuestPhone", null);
    const string paperPath = "floor_5/room_left/objects/paper";

    void begin(string id)
    {
        // Only quest id is left unfinished, so startNextQuest(0) has no other quest to pick.
        foreach (DbObject r in db.fetch("quests"))
            if (r.getDataValue("id") != id) put(r, "state", "finished");
        // The callback reads qm.tempSms when the notification fires. It must be registered before
        // startNextQuest, or the first message would be missed.
        NotificationCenter.getI.addCallback("showQuestPhone", s => sms.Add(qm.tempSms["from"] + ": " + qm.tempSms["body"]));
        qm.startNextQuest(0);
    }

    /// <summary>
    /// Reads one column of a quest row; the default column is the state.
    /// </summary>
    static string q(string id, string key = "state") => row("quests", "id", id).getDataValue(key);
    static T at<T>(string path) where T : Component => Scenes.find(path).GetComponent<T>();
    static void go(string path) { Scenes.click(Scenes.find(path)); Scenes.settle(true); }
    /// <summary>
    /// The floor number starts at index 7 of a step and index 5 holds the side letter. Example:
    /// "goto_r_12" gives "12" and 'r', so the result is "floor_12/room_right".
    /// </summary>
    static string room(string step) => "floor_" + step.Substring(7) + (step[5] == 'l' ? "/room_left" : "/room_right");

    static string exp() => row("character", "id", "1").getDataValue("experience");

    static string shown()
    {
        var ui = GameObject.Find("UI").transform;
        // Takes the last child under UI, which these tests treat as the newest popup.
        return ui.GetChild(ui.childCount - 1).FindChild("text").GetComponent<tk2dTextMesh>().shownText;
    }

    [Fact]
    public void roomObjectHoverAndClick()
    {
        startHouse();
        begin("3");
        Assert.EndsWith("floor 5. Read it.", sms[0]);
        var paper = at<BaseInteractiveComponent>(paperPath);
        var item = paper.GetComponent<tk2dUIItem>();
        var sprite = paper.GetComponent<tk2dSprite>();
        // The paper is clicked before the hero walks to its room; the hover and click checks that
        // follow run only after go.
        Scenes.click(paper.gameObject);
        go("floor_5/room_left");
        item.SimulateHoverOver();
        // Hovering tints the sprite half grey, and hovering out restores white.
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), sprite.color);
        item.SimulateHoverOut();
        Assert.Equal(Color.white, sprite.color);
        item.SimulateHoverOver();
        Scenes.click(paper.gameObject);
        Assert.Equal(Color.white, sprite.color);
        Assert.Equal("arrow", paper.GetComponent<UI_PC_ClickZone>().cursorState);
        // At 0.9 s the state is still "3", and 0.2 s later the follow-up message has arrived, so
        // the step ends a little after one second.
        runSeconds(0.9f);
        Assert.Equal("3", q("3"));
        runSeconds(0.2f);
        Assert.Equal("Stranger: Now you know.", sms[1]);

        object shown = null;
        // Clicking the bed must post uiShowSleepingManager with the bed itself as sender.
        NotificationCenter.getI.addCallback("uiShowSleepingManager", s => shown = s);
        var bed = at<Bed>("floor_3/room_left/objects/bed");
        Scenes.click(bed.gameObject);
        Assert.Same(bed, shown);
        Assert.Equal("sleep", bed.GetComponent<UI_PC_ClickZone>().specialActionState);
    }

    [Fact]
    public void enemyQuestFromSmsToExperience()
    {
        startHouse();
        begin("2");
        // a2 holds the target step. Its floor number is reused in the expected message and in the
        // room path.
        string step = q("2", "a2");
        Assert.Equal("Neighbour: Something lives on floor " + step.Substring(7) + ". Kill it.", sms[0]);
        go(room(step));
        Assert.Equal("Neighbour: Thank you, it is quiet now.", sms[1]);
        phone();
        Assert.Equal("+100 exp", shown());
        // "+100 exp" is still shown at 0.9 s and has given way to "New level!" by 1.1 s.
        runSeconds(0.9f);
        Assert.Equal("+100 exp", shown());
        runSeconds(0.2f);
        Assert.Equal("New level!", shown());
    }

    [Fact]
    public void objectsOfTheRoomHeStartsInCanBeUsedAtOnce()
    {
        // Saving floor_5 before startHouse puts the hero in the paper's room, so the hover works
        // without walking there.
        put(row("character", "id", "1"), "floor_name", "floor_5");
        startHouse();
        var paper = at<BaseInteractiveComponent>(paperPath);
        paper.GetComponent<tk2dUIItem>().SimulateHoverOver();
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), paper.GetComponent<tk2dSprite>().color);
    }

    [Fact]
    public void sleepAndPaperLeavingAt51Entries()
    {
        startHouse();
        var bed = at<Bed>("floor_3/room_left/objects/bed");
        var paper = at<BaseInteractiveComponent>(paperPath);
        bed.sleep(true);
        Assert.False(bed.GetComponent<UI_PC_ClickZone>().isActive);
        bed.sleep(false);
        Assert.True(bed.GetComponent<UI_PC_ClickZone>().isActive);
        // Each pass wakes the paper and runs a frame before adding a journal row. The paper
        // survives with 0 to 50 rows; only the wake after the 51st row removes it.
        for (int i = 0; i < 51; i++)
        {
            paper.sleep(false);
            Engine.RunFrame();
            Assert.True(paper != null);
            db.insert(new DbObject("journal"), true);
        }
        bed.sleep(false);
        paper.sleep(false);
        Engine.RunFrame();
        // Unity's overloaded == reports a destroyed component as null. The bed must survive, and
        // the paper's room_objects row must be gone.
        Assert.True(paper == null && bed != null);
        Assert.Null(row("room_objects", "name", "paper"));
    }

    [Fact]
    public void specialQuestNeedsFreeObject()
    {
        startHouse();
        // With the paper marked used, starting quest 3 sends no message.
        at<BaseInteractiveComponent>(paperPath).state = "used";
        begin("3");
        Assert.Empty(sms);
        DbObject paper = row("room_objects", "name", "paper");
        // Freeing the paper and moving it to floor 12 right lets quest 3 start there, with its
        // name and goto step built from floor and side.
        put(paper, "state", "not_used");
        put(paper, "floor_index", 12);
        put(paper, "room", "right");
        qm.startNextQuest(0);
        Assert.Equal("r_12_special_paper", q("3", "name"));
        Assert.Equal("Stranger: I left a paper on floor 12. Read it.", sms[0]);
        Assert.Equal("goto_r_12", q("3", "a2"));
    }

    [Fact]
    public void gotoFloorFiveToNineAway()
    {
        Character hero = startHouse();
        begin("1");
        foreach (int from in new[] { 3, 50 })
            for (int i = 0; i < 40; i++)
            {
                hero.model.floor_name = "floor_" + from;
                // Resetting the state to "0" lets startNextQuest choose a target again on every
                // repeat.
                put(row("quests", "id", "1"), "state", "0");
                qm.startNextQuest(0);
                int floor = Convert.ToInt32(q("1", "a2").Substring(7));
                // From floor 3 the target must be 8 to 12; from floor 50 it must be 41 to 45. Up
                // from the low floor, down from the high one.
                Assert.InRange(Math.Abs(floor - from), 5, 9);
                Assert.Equal(from == 3, floor > from);
            }
    }

    [Fact]
    public void gotoMatchesOnlyItsRoom()
    {
        startHouse();
        begin("1");
        string step = q("1", "a2");
        // Same floor but the opposite side. Entering it must leave the state at "2".
        go(room(step[5] == 'l' ? step.Replace("_l_", "_r_") : step.Replace("_r_", "_l_")));
        Assert.Equal("2", q("1"));
        go(room(step));
        Assert.Equal("Landlord: Well done. Here is your pay.", sms[1]);
    }

    [Fact]
    public void questEnemyReplacesRoomEnemiesAndTv()
    {
        // Copies room_objects rows 1 and 2 to f/2 and f%2 for f from 16 to 25, giving floors 8 to
        // 12 on both sides; row 1's copy becomes a tv. Example: f = 17 gives floor 8, right.
        for (int f = 16; f <= 25; f++)
            foreach (string id in new[] { "1", "2" })
            {
                DbObject copy = row("room_objects", "id", id);
                copy.setDataValue("floor_index", f / 2);
                copy.setDataValue("room", f % 2 == 0 ? "left" : "right");
                if (id == "1") copy.setDataValue("name", "tv");
                db.insert(copy, true);
            }
        startHouse();
        // Hits every zombie the copies placed, so the only enemy left in the quest room is the one
        // the quest adds.
        for (int f = 16; f <= 25; f++)
            at<BaseEnemy>("floor_" + f / 2 + (f % 2 == 0 ? "/room_left" : "/room_right") + "/enemies/enemy_zombie").attacked(100);
        begin("2");
        string step = q("2", "a2"), side = step[5] == 'l' ? "left" : "right";
        Engine.RunFrame();
        Transform enemies = Scenes.find(room(step) + "/enemies").transform;
        // The quest room must hold exactly that enemy, and its tv must be gone.
        Assert.Equal(1, enemies.childCount);
        Assert.Null(Scenes.find(room(step) + "/objects").transform.FindChild("tv"));
        var enemy = enemies.GetChild(0).GetComponent<BaseEnemy>();
        Assert.Equal(Convert.ToInt32(step.Substring(7)), enemy.floorNum);
        // These criteria limit the next fetch to the quest's floor and side. The single row must
        // sit at x -20 on the left or 20 on the right.
        db.addEqualCriteria("floor_index", step.Substring(7));
        db.addEqualCriteria("room", side);
        var placed = (DbObject)Assert.Single(db.fetch("room_objects"));
        Assert.Equal(side == "left" ? "-20" : "20", placed.getDataValue("x"));
        // Hitting an unrelated zombie on floor 3 leaves the state at "3"; only the quest's own
        // enemy finishes it.
        at<BaseEnemy>("floor_3/room_right/enemies/enemy_zombie").attacked(100);
        Assert.Equal("3", q("2"));
        enemy.attacked(100);
        Assert.Equal("finished", q("2"));
    }

    [Fact]
    public void aQuestEndingOnItsDeadManFinishesThere()
    {
        // With a3 emptied, deadManUsed finishes quest 4 at once, and experience is paid after
        // phone.
        put(row("quests", "id", "4"), "a3", "");
        startHouse();
        begin("4");
        qm.deadManUsed();
        Assert.Equal("finished", q("4"));
        phone();
        Assert.Equal("100", exp());
    }

    [Fact]
    public void deadManQuestPaysOnce()
    {
        startHouse();
        begin("4");
        qm.deadManUsed();
        Assert.Equal("Doctor: So that is how he died.", sms[1]);
        Assert.Equal("True", row("achievements", "name", "achievement_38").getDataValue("is_unlocked"));
        // The achievement unlocks at once, but experience stays 0 until phone.
        Assert.Equal("0", exp());
        phone();
        // A second phone must not pay again; experience stays 100.
        phone();
        Assert.Equal("100", exp());
    }
}
