/*
 * Holds scene references for one portal: its camera, renderer, enter and exit colliders and linked
 * workspaces.
 */
using UnityEngine;

public class PortalEntity : MonoBehaviour
{
    public Camera portalCamera;
    public MeshRenderer portalRenderer;
    public GameObject portalEnterCollider;
    public GameObject portalExitCollider;
    public GameObject portalWorkspace;
    public GameObject previousWorkspace;
}
