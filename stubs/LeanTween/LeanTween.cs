/*
 * Stand-in for the LeanTween package: only rotateAroundLocal. The tweens are advanced each frame
 * by a runner on a hidden object, made on first use and made again if it was destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static LeanTweenRunner runner;

    /// <summary>
    /// Turns the object's local rotation about the local axis by the given degrees over time
    /// seconds.
    /// </summary>
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        if (runner == null)
        {
            GameObject runnerObject = new GameObject("~LeanTween");
            Object.DontDestroyOnLoad(runnerObject);
            runner = runnerObject.AddComponent<LeanTweenRunner>();
        }

        LTDescr descr = new LTDescr(gameObject, axis, add, time);
        tweens.Add(descr);
        return descr;
    }

    internal static void Update(float deltaTime)
    {
        for (int i = tweens.Count - 1; i >= 0; i--)
        {
            if (!tweens[i].Advance(deltaTime))
            {
                tweens.RemoveAt(i);
            }
        }
    }
}
