using UnityEngine;
using System;

/// <summary>
/// Steps the gameplay speed scale on each click and posts "gameplaySpeedChanged".
/// </summary>
public class UI_PC_SpeedSwitcher : MonoBehaviour {

    public float currentGameplaySpeedScale = 1f;

    private float[] speedScales = { 1f, 1.5f, 2f };

    private void Awake()
    {
        gameObject.AddComponent<tk2dUIItem>().OnDown += switchSpeed;
    }

    private void Start()
    {
        // The hero's saved speed is the scale times 2, as Character.gameplaySpeedChanged sets it.
        currentGameplaySpeedScale = Character.getInstance().model.moveSpeed / 2;
    }

    private void switchSpeed()
    {
        int index = Array.IndexOf(speedScales, currentGameplaySpeedScale);
        currentGameplaySpeedScale = speedScales[(index + 1) % speedScales.Length];
        NotificationCenter.getI.postNotification("gameplaySpeedChanged", this);
    }
}
