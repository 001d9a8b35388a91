// Stand-in for the sound middleware's event component: no audio, it keeps the last event asked.
using UnityEngine;

public class EventSounds : MonoBehaviour
{
    public string lastEvent;

    public void ReceiveEvent(string eventName) { lastEvent = eventName; }
}
