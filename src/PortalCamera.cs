/*
 * Places the portal camera at this portal plus the player camera's offset from the other portal,
 * less the portal workspace's last camera position, so the view through the portal follows the
 * player.
 */
using UnityEngine;

public class PortalCamera : MonoBehaviour
{
    private Transform playerCamera;

    public Transform portal;
    public Transform otherPortal;

    private Vector3 test = new(0f, 1500f, 0f);

    [SerializeField]
    private PortalEntity portalEntity;

    void Start()
    {
        Transform parentTransform = GameObject.FindGameObjectWithTag("Player").transform;
        playerCamera = parentTransform.GetChild(0).transform;
    }

    void Update()
    {
        Vector3 playerOffset = playerCamera.position - otherPortal.position - portalEntity.portalWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition;
        transform.position = portal.position + playerOffset;
    }
}
