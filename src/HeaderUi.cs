/*
 * Colours a window's header by whether the window is active, and takes the control strip away from
 * action windows, which their portfolio opens and closes.
 */
using UnityEngine;

#region Header Ui
public class HeaderUi : MonoBehaviour
{
    public MeshRenderer headerRenderer;
    public Color activeColor = new Color(0.2f, 0.45f, 0.85f);
    public Color inactiveColor = new Color(0.3f, 0.3f, 0.3f);

    public void SetHeaderColor(bool active)
    {
        headerRenderer.material.color = active ? activeColor : inactiveColor;
    }

    public void DisableControlWindowEvents(WindowEntity windowEntity)
    {
        if (windowEntity.isActionWindow)
        {
            // An inactive strip is neither hit by the hover raycast nor shows its buttons;
            // CloseWindow still works for the portfolio.
            windowEntity.controlWindow.gameObject.SetActive(false);
        }
    }
}
#endregion
