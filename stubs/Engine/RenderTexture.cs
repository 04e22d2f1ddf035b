// Stand-in for UnityEngine.RenderTexture: a target a camera would draw into.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public int depth;
        public bool released;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public void Release()
        {
            released = true;
        }
    }
}
