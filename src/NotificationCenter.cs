using System;
using System.Collections.Generic;

/// <summary>
/// Named notifications: each callback of a name is called at once with the sender, in the order
/// added. Callbacks of destroyed engine objects are dropped.
/// </summary>
public class NotificationCenter {

    private Dictionary<string, List<Action<object>>> callbacks = new Dictionary<string, List<Action<object>>>();

    #region Singleton
    private static NotificationCenter mgr = new NotificationCenter();
    public static NotificationCenter getI
    {
        get
        {
            return mgr;
        }
    }

    public NotificationCenter()
    {
        mgr = this;
    }
    #endregion

    public void addCallback(string notificationName, Action<object> callback_in)
    {
        if (!callbacks.ContainsKey(notificationName))
        {
            callbacks.Add(notificationName, new List<Action<object>>());
        }
        callbacks[notificationName].Add(callback_in);
    }

    public void removeCallback(string notificationName, Action<object> callback_in)
    {
        if (callbacks.ContainsKey(notificationName))
        {
            callbacks[notificationName].Remove(callback_in);
        }
    }

    public void postNotification(string notificationName, object sender_in)
    {
        if (!callbacks.ContainsKey(notificationName)) return;

        List<Action<object>> callbacksOfName = callbacks[notificationName];
        callbacksOfName.RemoveAll(isOfDestroyedObject);
        // A callback removed by an earlier one in this round is no longer called.
        foreach (Action<object> callback in callbacksOfName.ToArray())
        {
            if (callbacksOfName.Contains(callback) && !isOfDestroyedObject(callback))
            {
                callback(sender_in);
            }
        }
    }

    private static bool isOfDestroyedObject(Action<object> callback_in)
    {
        UnityEngine.Object target = callback_in.Target as UnityEngine.Object;
        return !ReferenceEquals(target, null) && target == null;
    }
}
