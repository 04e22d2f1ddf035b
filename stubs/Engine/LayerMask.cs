// Stand-in for UnityEngine.LayerMask over the project's fixed list of layers.
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// These layers are a fixed list here, whereas Unity reads layer names from the project
        /// settings.
        /// </summary>
        private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Header", "Webview", "Border", "ControlWindow" };

        public static int NameToLayer(string layerName)
        {
            return System.Array.IndexOf(layers, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
