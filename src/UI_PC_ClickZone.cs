using UnityEngine;

/// <summary>
/// What the PC cursor shows over a clickable object, and whether the object takes clicks.
/// </summary>
public class UI_PC_ClickZone : MonoBehaviour {

    public bool toShowActionIcon;

    public string cursorState;

    public string specialActionState;

    public bool isActive = true;
}
