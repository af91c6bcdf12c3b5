// Part of the plugin stand-ins (ads, billing, social): not a plugin itself. Native plugins answer on a
// later frame; this hidden MonoBehaviour delivers those answers from the engine loop.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginLoop : MonoBehaviour
{
    private static PluginLoop runner;
    private static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

    /// <summary>
    /// Runs the action in the Update of a frame after the current one.
    /// </summary>
    public static void Later(Action action)
    {
        if (runner == null)
        {
            // A new runner means a new scene (Engine.Reset destroyed the old one): drop old answers.
            pending.Clear();
            GameObject go = new GameObject("PluginLoop");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<PluginLoop>();
        }
        pending.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
    }

    private void Update()
    {
        List<KeyValuePair<int, Action>> due = pending.FindAll(p => p.Key < Time.frameCount);
        pending.RemoveAll(p => p.Key < Time.frameCount);
        foreach (KeyValuePair<int, Action> p in due)
        {
            p.Value();
        }
    }
}
