/*
 * Shows the control strip's buttons for its state: none by default, the hover group while hovered
 * and the selected group while the window is active.
 */
using UnityEngine;

#region Control Window Ui
public class ControlWindowUi : MonoBehaviour
{
    public ControlWindowState controlWindowState = ControlWindowState.Default;
    public GameObject hoverButtons;
    public GameObject selectedButtons;

    public void SetHoverButtons()
    {
        SetButtons(ControlWindowState.Hovered);
    }

    public void SetSelectedButtons()
    {
        SetButtons(ControlWindowState.Selected);
    }

    public void SetDefaultButtons()
    {
        SetButtons(ControlWindowState.Default);
    }

    private void SetButtons(ControlWindowState state)
    {
        controlWindowState = state;
        hoverButtons.SetActive(state == ControlWindowState.Hovered);
        selectedButtons.SetActive(state == ControlWindowState.Selected);
    }
}
#endregion
