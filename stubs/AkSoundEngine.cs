// Stand-in for the Wwise sound engine (not its code): posting an event returns a new playing id
// and keeps the event's name until it is stopped. Nothing is heard.
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    static uint lastId;
    public static readonly Dictionary<uint, string> playing = new Dictionary<uint, string>();
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        playing[++lastId] = eventName;
        return lastId;
    }
    public static void StopPlayingID(uint playingId) => playing.Remove(playingId);
}

public class AkEvent : MonoBehaviour { }
public class AkGameObj : MonoBehaviour { }
