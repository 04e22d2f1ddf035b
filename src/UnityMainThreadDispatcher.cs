/*
 * Lets code on any thread queue actions that run on the main thread during Update of one lazily
 * created dispatcher, which is kept across scene loads; the static queue is locked on both sides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static readonly Queue<Action> _executionQueue = new Queue<Action>();
    private static UnityMainThreadDispatcher _instance;

    public static UnityMainThreadDispatcher Instance()
    {
        // Unity's null check is also true for a destroyed component, so a new dispatcher is made
        // in that case too.
        if (_instance == null)
        {
            var go = new GameObject("UnityMainThreadDispatcher");
            _instance = go.AddComponent<UnityMainThreadDispatcher>();
            DontDestroyOnLoad(go);
        }
        return _instance;
    }

    void Update()
    {
        lock (_executionQueue)
        {
            // Drains the whole queue in one frame; an action that enqueues another sees it run in
            // this same loop, because the lock is reentrant.
            while (_executionQueue.Count > 0)
            {
                var action = _executionQueue.Dequeue();
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Exception in UnityMainThreadDispatcher action: {ex}");
                }
            }
        }
    }

    public void Enqueue(Action action)
    {
        if (action == null)
            return;

        lock (_executionQueue)
        {
            _executionQueue.Enqueue(action);
        }
    }
}
