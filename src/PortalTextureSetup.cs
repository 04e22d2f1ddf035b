/*
 * Renders the portal camera into a new texture sized to the main display's system resolution, with
 * a 24-bit depth buffer, and shows it on the portal plane's first material. Start releases any
 * earlier texture before replacing it.
 */
using UnityEngine;

public class PortalTextureSetup : MonoBehaviour
{
    private PortalEntity portalEntity;
    private Camera portalCamera;
    private MeshRenderer rendererPlane;

    private void Awake()
    {
        portalEntity = GetComponent<PortalEntity>();
        portalCamera = portalEntity.portalCamera;
        rendererPlane = portalEntity.portalRenderer.GetComponent<MeshRenderer>();
    }

    void Start()
    {
        if (portalCamera.targetTexture != null)
        {
            portalCamera.targetTexture.Release();
        }

        portalCamera.targetTexture = new RenderTexture(Display.main.systemWidth, Display.main.systemHeight, 24);
        rendererPlane.materials[0].mainTexture = portalCamera.targetTexture;
    }
}
