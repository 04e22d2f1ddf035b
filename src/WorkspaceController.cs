/*
 * Holds the workspace count, the current workspace object and the list of windows; Start does
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

#region Workspace Controller
public class WorkspaceController : MonoBehaviour
{
    public int workspaceCount = 1;
    public GameObject currentWorkspace;
    public List<WindowEntity> windows;

    // Start is called before the first frame update
    void Start()
    {

    }
}
#endregion
