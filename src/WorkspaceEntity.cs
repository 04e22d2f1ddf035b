/*
 * Holds a workspace's floor object and a stored camera position; Start does nothing.
 */
using UnityEngine;

#region Workspace Entity
public class WorkspaceEntity : MonoBehaviour
{
    public Vector3 lastCameraPosition;
    public GameObject floor;

    // Start is called before the first frame update
    void Start()
    {
    }
}
#endregion
