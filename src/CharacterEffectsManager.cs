using UnityEngine;

/// <summary>
/// The hero's effects, each a child of the "effects" object.
/// </summary>
public class CharacterEffectsManager : MonoBehaviour {

    public void playEffect(string effectName_in)
    {
        transform.FindChild(effectName_in).gameObject.SetActive(true);
    }
}
