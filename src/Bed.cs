/*
 * A bed object: its click zone shows the sleep cursor, and a click posts "uiShowSleepingManager"
 * in place of the base checks.
 */
using UnityEngine;

public class Bed : BaseInteractiveComponent {

    protected override void createClickZone()
    {
        base.createClickZone();
        clickZone.cursorState = "sleep";
        clickZone.specialActionState = "sleep";
    }

    public override void action()
    {
        NotificationCenter.getI.postNotification("uiShowSleepingManager", this);
    }
}
