/*
 * Stand-in for LeanTween's LTDescr: one tween, here a turn of an object's local rotation about a
 * local axis from a start angle to an end angle, repeated a number of times (-1 forever).
 */
using UnityEngine;

public class LTDescr
{
    private readonly GameObject target;
    private readonly Vector3 axis;
    private readonly float to;
    private readonly float time;
    private readonly Quaternion startRotation;
    private float from;
    private int repeat = 1;
    private float elapsed;

    public LTDescr(GameObject target, Vector3 axis, float degrees, float time)
    {
        this.target = target;
        this.axis = axis;
        to = degrees;
        this.time = time;
        startRotation = target.transform.localRotation;
    }

    public LTDescr setRepeat(int repeat)
    {
        this.repeat = repeat;
        return this;
    }

    public LTDescr setFrom(float from)
    {
        this.from = from;
        return this;
    }

    /// <summary>
    /// Returns false once the tween is done or its object was destroyed.
    /// </summary>
    public bool Advance(float deltaTime)
    {
        if (target == null)
        {
            return false;
        }

        elapsed += deltaTime;
        bool done = false;

        if (time <= 0f)
        {
            elapsed = 0f;
            done = repeat != -1;
        }

        // Each finished pass starts the next one from the start angle.
        while (time > 0f && elapsed >= time)
        {
            if (repeat != -1 && repeat <= 1)
            {
                elapsed = time;
                done = true;
                break;
            }

            if (repeat > 1)
            {
                repeat--;
            }
            elapsed -= time;
        }

        float angle = time > 0f ? Mathf.Lerp(from, to, elapsed / time) : to;
        target.transform.localRotation = startRotation * Quaternion.AngleAxis(angle, axis);
        return !done;
    }
}
