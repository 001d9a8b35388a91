using UnityEngine;
using System;

/// <summary>
/// The loading overlay (UI/&lt;name&gt; prefab, holding loading/texts/loading_txt). It raises
/// onShowed_evnt once it is shown, on the frame after it is added.
/// </summary>
public class UI_PreloadOverlay : MonoBehaviour {

    public event Action<UI_PreloadOverlay> onShowed_evnt;

    public static UI_PreloadOverlay add(string overlayName_in)
    {
        GameObject overlay = (GameObject)Instantiate(Resources.Load("UI/" + overlayName_in));
        return overlay.GetComponent<UI_PreloadOverlay>();
    }

    private void Start()
    {
        if (onShowed_evnt != null)
        {
            onShowed_evnt(this);
        }
    }
}
