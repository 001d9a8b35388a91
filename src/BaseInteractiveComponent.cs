/*
 * Gives a scene object hover tinting, a click zone and click handling, and reports each accepted
 * click to the quest manager one second later. Awake builds the tk2d UI item, its collider and the
 * click zone. Hover and click only take effect when both isActive and isChecked are true.
 * configurate stores the DbObject behind the state property, so state cannot be used before it
 * runs. sleep turns the click zone on or off and can remove an object named "paper" together with
 * its room_objects row.
 */
using UnityEngine;
using System.Collections;
using System;

public class BaseInteractiveComponent : MonoBehaviour {

    /// <summary>
    /// Raised by nonActive with the component itself as argument; it is null while nothing is
    /// subscribed, which is why nonActive checks it first.
    /// </summary>
    public event Action<BaseInteractiveComponent> nonActive_evnt;

    public bool isChecked;
    public bool isActive = true;

    public int floorNum;

    protected DbObject dbObj;

    protected UI_PC_ClickZone clickZone;

    #region Mono Behaviour

    private void Awake()
    {
        createHoverHighlights();
        createClickZone();
    }

    #endregion

    protected virtual void createHoverHighlights()
    {
        tk2dUIItem uiItem = gameObject.AddComponent<tk2dUIItem>();

        // The new collider's z size grows by 1 so that the box has depth and is not flat.
        gameObject.AddComponent<BoxCollider>().size += new Vector3(0, 0, 1);
        
        uiItem.isHoverEnabled = true;
        uiItem.OnDown += action;
        uiItem.OnHoverOver += onHoverOver;
        uiItem.OnHoverOut += onHoverOut;
    }

    protected virtual void createClickZone()
    {
        // An existing click zone on the object is reused, so repeated setup never adds a second
        // one.
        if (gameObject.GetComponent<UI_PC_ClickZone>() == null)
        {
            clickZone = gameObject.AddComponent<UI_PC_ClickZone>();
        }
        else
        {
            clickZone = gameObject.GetComponent<UI_PC_ClickZone>();
        }
        clickZone.toShowActionIcon = true;
    }

    protected virtual void onHoverOver()
    {
        if (!isActive) return;

        if (!isChecked) return;

        GetComponent<tk2dSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    protected virtual void onHoverOut()
    {
        if (!isActive) return;

        if (!isChecked) return;

        GetComponent<tk2dSprite>().color = Color.white;
    }

    public virtual void action()
    {
        if (!isChecked) return;

        if (!isActive) return;

        GetComponent<tk2dSprite>().color = Color.white;
        clickZone.cursorState = "arrow";

        // Invoke finds the method by its name string, so renaming sendToQuestManager would
        // silently stop the quest report.
        Invoke("sendToQuestManager", 1f);
    }

    private void sendToQuestManager()
    {
        QuestsManager.getI.interactiveObjectUsed(name);
    }

    public virtual void nonActive()
    {
        isChecked = false;

        if (nonActive_evnt != null)
        {
            nonActive_evnt(this);
        }
    }

    public virtual void configurate(DbObject dbObject_in, bool isKnownRoom)
    {
        dbObj = dbObject_in;
    }

    public virtual void checkState()
    {
        
    }

    public virtual void sleep(bool isSleep_in)
    {
        // The zone is clickable only while the object is awake and active: passing true, or an
        // inactive object, disables it.
        clickZone.isActive = !isSleep_in && isActive;

        // This only applies to an object named "paper", only on waking, and only when the journal
        // table holds 51 or more rows.
        if (name == "paper" && !isSleep_in && DbManager.instance.fetch("journal").Count >= 51)
        {
            DbManager.instance.addEqualCriteria("name", "paper");
            DbManager.instance.addEqualCriteria("floor_index", floorNum.ToString());
            // The room key is the grandparent's name with "room_" cut off, e.g. "room_left" gives
            // "left".
            DbManager.instance.addEqualCriteria("room", transform.parent.parent.name.Substring("room_".Length));
            ArrayList arrListRoomObjs = DbManager.instance.fetch("room_objects");
            if (arrListRoomObjs.Count > 0)
            {
                // Only the first matching row is deleted, and the game object is destroyed even
                // when no row matched.
                DbManager.instance.delete(arrListRoomObjs[0] as DbObject);
            }
            Destroy(gameObject);
        }
    }

    #region Getters y Setters
    public string state
    {
        // The value is read from dbObj, which configurate sets; each assignment saves the row
        // straight away.
        get { return dbObj.getDataValue("state"); }
        set
        {
            dbObj.setDataValue("state", value);
            DbManager.instance.save(dbObj);
        }
    }
    #endregion
}
