/*
 * Shows and hides its own GameObject on the "showWeaponsChanger" and "hideWeaponsChanger"
 * notifications. chooseWeapon records the name before posting, so listeners can read
 * currentWeaponName from the sender.
 */
using UnityEngine;

/// <summary>
/// The weapons changer shown near enemies. Choosing a weapon posts "weaponChangedByChanger".
/// </summary>
public class WeaponsChanger : MonoBehaviour {

    public string currentWeaponName;

    private void Awake()
    {
        // Registration happens in Awake, so an object that starts inactive hears nothing until it
        // is first activated. Once it is destroyed, postNotification drops these callbacks.
        NotificationCenter.getI.addCallback("showWeaponsChanger", show);
        NotificationCenter.getI.addCallback("hideWeaponsChanger", hide);
    }

    private void show(object sender_in)
    {
        gameObject.SetActive(true);
    }

    private void hide(object sender_in)
    {
        gameObject.SetActive(false);
    }

    public void chooseWeapon(string weaponName_in)
    {
        currentWeaponName = weaponName_in;
        NotificationCenter.getI.postNotification("weaponChangedByChanger", this);
    }
}
