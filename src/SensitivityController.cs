/*
 * The camera's sensitivity on X, Y and Z (50 each until loaded) and which axes are inverted, shown
 * on the homebar's labels.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SensitivityController : MonoBehaviour
{
    /// <summary>
    /// Tuples are immutable, so changing a value means assigning a new tuple; 50 per axis holds
    /// until then.
    /// </summary>
    public Tuple<float, float, float> sensitivity = new Tuple<float, float, float>(50f, 50f, 50f);
    public Tuple<bool, bool, bool> invertXYZ = new Tuple<bool, bool, bool>(false, false, false);

    public TextMeshProUGUI sensitivityXText;
    public TextMeshProUGUI sensitivityYText;
    public TextMeshProUGUI sensitivityZText;
    public TextMeshProUGUI invertText;

    /// <summary>
    /// Labels show rounded values, and Mathf.RoundToInt rounds halves to even: 50.5 shows 50, 51.5
    /// shows 52.
    /// </summary>
    public void SetUiLoadedValues()
    {
        sensitivityXText.text = Mathf.RoundToInt(sensitivity.Item1).ToString();
        sensitivityYText.text = Mathf.RoundToInt(sensitivity.Item2).ToString();
        sensitivityZText.text = Mathf.RoundToInt(sensitivity.Item3).ToString();

        List<string> inverted = new List<string>();
        if (invertXYZ.Item1)
        {
            inverted.Add("X");
        }
        if (invertXYZ.Item2)
        {
            inverted.Add("Y");
        }
        if (invertXYZ.Item3)
        {
            inverted.Add("Z");
        }
        // Inverted axes are joined in X, Y, Z order: X and Z inverted give "Invert: X, Z", none
        // gives "Invert: none".
        invertText.text = "Invert: " + (inverted.Count > 0 ? string.Join(", ", inverted) : "none");
    }
}
