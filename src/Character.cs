/*
 * Controls the player hero as a Unity component. Awake wires up the sibling weapon, fighting,
 * pathfinding, talk, effect and sound components and subscribes to notification-center messages
 * for clicks, enemies, hunger ticks, weapon changes and stat updates. A clicked area goes through
 * goToRoom to the pathfinder, whose callbacks report back facing, walk or stairs direction, floor
 * and room names, and arrival. changeState is the one path to the skeleton animation and event
 * sounds, and it picks weapon-prefixed clip names while an enemy is near. Combat runs as a chain
 * of one-shot event handlers, while health and food live in the CharacterData model; a stats
 * update sends the game to the Death scene once health reaches zero.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class Character : MonoBehaviour
{
	/// <summary>
	/// Moves the hero between waypoints; Awake hooks four of its callbacks to methods of this
	/// class.
	/// </summary>
	[HideInInspector]
	public Pathfinder pathfinder;

	/// <summary>
	/// While true, goToRoom ignores clicks; it is set when fleeing a fight or when an enemy appears
	/// mid-walk, and cleared on arrival outside a fight or by heroCanGoAfterRunningFromEnemies.
	/// </summary>
	public bool isLockedForMoving;

	BaseSkeletonAnimation animationGraphix;
	public WeaponsControl weaponsControl;
	[HideInInspector]
	public FightingManager fightingManager;
	/// <summary>
	/// Becomes true only after a weapon draw completes in weaponIsChanged; every walking state
	/// clears it. The idle state uses it to choose between playing weapon idle and drawing the
	/// weapon first.
	/// </summary>
	public bool isReadyForAttack;
    /// <summary>
    /// Set by showWeapon and cleared when a walk starts or the weapon is put away; it makes idle
    /// and weapon changes go through the animated weapon draw.
    /// </summary>
    public bool isNearEnemy;

	bool isDeath;

	/// <summary>
	/// Last animation name actually played, possibly weapon-prefixed, so a Contains("idle") test
	/// also matches a weapon idle.
	/// </summary>
	private string currentState;

    /// <summary>
    /// Holds "gameplay" or "fighting"; a music event is sent only when this value flips, so
    /// repeated enemy or leave events do not restart the track.
    /// </summary>
    public string currentGlobalTrack = "gameplay";

    public DbObject takedInventoryItem;

    /// <summary>
    /// Used only by eat for the PASSIVE_PERK_2 roll.
    /// </summary>
    System.Random rnd = new System.Random();

    public EventSounds eventSounds;

    public bool firstRoomFlag;

    [HideInInspector]
    public bool isSight;

    /// <summary>
    /// Localized strings fetched on first use and then cached.
    /// </summary>
    private string missText = string.Empty;
    private string expText = string.Empty;

    /// <summary>
    /// Counts consecutive zero-damage hits on the hero; any real hit resets it to 0.
    /// </summary>
    private int enemyMissedCounter;
    /// <summary>
    /// Prefabs loaded from Resources on first use and then reused.
    /// </summary>
    private UnityEngine.Object damageTextItemPrefab;
    private UnityEngine.Object textItemInfoPrefab;
    private UnityEngine.Object lostItemPrefab;

	private CharacterData _model;
	/// <summary>
	/// Builds the model on first access by calling configurate on the CharacterData component and
	/// caches the result. Several methods write _model directly, so they rely on this getter having
	/// already run, which Awake guarantees.
	/// </summary>
	public CharacterData model
	{
		get
		{
			if (_model == null)
			{
				_model = this.GetComponent<CharacterData>().configurate ();
			}
			return _model;
		}
	}

	public Talker talker;

	CharacterEffectsManager effectsManager;

    static public Character getInstance()
    {
        // Searches the scene for the object named "Character" on every call; nothing is cached.
        return GameObject.Find("Character").GetComponent<Character>();
    }

	// Use this for initialization
	void Awake ()
	{
		// The animation must be found first because weaponsControl.configurate needs it, and
		// fightingManager must be set before addListeners subscribes to its attack event.
		this.animationGraphix = this.transform.FindChild("main").GetComponent<BaseSkeletonAnimation>();

		this.weaponsControl = this.gameObject.GetComponent<WeaponsControl>();
		weaponsControl.configurate(this.animationGraphix, this.model.current_weapon);

		this.fightingManager = this.gameObject.GetComponent<FightingManager>();
		this.fightingManager.configurate();

		this.pathfinder = GetComponent<Pathfinder>();
        // Pathfinder callbacks are hooked before anything can start a move.
        this.pathfinder.checkFlipX += this.checkFlipX;
        this.pathfinder.checkYDirection += this.checkYDirection;
        this.pathfinder.onMovingEnded += this.onMovingEnded;
        this.pathfinder.checkFloorAndWaypoint += this.checkFloorAndWaypoint;
        this.pathfinder.moveSpeed = model.moveSpeed;

		this.talker = GetComponent<Talker> ();
		this.effectsManager = this.transform.FindChild("effects").GetComponent<CharacterEffectsManager>();

        this.eventSounds = GetComponent<EventSounds>();

		addListeners ();
		// Posted after addListeners, so this object's own checkStats is already among the
		// receivers.
		NotificationCenter.getI.postNotification ("updateCharacterStats", this);

    }

	void Start() {

        // The background track depends on the passive perk; the same choice is repeated wherever
        // the track returns to gameplay.
        if (SettingsManager.getI.passivePerk == "PASSIVE_PERK_10")
        {
            this.eventSounds.ReceiveEvent("gameplay_PASSIVE_PERK_10");
        }
        else
        {
            this.eventSounds.ReceiveEvent("gameplay");
        }

        this.changeState("idle");

        // Heroes placed in a left room start out facing the other way.
        if (model.room_name.Contains("left"))
        {
            animationGraphix.changeFlipX(true);
        }

        this.GetComponent<BoxCollider>().enabled = true;

        this.checkShadowMasks();

        // The connected animation starts hidden; shadowToBig shows it when an enemy appears.
        animationGraphix.connectedAnimation.gameObject.SetActive(false);
	}

	private void addListeners()
	{
		// Callbacks are registered by message name; each handler receives the sender object.
		NotificationCenter.getI.addCallback ("areaClicked", goToRoom);
		NotificationCenter.getI.addCallback ("enemyInRoom", enemyInRoom);
		NotificationCenter.getI.addCallback ("noEnemyInRoom", noEnemyInRoom);
		NotificationCenter.getI.addCallback ("hungerIteration", hungeIteration);
		NotificationCenter.getI.addCallback ("liftIteration", liftIteration);
		NotificationCenter.getI.addCallback ("weaponChangedByChanger", weaponChangedByChanger);
		NotificationCenter.getI.addCallback ("updateCharacterStats", checkStats);
		NotificationCenter.getI.addCallback ("clickedLockedRoom", lockedRoomClicked);
        NotificationCenter.getI.addCallback("gameplaySpeedChanged", gameplaySpeedChanged);
        NotificationCenter.getI.addCallback("newExperienceLevel", newLevelText);
        this.fightingManager.attackEnemyNow_evnt += this.attack;
	}

	/// <summary>
	/// inArea is the clicked area's GameObject. The click is either ignored, turned into fleeing an
	/// ongoing fight, or turned into a normal walk.
	/// </summary>
	private void goToRoom(object inArea) {

		if (isLockedForMoving) {
			return;
		}

        // With PASSIVE_PERK_1 the hero cannot leave a fight at all.
        if (SettingsManager.getI.passivePerk == "PASSIVE_PERK_1" && this.fightingManager.fightingIsBegin)
        {
            return;
        }

		// Masks are cleared before any move; checkShadowMasks sets them again on arrival.
		clearShadowMasks();

        if (this.fightingManager.fightingIsBegin) {

            // A click on the room he fights in is no running away.
            if (((GameObject)inArea).transform.FindChild("waypoint").gameObject == this.pathfinder.currentWayPoint)
                return;

			Debug.Log ("go away");

            // Fleeing does not move yet. The target is stored in pathfinder.currentArea, and after
            // the next enemy hit afterAttacked schedules heroCanGoAfterRunningFromEnemies, which
            // performs the walk.
            this.isLockedForMoving = true;
            this.isReadyForAttack = false;
            this.pathfinder.currentArea = inArea;

			NotificationCenter.getI.postNotification("heroWantToRunFromEnemy", this);
			NotificationCenter.getI.postNotification("heroAttackIsEnded", this);

			animationGraphix.changeFlipX(!animationGraphix.isFlippedX);

            NotificationCenter.getI.postNotification("showBagButton", this);

			return;
		}

		// If findPath returns false there is no route, and the hero stays put.
		if (this.pathfinder.findPath(inArea) == false) {
            return;
        }

        this.walk();
        this.isNearEnemy = false;

        // Leaving a fight room switches the music back to gameplay.
        if (currentGlobalTrack == "fighting")
        {
            if (SettingsManager.getI.passivePerk == "PASSIVE_PERK_10")
            {
                this.eventSounds.ReceiveEvent("gameplay_PASSIVE_PERK_10");
            }
            else
            {
                this.eventSounds.ReceiveEvent("gameplay");
            }
            currentGlobalTrack = "gameplay";
        }

		NotificationCenter.getI.postNotification ("hideWeaponsChanger", this);

		// The trigger is chosen by checks in this order, so a room name containing both "left" and
		// "Home" ends up with home_trigger.
		string localDoorName = string.Empty;
		if (model.room_name.Contains ("left")) {
		localDoorName = "left_trigger";
		}
		if (model.room_name.Contains ("right")) {
		localDoorName = "right_trigger";
		}
        if (model.room_name.Contains("Home"))
        {
            localDoorName = "home_trigger";
        }

		if (localDoorName != string.Empty) {
			// The trigger is found at grandparent transform, then floor object, then trigger
			// child; the door opens only if the trigger reports the hero inside.
			RoomTrigger triggerLocal = this.transform.parent.parent.FindChild (model.floor_name).FindChild(localDoorName).GetComponent<RoomTrigger>();
			if(triggerLocal.charIsHere) {
				triggerLocal.openDoor();
			}
		}
	}

	/// <summary>
	/// Called by name through Invoke. The lock must be cleared first, or goToRoom would return at
	/// once; the stored area is cleared afterwards.
	/// </summary>
	private void heroCanGoAfterRunningFromEnemies() {
		this.isLockedForMoving = false;
		this.goToRoom (this.pathfinder.currentArea);
		this.pathfinder.currentArea = null;
	}

    public void checkFlipX(bool newFlipX) {

        // The flip is only applied when it differs, so repeated pathfinder calls do not redo it.
        if (newFlipX != animationGraphix.isFlippedX) {
            animationGraphix.changeFlipX(newFlipX);
        }
    }

    /// <summary>
    /// directionY is 0 for level ground, 1 for stairs up and -1 for stairs down; the state is
    /// changed only when the clip differs, so walk sounds are not restarted every step.
    /// </summary>
    private void checkYDirection(int directionY) {
        string state = string.Empty;
        switch (directionY) {
        case 0: state = "walk"; break;
        case 1: state = "walk_stairs_up"; break;
        case -1: state = "walk_stairs_down"; break;
        }

        if (state != this.animationGraphix.skeletonAnimation.AnimationName)
            this.changeState(state);
    }

    /// <summary>
    /// Pathfinder reports the floor and room it passes through under the keys "floorName" and
    /// "roomName"; reaching floor_50 unlocks an achievement.
    /// </summary>
    private void checkFloorAndWaypoint(Dictionary<string, string> floorWaypointInfo) {

        this._model.floor_name = floorWaypointInfo["floorName"];
        this._model.room_name = floorWaypointInfo["roomName"];

        if (this._model.floor_name == "floor_50")
        {
            AchievementsManager.getI.achievementUnlocked("achievement_35");
        }
    }

    /// <summary>
    /// Arrival handler. Outside a fight it unlocks movement; during a fight the lock set by fleeing
    /// stays. Next to an enemy, the fighting manager decides whether the enemies strike first.
    /// </summary>
    public void onMovingEnded(Pathfinder pathfinder = null) {

		if (fightingManager.fightingIsBegin == false) {
			isLockedForMoving = false;
		}

        if (this.isNearEnemy == true)
        {
            this.fightingManager.checkEnemiesAttackFirst();
        }

        this.changeState("idle");

        this.checkShadowMasks();

        NotificationCenter.getI.postNotification("characterComesToRoom", this);

		// The door of the side or home room just entered is closed.
		string localDoorName = string.Empty;
		if (model.room_name.Contains ("left")) {
			localDoorName = "left_trigger";
		}
		if (model.room_name.Contains ("right")) {
			localDoorName = "right_trigger";
		}
        if (model.room_name.Contains("Home"))
        {
            localDoorName = "home_trigger";
        }

		if (localDoorName != string.Empty) {
		RoomTrigger triggerLocal = this.transform.parent.parent.FindChild (model.floor_name).FindChild(localDoorName).GetComponent<RoomTrigger>();
		triggerLocal.closeDoor (false);
		}


        // localDoorName keeps its value from above, so for a left room charHere(false) goes to the
        // same left_trigger, while a center room uses hall_trigger instead. This step is skipped
        // when an enemy is near.
        if (model.room_name.Contains("center")) {
            localDoorName = "hall_trigger";
        }

		if (localDoorName != string.Empty && isNearEnemy == false) {
		RoomTrigger triggerLocal = this.transform.parent.parent.FindChild (model.floor_name).FindChild(localDoorName).GetComponent<RoomTrigger>();
            triggerLocal.charHere(false);
		}

        if (model.room_name.Contains("center")) {
            this.checkFlipX(false);
        }
    }

    public void clearShadowMasks()
    {
        // Deactivates every child of shadow_masks.
        for (int i = 0; i < this.transform.FindChild("shadow_masks").childCount; i++)
        {
            this.transform.FindChild("shadow_masks").GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The mask is chosen from the name of the current waypoint's parent room; a name matching none
    /// of left, right or center leaves all masks off.
    /// </summary>
    private void checkShadowMasks()
    {
        this.clearShadowMasks();

        if (this.pathfinder.currentWayPoint.transform.parent.name.Contains("left"))
        {
            this.transform.FindChild("shadow_masks").FindChild("left_room_mask").gameObject.SetActive(true);
        }
        else if (this.pathfinder.currentWayPoint.transform.parent.name.Contains("right"))
        {
            this.transform.FindChild("shadow_masks").FindChild("right_room_mask").gameObject.SetActive(true);
        }
        else if (this.pathfinder.currentWayPoint.transform.parent.name.Contains("center"))
        {
            this.transform.FindChild("shadow_masks").FindChild("center_room_mask").gameObject.SetActive(true);
        }
    }

    public void setCurrentWayPoint(GameObject inPoint) {

        this.pathfinder.currentWayPoint = inPoint;
    }

    public void walk() {
        this.changeState("walk");
    }

    /// <summary>
    /// Central state switch. It does nothing once isDeath is set. isSoft stays true except for hit,
    /// hurt and death clips, and the final clip name is stored in currentState.
    /// </summary>
    public void changeState(string stateName, bool isHard_in = false) {

		Debug.Log (stateName);

        if (this.isDeath == true) {
            return;
        }

        bool isSoft = true;
        string animationName = stateName;
        string currentWeaponType_l = string.Empty;

        switch (stateName) {
            // Near an enemy but not yet ready, idle first draws the weapon and returns without
            // playing anything. weaponIsChanged then sets ready and calls idle again, which plays
            // the weapon type followed by "_idle".
            case "idle":
                this.eventSounds.ReceiveEvent("hero_idle");

                if (this.isNearEnemy == true)
                {
                    if (this.isReadyForAttack == false)
                    {
                        this.changeWeapon(weaponsControl.currentWeaponName);
                        return;
                    }
                    else
                    {
                        if (!(isReadyForAttack))
                        {
                            weaponsControl.hideWeapon();
                        }

                        currentWeaponType_l = weaponsControl.currentWeaponType + "_";
                        animationName = currentWeaponType_l + "idle";

                    }
                }
                break;
            // Each walking state puts the weapon away and plays its footstep sound only when
            // entering that state.
            case "walk":

                this.isReadyForAttack = false;
                weaponsControl.hideWeapon();

                if (currentState != "walk") {
                this.eventSounds.ReceiveEvent("hero_walk");
                }
                break;
            
            case "walk_stairs_down":

                this.isReadyForAttack = false;
                weaponsControl.hideWeapon();

                if (currentState != "walk_stairs_down") {
                this.eventSounds.ReceiveEvent("hero_walk_down");
                }
                break;

            case "walk_stairs_up":

                this.isReadyForAttack = false;
                weaponsControl.hideWeapon();
            
                if (currentState != "walk_stairs_up") {
                this.eventSounds.ReceiveEvent("hero_walk_up");
                }
                break;

            // The clip is the weapon type plus "_hit". If it contains "cold", the sound is
            // "hero_cold_hit"; for any other type T the sound is "hero_T_hit".
            case "hit":

                string currentWeaponType_tmp = "cold_" + animationName;
                animationName = weaponsControl.currentWeaponType + "_" + animationName;
                isSoft = false;

                if (!animationName.Contains("cold")) {
                    currentWeaponType_tmp = animationName;
                }

                this.eventSounds.ReceiveEvent("hero_" + currentWeaponType_tmp);
                break;

            case "hurt":

                // Unsubscribing first keeps repeated hurts from stacking hurtIsComplete handlers.
                animationGraphix.onAnimationFinished_evnt -= hurtIsComplete;

				// Without a current weapon type the plain "hurt" clip is used.
				if (weaponsControl.currentWeaponType != string.Empty) {
					currentWeaponType_l = weaponsControl.currentWeaponType + "_";
				}

                animationName = currentWeaponType_l + "hurt";
                isSoft = false;

			this.eventSounds.ReceiveEvent("hero_hurt");

				if (this.isDeath == false) {
					animationGraphix.onAnimationFinished_evnt += hurtIsComplete;
				}
					
                break;

            case "death_hungry":
                isSoft = false;
                break;

            case "death_battle":
                isSoft = false;
                break;
        }

        this.animationGraphix.changeAnimation(animationName, isSoft, isHard_in);
		currentState = animationName;
    }

	/// <summary>
	/// One-shot handler: it removes itself, then returns to idle, which may redraw the weapon when
	/// an enemy is near.
	/// </summary>
	private void hurtIsComplete(BaseSkeletonAnimation animationGraphix_in) {
		animationGraphix.onAnimationFinished_evnt -= hurtIsComplete;

        this.changeState("idle");
	}

    /// <summary>
    /// Applies the item to the model. Near an enemy it animates the swap; otherwise it only records
    /// the name for the next draw. Unlike changeWeapon, it does not wait for weaponIsChanged.
    /// </summary>
    public void weaponChangedByInventory(Dictionary<string, string> itemConfig_in) {

        this.model.useWeapon(itemConfig_in);

        if (isNearEnemy == true) {
            weaponsControl.changeWeapon(itemConfig_in["name"]);
        } else {
            weaponsControl.currentWeaponName = itemConfig_in["name"];
        }

    }

	/// <summary>
	/// Near an enemy the swap is animated, and weaponIsChanged fires once when it finishes;
	/// otherwise the name is stored for the next draw.
	/// </summary>
	public void changeWeapon(string weaponName_in) {
		
		model.current_weapon = weaponName_in;

        if (this.isNearEnemy == true) {
			weaponsControl.changeWeapon(weaponName_in);
			weaponsControl.onWeaponIsChanged_evnt += weaponIsChanged;
		}
        else
        {
        	weaponsControl.currentWeaponName = weaponName_in;
        }
	}

	/// <summary>
	/// Removes itself, marks the hero ready and re-enters idle, so the weapon idle now plays.
	/// </summary>
	private void weaponIsChanged(WeaponsControl weaponsControl_in) {
		weaponsControl.onWeaponIsChanged_evnt -= weaponIsChanged;

		this.isReadyForAttack = true;
		
        this.changeState("idle");
	}

    /// <summary>
    /// areaObjects_in is the AreaObjects of the room where the enemy appeared. The hero grows the
    /// shadow, takes that room's floor, reroutes if walking elsewhere, draws the weapon, hands the
    /// enemies to the fighting manager and switches the music.
    /// </summary>
    private void enemyInRoom(object areaObjects_in) {

		Debug.Log("enemy in room");

        if ((DbManager.instance.fetch("settings")[0] as DbObject).getDataValue("tutorial") == "True" && SettingsManager.getI.letMeShowTutorial(2))
        {
            NotificationCenter.getI.postNotification("uiShowTutorialAttack", this);
        }

		// Both coroutines are stopped by name before restarting, so only one scaling loop runs;
		// stopping by name requires the string form of StartCoroutine.
		this.StopCoroutine ("shadowToSmall");
		this.StopCoroutine ("shadowToBig");
		this.StartCoroutine ("shadowToBig");

        model.floor_name = (areaObjects_in as AreaObjects).transform.parent.name;

        // If the hero is still walking toward a different waypoint, the route is changed to the
        // enemy's room.
        if (this.pathfinder.targetWayPoint != ((AreaObjects)areaObjects_in).transform.FindChild("waypoint") && pathfinder.isMoving == true)
        {
			Debug.Log("go to enemy room");
            this.goToRoom(((AreaObjects)areaObjects_in).gameObject);
        }
        
        if (this.pathfinder.isMoving == true)
        {
            // While walking, clicks are locked; onMovingEnded does not unlock during a fight.
            this.isLockedForMoving = true;
        }
		
        this.showWeapon();
		NotificationCenter.getI.postNotification ("showWeaponsChanger", this);

        this.fightingManager.currentEnemies = ((AreaObjects)areaObjects_in).enemies;

       

        if (currentGlobalTrack == "gameplay")
        {
            if (SettingsManager.getI.passivePerk == "PASSIVE_PERK_10")
            {
                this.eventSounds.ReceiveEvent("fighting_PASSIVE_PERK_10");
            }
            else
            {
                this.eventSounds.ReceiveEvent("fighting");
            }
            currentGlobalTrack = "fighting";
        }

        if (model.room_name.Contains("center")) {
            this.checkFlipX(false);
        }
    }

    /// <summary>
    /// Marks the enemy as near. If the hero is idle the weapon is drawn now; otherwise the next
    /// idle state draws it.
    /// </summary>
    public void showWeapon() {

		Debug.Log ("showWeapon");
		
        this.isNearEnemy = true;

        if (this.currentState.Contains("idle"))
            this.changeWeapon(this.weaponsControl.currentWeaponName);
    }

    private void attack(BaseEnemy enemy_in) {

        // The handler is subscribed before the hit clip starts so the strike event in that clip is
        // caught; the chain continues through heroAttackMoment and attackEnd.
        this.animationGraphix.onAnimationEvent_evnt += this.heroAttackMoment;
        this.changeState("hit");
    }

	/// <summary>
	/// Any animation event name counts as the strike. The handler posts HeroAttackMoment, then
	/// waits for the clip to finish.
	/// </summary>
	private void heroAttackMoment(string animEventName_in) {

		this.animationGraphix.onAnimationEvent_evnt -= this.heroAttackMoment;

		NotificationCenter.getI.postNotification ("HeroAttackMoment", this);

        this.animationGraphix.onAnimationFinished_evnt += this.attackEnd;

	}

	/// <summary>
	/// Returns to idle only while the fight is still on; after fightingIsEnded, heroAttackIsEnded
	/// handles the clip's end instead.
	/// </summary>
	private void attackEnd(BaseSkeletonAnimation anim_in) {

		this.animationGraphix.onAnimationFinished_evnt -= this.attackEnd;

        if (this.fightingManager.fightingIsBegin) {
            this.changeState("idle");
        }
	}

	/// <summary>
	/// Swaps attackEnd for heroAttackIsEnded, so the end of the current clip puts the weapon away.
	/// It also asks for the rooms around this floor's center room to be checked.
	/// </summary>
	public void fightingIsEnded()
	{
        this.fightingManager.fightingIsBegin = false;

		animationGraphix.onAnimationFinished_evnt -= attackEnd;
		animationGraphix.onAnimationFinished_evnt += heroAttackIsEnded;

        NotificationCenter.getI.postNotification("hideWeaponsChanger", this);

		NotificationCenter.getI.postNotification ("checkRoomsAroundForLock", this.transform.parent.parent.FindChild(model.floor_name).FindChild("room_center").gameObject);
	}

    /// <summary>
    /// Removes both finish handlers, then puts the weapon away; weaponIsOut completes the sequence.
    /// </summary>
    private void heroAttackIsEnded(BaseSkeletonAnimation animation_in) {
		
		if (isDeath) {
			return;
		}

		animationGraphix.onAnimationFinished_evnt -= attackEnd;
		animationGraphix.onAnimationFinished_evnt -= heroAttackIsEnded;

		NotificationCenter.getI.postNotification ("heroAttackIsEnded", this);

		weaponsControl.onWeaponIsOutComplete_evnt += weaponIsOut;
		weaponsControl.outWeapon();

        if (currentGlobalTrack == "fighting")
        {
            if (SettingsManager.getI.passivePerk == "PASSIVE_PERK_10")
            {
                this.eventSounds.ReceiveEvent("gameplay_PASSIVE_PERK_10");
            }
            else
            {
                this.eventSounds.ReceiveEvent("gameplay");
            }
            currentGlobalTrack = "gameplay";
        }
    }

	/// <summary>
	/// Resets the combat flags so the following idle is the plain one.
	/// </summary>
	private void weaponIsOut(WeaponsControl weaponsControl_in) {
		weaponsControl.onWeaponIsOutComplete_evnt -= weaponIsOut;

        this.isReadyForAttack = false;
        this.isNearEnemy = false;

        this.changeState("idle");
	}

    /// <summary>
    /// Health is lowered before the stats broadcast, so checkStats sees the new value. The hurt
    /// clip plays only for nonzero damage while standing, but afterAttacked runs for misses too.
    /// </summary>
    public void attacked(float damage_in) {

        this.addAttackedDamageText(damage_in);

		_model.health -= damage_in;

		NotificationCenter.getI.postNotification ("updateCharacterStats", this);

        if (this.isDeath == false && this.pathfinder.isMoving == false) {
            
            if (damage_in != 0) {
                this.effectsManager.playEffect("blood_in_fight_1");
                this.changeState("hurt");
            }

            this.afterAttacked();
        }
    }

    /// <summary>
    /// Resolves a stored flee target. For a locked area the target is dropped, and a hero in a
    /// center room turns around; otherwise the walk starts one second later.
    /// </summary>
    public void afterAttacked() {
        if (this.pathfinder.currentArea != null) {
            
            if (((GameObject)this.pathfinder.currentArea).GetComponent<AreaClick>().isLocked)
            {
                if (this.model.room_name.Contains("center"))
                {
                    this.checkFlipX(true);
                }
                this.pathfinder.currentArea = null;
            }
            else
            {
                Invoke("heroCanGoAfterRunningFromEnemies", 1f);
            }
        }
    }

    private void addAttackedDamageText(float damage_in) {

        if (this.missText == string.Empty)
        {
            this.missText = LanguageManager.Instance.GetTextValue("miss");
        }

        if (damageTextItemPrefab == null)
        {
            damageTextItemPrefab = Resources.Load("UI/attack/damage_text");
        }

        GameObject newDamageText_l = (GameObject)Instantiate(damageTextItemPrefab);

        tk2dTextMesh damageTextMesh_l = newDamageText_l.transform.FindChild("text").GetComponent<tk2dTextMesh>();

        // Zero damage counts as a miss; three misses in a row, such as 0, 0, 0, unlock an
        // achievement. Damage 5 is shown as "-5".
        if (damage_in == 0)
        {
            enemyMissedCounter++;

            if (enemyMissedCounter >= 3)
            {
                 AchievementsManager.getI.achievementUnlocked("achievement_29");
            }

            damageTextMesh_l.text = this.missText;
        }
        else
        {
            enemyMissedCounter = 0;
            damageTextMesh_l.text = "-" + damage_in.ToString();
        }

        damageTextMesh_l.Commit();
        newDamageText_l.transform.parent = GameObject.Find("UI").transform;

		newDamageText_l.transform.position = this.transform.position;

		// The text is placed at the hero's world position under UI, then rebuilt with a
		// two-argument Vector3, which sets local z to 0.
		newDamageText_l.transform.localPosition = new Vector3(newDamageText_l.transform.localPosition.x, newDamageText_l.transform.localPosition.y);
	}

	/// <summary>
	/// For example, 20 becomes "+20 " followed by the localized exp word.
	/// </summary>
	public void addExperienceText(int experienceNum_in) {	
		
        if (this.expText == string.Empty)
        {
            this.expText = LanguageManager.Instance.GetTextValue("exp");
        }

		addInfoText ("+" + experienceNum_in + " " + this.expText);
	}

    public void addInfoText(string text_in, bool isPoisoned = false) {
		
		if (textItemInfoPrefab == null)	
		{	
			textItemInfoPrefab = Resources.Load("UI/pc/ui_pc_info_text");
        }
		
		GameObject newInfoText_l;

		// The poison prefab is loaded from Resources on every call rather than cached.
		if(isPoisoned) {
			newInfoText_l = (GameObject)Instantiate(Resources.Load("UI/pc/ui_pc_poison_text"));
		}
		else {
			newInfoText_l = (GameObject)Instantiate (textItemInfoPrefab);
		}
		
		tk2dTextMesh infoTextMesh_l = newInfoText_l.transform.FindChild ("text").GetComponent<tk2dTextMesh> ();
		infoTextMesh_l.text = text_in;
		infoTextMesh_l.Commit ();
		
		newInfoText_l.transform.parent = GameObject.Find ("UI").transform;
		newInfoText_l.transform.position = this.transform.position;
		newInfoText_l.transform.localPosition = new Vector3 (newInfoText_l.transform.localPosition.x, newInfoText_l.transform.localPosition.y);
	}

    public void addLostItemInfo(string identity) {
        if (this.lostItemPrefab == null)
        {
            this.lostItemPrefab = Resources.Load("UI/lost_item");
        }

        GameObject lostItemInfo_l = (GameObject)Instantiate(this.lostItemPrefab);
        tk2dSprite itemSprite_l = lostItemInfo_l.transform.FindChild("item").GetComponent<tk2dSprite>();

        itemSprite_l.SetSprite(identity);

        lostItemInfo_l.transform.parent = GameObject.Find("UI").transform;
        lostItemInfo_l.transform.position = this.transform.position;
        // The icon sits 40 local units above the hero, with z set to 0.
        lostItemInfo_l.transform.localPosition = new Vector3(lostItemInfo_l.transform.localPosition.x, lostItemInfo_l.transform.localPosition.y + 40);
    }

    /// <summary>
    /// A hunger tick also broadcasts a stats update; liftIteration runs the same hunge without that
    /// broadcast.
    /// </summary>
    private void hungeIteration(object sender_in) {
		this.hunge ();
		NotificationCenter.getI.postNotification ("updateCharacterStats", this);
	}

	/// <summary>
	/// Advances perks first. With ACTIVE_PERK_1, a numeric perk state above 90 skips this tick;
	/// "ready" does not.
	/// </summary>
	private void hunge() {

        PerksManager.getI.characterPathIteration();

        if (SettingsManager.getI.activePerk == "ACTIVE_PERK_1" && PerksManager.getI.getStateOfCurrentActivePerk() != "ready" && Convert.ToInt32(PerksManager.getI.getStateOfCurrentActivePerk()) > 90)
        {
            return;
        }

        float localPerkFactor = 1f;

        if (SettingsManager.getI.passivePerk == "PASSIVE_PERK_2")
        {
            localPerkFactor = 0.5f;
        }

		// Health starts to fall only when food is exactly 0; the clamps below make food land on 0.
		// For example, hungeFactor 1 and hungeToHealthFactor 2 with PASSIVE_PERK_5 cost 10 health
		// per tick.
		if (this._model.food == 0) {
            
            if (SettingsManager.getI.passivePerk == "PASSIVE_PERK_5")
            {
                localPerkFactor = 5f;
            }

			this._model.health -= this._model.hungeFactor * this._model.hungeToHealthFactor * localPerkFactor;

			if (this._model.health < 0)
				this._model.health = 0;
		} else {
			this._model.food -= this._model.hungeFactor * localPerkFactor;

			if (this._model.food < 0)
				this._model.food = 0;
		}

        // Poison costs 1 extra health per tick, clamped at 0.
        if (this._model.isPoison)
        {
            NotificationCenter.getI.postNotification("poisonIteration", this);

            this._model.health -= 1;

            if (this._model.health < 0)
                this._model.health = 0;
        }
	}

	private void liftIteration(object sender_in) {
		this.hunge ();
	}

	/// <summary>
	/// Sets the poison flag that hunge checks on each tick and shows the poison variant of the info
	/// text.
	/// </summary>
	public void poisoned() {
		
		this._model.isPoison = true;
		this.addInfoText (LanguageManager.Instance.GetTextValue("Poisoned!"), true);
		NotificationCenter.getI.postNotification ("updateCharacterStats", this);
	}

    private void weaponChangedByChanger(object sender_in) {
        // A sender that is not a UI_PC_WeaponsChanger is treated as a WeaponsChanger.
        if (sender_in is UI_PC_WeaponsChanger) {
            var changer = sender_in as UI_PC_WeaponsChanger;

            this.changeWeapon(changer.currentWeaponName);
        } else {
            var changer = sender_in as WeaponsChanger;

            this.changeWeapon(changer.currentWeaponName);
        }
    }

    private void checkStats(object sender_in) {
        // Clamps health at 0 and leaves for the death scene.
        if(this.model.health <= 0) {
            this.model.health = 0;

            this.death();
        }
    }

    private void death() {

        Application.LoadLevel("Death");
    }

    private void onDeathAnimationCompleted(BaseSkeletonAnimation animation_in) {
        this.animationGraphix.onAnimationFinished_evnt -= this.onDeathAnimationCompleted;

        NotificationCenter.getI.postNotification("death", this);
    }

	private void lockedRoomClicked(object sender_in) {
		AreaClick roomScript = sender_in as AreaClick;
		talker.talk (roomScript.problem, 4.0f, true);
	}

    /// <summary>
    /// Energy is parsed with the invariant culture, so "2.5" parses the same under any locale.
    /// </summary>
    public void eat(string identity_in, bool isPoison) {
        Dictionary<string, string> item = InventoryItemsConfigsBase.getI.getConfigForItem(identity_in);
        float foodMinus = float.Parse(item["energy"], CultureInfo.InvariantCulture);
        this.model.food += foodMinus;
        this.model.removeInventoryItem(identity_in);

        this.GetComponent<EventSounds>().ReceiveEvent("eat");

        // rnd.Next(0, 101) returns 0 to 100, so 25 of 101 values trigger the perk. Health loses
        // the same energy but is floored at 1, so this roll never kills.
        if (SettingsManager.getI.passivePerk == "PASSIVE_PERK_2" && this.rnd.Next(0, 101) < 25) {
            this._model.health -= foodMinus;
            if (this._model.health <= 0)
            {
                this._model.health = 1;
            }

            NotificationCenter.getI.postNotification("updateCharacterStats", this);
            this.GetComponent<EventSounds>().ReceiveEvent("hero_hurt");
        }

        // A poisoned item costs 8 health with no floor; the broadcast lets checkStats handle zero.
        if (isPoison) {
            this._model.health -= 8;
            NotificationCenter.getI.postNotification("updateCharacterStats", this);
            this.GetComponent<EventSounds>().ReceiveEvent("hero_hurt");
        }
    }

    public void useMedical(string identity_in) {
        Dictionary<string, string> item = InventoryItemsConfigsBase.getI.getConfigForItem(identity_in);
        // Convert.ToInt32 requires the "health" value to be integer text.
        this.model.health += Convert.ToInt32(item["health"]);
        this.model.removeInventoryItem(identity_in);

        this.GetComponent<EventSounds>().ReceiveEvent("healthy");
    }

    private void gameplaySpeedChanged(object sender_in) {
        // The speed scale is doubled, so a scale of 1.5 gives speed 3; the pathfinder is updated
        // to match.
        this.model.moveSpeed = (sender_in as UI_PC_SpeedSwitcher).currentGameplaySpeedScale * 2;
        this.pathfinder.moveSpeed = this.model.moveSpeed;
    }

	/// <summary>
	/// Shows the shadow. If it is below full height, it is reset to 0.75 while keeping the sign of
	/// x, which holds the facing. It then grows 1% per frame until y reaches 1, which takes about
	/// 29 frames.
	/// </summary>
	IEnumerator shadowToBig()
	{

        this.animationGraphix.connectedAnimation.gameObject.SetActive(true);

        if (this.animationGraphix.connectedAnimation.transform.localScale.y < 1)
        {

            float scaleX = this.animationGraphix.connectedAnimation.transform.localScale.x > 0 ? 0.75f : -0.75f; 
            this.animationGraphix.connectedAnimation.transform.localScale = new Vector3(scaleX, 0.75f, 0.75f);

            while (true)
            {
                this.animationGraphix.connectedAnimation.transform.localScale = new Vector3(this.animationGraphix.connectedAnimation.transform.localScale.x * 1.01f, this.animationGraphix.connectedAnimation.transform.localScale.y * 1.01f, this.animationGraphix.connectedAnimation.transform.localScale.z);
                if (this.animationGraphix.connectedAnimation.transform.localScale.y >= 1)
                    break;
                // Yielding any ordinary value waits one frame.
                yield return Time.deltaTime;
            }
        }
	}

	/// <summary>
	/// Shrinks the shadow using the same stop-then-start pattern, then may show the marker
	/// tutorial.
	/// </summary>
	private void noEnemyInRoom(object sender_in) {

        if (isDeath)
        {
            return;
        }
		
		this.StopCoroutine ("shadowToBig");
		this.StopCoroutine ("shadowToSmall");
		this.StartCoroutine ("shadowToSmall");

        if ((DbManager.instance.fetch("settings")[0] as DbObject).getDataValue("tutorial") == "True" && SettingsManager.getI.letMeShowTutorial(0))
        {
            NotificationCenter.getI.postNotification("uiShowTutorialMarkers", this);
        }
	}

    /// <summary>
    /// Works only while the shadow is active. It shrinks 1% per frame until y is at most 0.75,
    /// about 29 frames from 1, then hides the shadow.
    /// </summary>
    IEnumerator shadowToSmall()
    {

        if (this.animationGraphix.connectedAnimation.gameObject.activeInHierarchy == true)
        {
            while (true)
            {
                this.animationGraphix.connectedAnimation.transform.localScale = new Vector3(this.animationGraphix.connectedAnimation.transform.localScale.x * 0.99f, this.animationGraphix.connectedAnimation.transform.localScale.y * 0.99f, this.animationGraphix.connectedAnimation.transform.localScale.z);
                if (this.animationGraphix.connectedAnimation.transform.localScale.y <= 0.75f)
                    break;
                yield return Time.deltaTime;
            }

            this.animationGraphix.connectedAnimation.gameObject.SetActive(false);
        }
    }

    private void newLevelText(object sender_in)
    {
        // The new-level text appears one second after the notification.
        Invoke("addNewLevelText", 1f);
    }

    private void addNewLevelText()
    {
        addInfoText(LanguageManager.Instance.GetTextValue("New level!"));
    }
}
