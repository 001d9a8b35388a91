/*
 * Switches the weapon a character holds through Spine hide and pick animations, keeping the weapon
 * slot of the main skeleton and its shadow in step. configurate must run first, because every
 * other method uses the animations it stores. Each step waits for onAnimationFinished_evnt.
 * Changing while armed plays the old hide, swaps the attachment, plays the new pick and raises
 * onWeaponIsChanged_evnt. outWeapon plays hide and raises onWeaponIsOutComplete_evnt. The name
 * "hands" never sets an attachment.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WeaponsControl : MonoBehaviour
{
    public event Action<WeaponsControl> onWeaponIsChanged_evnt;
    public event Action<WeaponsControl> onWeaponIsOutComplete_evnt;
    public bool isWithWeaponNow = false;
    
    private SkeletonAnimation skeletonAnimation;
    private BaseSkeletonAnimation animationGraphix;
    private BaseSkeletonAnimation shadow;
    /// <summary>
    /// Written only through currentWeaponName, whose setter also refreshes currentWeaponType from
    /// the item config.
    /// </summary>
    private string _currentWeaponName;
    public string currentWeaponType = string.Empty;

    /// <summary>
    /// Saved by changeWeapon so the hide animation and sound of the weapon being put away can still
    /// be played.
    /// </summary>
    private string oldWeaponType = string.Empty;
    private string oldWeaponName = string.Empty;

    public void configurate(BaseSkeletonAnimation animationGraphix_in, string currentWeaponName_in)
    {
        animationGraphix = animationGraphix_in;
        shadow = animationGraphix.connectedAnimation;
        skeletonAnimation = animationGraphix.getSkeletonAnimation();
        currentWeaponName = currentWeaponName_in;

    }


	//world out and world in if holding some weapon already
	public void changeWeapon(string weaponName_in)
    {
        Debug.Log("this.isWithWeaponNow = " + this.isWithWeaponNow);
        // Asking for the weapon already drawn does nothing.
        if (currentWeaponName == weaponName_in && isWithWeaponNow)
            return;
		

        // Handlers left by an unfinished change or put-away are dropped, so only the chain started
        // below fires.
        animationGraphix.onAnimationFinished_evnt -= weaponOutEnded;
        animationGraphix.onAnimationFinished_evnt -= weaponIsOut;
        animationGraphix.onAnimationFinished_evnt -= weaponIsIn;
       
        oldWeaponName = currentWeaponName;
        oldWeaponType = currentWeaponType;

        currentWeaponName = weaponName_in;
        Dictionary<string, string> selectedWeaponConfig = InventoryItemsConfigsBase.getI.getConfigForItem(weaponName_in);
        currentWeaponType = selectedWeaponConfig["weapon_type"];

        // Armed: weaponIsOut continues after the old weapon's hide animation. Unarmed: the new
        // weapon is attached and picked at once, and weaponIsIn ends the change.
        if (isWithWeaponNow)
        {
            if(oldWeaponName != "hands") changeAttachmentWeapon(oldWeaponName, true);
            //On weapon out
            animationGraphix.onAnimationFinished_evnt += weaponIsOut;
            animationGraphix.changeAnimation(oldWeaponType + "_hide",false,false);

            // Any type containing "cold" shares one sound, "hero_cold_hide"; other types give
            // "hero_" plus the type plus "_hide".
            string eventSoundType = "cold";
            if (!oldWeaponType.Contains("cold"))
                eventSoundType = oldWeaponType;

            Character.getInstance().eventSounds.ReceiveEvent("hero_" + eventSoundType + "_hide");

        }
        else
        {
            isWithWeaponNow = true;
            //On weapon in
            animationGraphix.onAnimationFinished_evnt += weaponIsIn;
            if (currentWeaponName != "hands") changeAttachmentWeapon(currentWeaponName, true);
            animationGraphix.changeAnimation(currentWeaponType + "_pick", false, false);

            string eventSoundType = "cold";
            if (!currentWeaponType.Contains("cold"))
                eventSoundType = currentWeaponType;

            Character.getInstance().eventSounds.ReceiveEvent("hero_" + eventSoundType + "_pick");
        }
    }

    /// <summary>
    /// Runs when the old weapon's hide animation finishes. It clears the slot, attaches the new
    /// weapon, and replaces itself with weaponIsIn for the pick animation.
    /// </summary>
    private void weaponIsOut(BaseSkeletonAnimation animationGraphix_in)
    {
        // remove old animation
        if(oldWeaponName != "hands")
        changeAttachmentWeapon(null, true);
        // add new weapon
		if (currentWeaponName != "hands")
        changeAttachmentWeapon(currentWeaponName, true);
		
        // put in
            animationGraphix.onAnimationFinished_evnt -= weaponIsOut;
            animationGraphix.onAnimationFinished_evnt += weaponIsIn;
            animationGraphix.changeAnimation(currentWeaponType + "_pick", false, false);

            string eventSoundType = "cold";
            if (!currentWeaponType.Contains("cold"))
                eventSoundType = currentWeaponType;

            Character.getInstance().eventSounds.ReceiveEvent("hero_" + eventSoundType + "_pick");
    }

    private void weaponIsIn(BaseSkeletonAnimation animationGraphix_in)
    { 
        // end change
        animationGraphix.onAnimationFinished_evnt -= weaponIsIn;
        if (onWeaponIsChanged_evnt != null)
            onWeaponIsChanged_evnt(this);
    }


    /// <summary>
    /// isWithWeaponNow stays true here; only hideWeapon clears it.
    /// </summary>
    public void outWeapon()
    {
        animationGraphix.onAnimationFinished_evnt += weaponOutEnded;
        animationGraphix.changeAnimation(currentWeaponType + "_hide", false, false);


        string eventSoundType = "cold";
        if (!currentWeaponType.Contains("cold"))
            eventSoundType = currentWeaponType;

        Character.getInstance().eventSounds.ReceiveEvent("hero_" + eventSoundType + "_hide");
    }

    private void weaponOutEnded(BaseSkeletonAnimation animation_in)
    {
        animationGraphix.onAnimationFinished_evnt -= weaponOutEnded;
        // add hands inster old weapon
		if (currentWeaponName != "hands")
        changeAttachmentWeapon(null,false);

        if (onWeaponIsOutComplete_evnt != null)
            onWeaponIsOutComplete_evnt(this);
                
    }

    public void hideWeapon()
    {
		if (currentWeaponName != "hands")
        changeAttachmentWeapon(null,false);

        isWithWeaponNow = false;
    }

    /// <summary>
    /// changeWeapon returns at once while isWithWeaponNow is true, so this redraws only after
    /// hideWeapon has cleared the flag.
    /// </summary>
    public void showCurrentWeapon()
    {
        animationGraphix.onAnimationFinished_evnt -= weaponOutEnded;
        changeWeapon(currentWeaponName);
    }

    /// <summary>
    /// Null clears the attachment name in the weapon slot data of both skeletons. Otherwise the
    /// name becomes "char_images/weapons/" plus the weapon name.
    /// </summary>
    private void changeAttachmentWeapon(string weaponName_in, bool isOld = true)
    {
        if (weaponName_in == null)
        {
            if (isOld)
            {
                skeletonAnimation.skeleton.Data.FindSlot("weapon").AttachmentName = null;
                shadow.skeletonAnimation.skeleton.Data.FindSlot("weapon").AttachmentName = null;
            }
            else
            {
                skeletonAnimation.skeleton.Data.FindSlot("weapon").AttachmentName = null;
                shadow.skeletonAnimation.skeleton.Data.FindSlot("weapon").AttachmentName = null;
            }

            return;
        }
        skeletonAnimation.skeleton.Data.FindSlot("weapon").AttachmentName = "char_images/weapons/" + weaponName_in;
        shadow.skeletonAnimation.skeleton.Data.FindSlot("weapon").AttachmentName = "char_images/weapons/" + weaponName_in;
    }

    /// <summary>
    /// Setting the name also sets currentWeaponType from the config's "weapon_type" entry, so every
    /// name set here needs a config with that key.
    /// </summary>
    public string currentWeaponName
    {
        get { return _currentWeaponName;}
        set { _currentWeaponName = value;
        Dictionary<string, string> selectedWeaponConfig = InventoryItemsConfigsBase.getI.getConfigForItem(_currentWeaponName);
        currentWeaponType = selectedWeaponConfig["weapon_type"];
        }
    }
}
