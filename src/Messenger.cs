/*
 * Keeps one multicast delegate per event name in a static table that every caller shares.
 * AddListener combines a handler into its name's entry, and RemoveListener takes it out again and
 * drops the name once nothing is left. Broadcast casts the stored entry to the callback type it
 * needs, so listeners of other argument types are skipped without error.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Named broadcasts with no, one or two arguments. Broadcasting a name that has no listener with
/// those argument types does nothing.
/// </summary>
public static class Messenger
{
    private static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

    public static void AddListener(string eventType, Callback handler)
    {
        Add(eventType, handler);
    }

    public static void AddListener<T>(string eventType, Callback<T> handler)
    {
        Add(eventType, handler);
    }

    public static void RemoveListener(string eventType, Callback handler)
    {
        Remove(eventType, handler);
    }

    public static void RemoveListener<T>(string eventType, Callback<T> handler)
    {
        Remove(eventType, handler);
    }

    public static void Broadcast(string eventType)
    {
        Callback callback = Get(eventType) as Callback;
        if (callback != null)
        {
            callback();
        }
    }

    public static void Broadcast<T>(string eventType, T arg1)
    {
        Callback<T> callback = Get(eventType) as Callback<T>;
        if (callback != null)
        {
            callback(arg1);
        }
    }

    public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
    {
        Callback<T, U> callback = Get(eventType) as Callback<T, U>;
        if (callback != null)
        {
            callback(arg1, arg2);
        }
    }

    /// <summary>
    /// For a new name Get gives null, and combining null with handler gives handler itself; adding
    /// the same handler twice makes it run twice per broadcast.
    /// </summary>
    private static void Add(string eventType, Delegate handler)
    {
        // Delegate.Combine refuses a handler of other argument types than the ones already added.
        eventTable[eventType] = Delegate.Combine(Get(eventType), handler);
    }

    private static void Remove(string eventType, Delegate handler)
    {
        Delegate current = Get(eventType);
        if (current == null)
        {
            return;
        }

        // Delegate.Remove takes out the last matching occurrence and leaves current unchanged if
        // handler is absent; a null result means the list is empty, so the name is dropped instead
        // of storing null.
        Delegate rest = Delegate.Remove(current, handler);
        if (rest == null)
        {
            eventTable.Remove(eventType);
        }
        else
        {
            eventTable[eventType] = rest;
        }
    }

    private static Delegate Get(string eventType)
    {
        Delegate d;
        eventTable.TryGetValue(eventType, out d);
        return d;
    }
}
