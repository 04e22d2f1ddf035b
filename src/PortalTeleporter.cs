/*
 * Moves the player and camera between a workspace and the workspace behind a portal once the
 * player crosses the portal plane. The trigger callbacks raise an overlap flag and set the
 * workspace controller's current workspace. Each frame, Update then checks which side of the plane
 * the player is on. On a crossing to the back side, it picks the zoom-out or zoom-in handler from
 * the camera's zoom state and from which of the portal's two colliders this component sits on.
 * Zooming out saves the camera offset in the workspace being left, and zooming in reads it back to
 * place the player.
 */
using UnityEngine;

public class PortalTeleporter : MonoBehaviour
{
    public PortalEntity portalEntity;
    private WorkspaceController workspaceController;
    private Transform player;
    public Transform reciever;
    private bool playerIsOverlapping;
    private CameraController cameraController;

    private void Awake()
    {
        workspaceController = FindFirstObjectByType<WorkspaceController>();
        player = GameObject.FindGameObjectWithTag("Player").transform;
        cameraController = player.GetComponent<CameraController>();
    }

    private void Update()
    {
        if (!playerIsOverlapping)
        {
            return;
        }

        Vector3 portalToPlayer = player.position - transform.position;

        // A negative dot product means the player is behind the plane along the portal's up axis.
        // Clearing the overlap flag afterwards makes one crossing teleport only once, even if
        // neither handler matched.
        if (Vector3.Dot(transform.up, portalToPlayer) < 0)
        {
            if (cameraController.zoomState == ZoomState.ZoomOut && gameObject == portalEntity.portalExitCollider)
            {
                HandleZoomOut();
            }
            else if (cameraController.zoomState == ZoomState.ZoomIn && gameObject == portalEntity.portalEnterCollider)
            {
                HandleZoomIn(portalToPlayer);
            }

            playerIsOverlapping = false;
        }
    }

    private void HandleZoomOut()
    {
        // The offset is the portal workspace's origin minus the camera target, with z zeroed.
        // HandleZoomIn subtracts it again when entering this portal.
        workspaceController.currentWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition = new Vector3(
            portalEntity.portalWorkspace.transform.position.x - cameraController.targetPosition.x,
            portalEntity.portalWorkspace.transform.position.y - cameraController.targetPosition.y,
            0
        );

        workspaceController.currentWorkspace = portalEntity.previousWorkspace;

        cameraController.TeleportTo(reciever.position);
        player.position = reciever.position;
    }

    private void HandleZoomIn(Vector3 portalToPlayer)
    {
        Vector3 position = portalEntity.portalWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition;

        // A stored offset with NaN in x or y falls back to zero. For example, (NaN, NaN, 0) gives
        // a target of reciever.position + portalToPlayer.
        if (float.IsNaN(position.x) || float.IsNaN(position.y))
        {
            position = Vector3.zero;
        }

        workspaceController.currentWorkspace = portalEntity.portalWorkspace;

        // Keeps the player's offset from the portal and subtracts the saved camera offset. For
        // example, receiver (0,0,0), portalToPlayer (1,2,-3) and saved (4,5,0) give (-3,-3,-3).
        Vector3 targetPosition = reciever.position + portalToPlayer - new Vector3(position.x, position.y, 0);

        cameraController.TeleportTo(targetPosition);
        player.position = targetPosition;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            playerIsOverlapping = true;

            if (cameraController.zoomState == ZoomState.ZoomIn)
            {
                workspaceController.currentWorkspace = portalEntity.portalWorkspace;
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            playerIsOverlapping = false;

            if (cameraController.zoomState == ZoomState.ZoomOut)
            {
                workspaceController.currentWorkspace = portalEntity.previousWorkspace;
            }
        }
    }
}
