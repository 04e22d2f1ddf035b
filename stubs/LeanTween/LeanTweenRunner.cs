/*
 * Stand-in for LeanTween's hidden driver object: advances the tweens each frame.
 */
using UnityEngine;

public class LeanTweenRunner : MonoBehaviour
{
    private void Update()
    {
        LeanTween.Update(Time.deltaTime);
    }
}
