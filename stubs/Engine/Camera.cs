// Stand-in for UnityEngine.Camera: a 60 degree perspective over the 1920x1080 display. Draws nothing.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        /// <summary>
        /// Ignores the enabled state; Unity returns the first enabled MainCamera-tagged camera.
        /// </summary>
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        private float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        private float Aspect => (float)Display.main.systemWidth / Display.main.systemHeight;

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = (2f * position.x / Display.main.systemWidth - 1f) * TanHalf * Aspect;
            float y = (2f * position.y / Display.main.systemHeight - 1f) * TanHalf;
            // Starts at the camera position, whereas Unity starts the ray on the near plane.
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (local.z == 0f)
            {
                return new Vector3(0.5f, 0.5f, 0f);
            }
            return new Vector3(
                (local.x / (local.z * TanHalf * Aspect) + 1f) * 0.5f,
                (local.y / (local.z * TanHalf) + 1f) * 0.5f,
                local.z);
        }
    }
}
