/*
 * Sets this object's tk2d text mesh font to match the current language at start and on each
 * language change, treating fontNames and fontsData as parallel arrays.
 */
using UnityEngine;

public class LocalizationMultiTypeText : MonoBehaviour {
	tk2dTextMesh textObject;
	public string[] fontNames;
	public tk2dFontData[] fontsData;

	// Use this for initialization
	void Start () {	
		textObject = GetComponent<tk2dTextMesh>();
		LanguageManager.Instance.OnChangeLanguage += refresh;
		refresh (LanguageManager.Instance);
	}
	
	void refresh(LanguageManager lm) {
		for (int i=0; i<fontNames.Length; i++) {
			// The first matching name wins; if no name matches, the font stays as it is.
			if (fontNames[i] == lm.language) {
				textObject.font = fontsData [i];
				textObject.Commit();
				break;
			}
		}
	}
	void OnDestroy() {
		// Unsubscribes so the manager stops calling refresh on a destroyed component.
		LanguageManager.Instance.OnChangeLanguage -= refresh;
	}
}
