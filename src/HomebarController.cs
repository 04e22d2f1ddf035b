/*
 * A homebar component holding one public reference to a SensitivityController.
 */
using UnityEngine;

public class HomebarController : MonoBehaviour
{
    public SensitivityController sensitivityController;
}
