// Stand-in for the 2D toolkit: the clickable UI item, sprites, text meshes and font data. No drawing;
// the host raises the item's input events as the toolkit's input would.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public bool isHoverEnabled;
    public event Action OnDown;
    public event Action OnHoverOver;
    public event Action OnHoverOut;

    public void SimulateDown() { if (OnDown != null) OnDown(); }
    public void SimulateHoverOver() { if (isHoverEnabled && OnHoverOver != null) OnHoverOver(); }
    public void SimulateHoverOut() { if (isHoverEnabled && OnHoverOut != null) OnHoverOut(); }
}

public class tk2dSprite : MonoBehaviour
{
    public Color color = Color.white;

    public void SetSprite(string name_in) { }
}

public class tk2dFontData : UnityEngine.Object
{
}

public class tk2dTextMesh : MonoBehaviour
{
    public string text = string.Empty;
    public tk2dFontData font;
    /// <summary>What the mesh shows: text and font take effect on Commit.</summary>
    public string shownText = string.Empty;
    public tk2dFontData shownFont;

    public void Commit()
    {
        shownText = text;
        shownFont = font;
    }
}
