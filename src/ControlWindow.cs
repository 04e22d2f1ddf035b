/*
 * Sits on a window's control strip, next to its collider on the ControlWindow layer. The close
 * button, if the strip has one, closes the window.
 */
using UnityEngine;
using UnityEngine.UI;

#region Control Window
public class ControlWindow : MonoBehaviour
{
    public WindowEntity windowEntity;
    public ControlWindowUi controlWindowUi;
    public Button closeButton;

    private void Awake()
    {
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(CloseWindow);
        }
    }

    public void CloseWindow()
    {
        Destroy(windowEntity.gameObject);
    }
}
#endregion
