/*
 * Sits on a window's header. The header's children are its buttons, which WindowResizing rescales
 * as the window changes size.
 */
using TMPro;
using UnityEngine;

#region Header Entity
public class HeaderEntity : MonoBehaviour
{
    public TextMeshProUGUI title;
    public HeaderUi headerUi;
}
#endregion
