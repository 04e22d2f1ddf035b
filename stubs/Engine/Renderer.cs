// Stand-in for UnityEngine.Renderer: an enabled flag and its materials. Draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool isEnabled = true;
        public Material[] sharedMaterials = { new Material() };

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public Material material
        {
            // This returns the shared material itself, whereas Unity makes a copy for this
            // renderer on first access.
            get { return sharedMaterials[0]; }
            set { sharedMaterials[0] = value; }
        }

        public Material[] materials
        {
            get { return sharedMaterials; }
            set { sharedMaterials = value; }
        }
    }
}
