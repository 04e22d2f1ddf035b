// Stand-in for UnityEngine.InputSystem.Controls.ButtonControl: a button's state this frame.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        public bool IsPressed()
        {
            return isPressed;
        }

        internal void Set(bool pressed)
        {
            if (pressed && !isPressed)
            {
                wasPressedThisFrame = true;
            }
            else if (!pressed && isPressed)
            {
                wasReleasedThisFrame = true;
            }
            isPressed = pressed;
        }

        internal void EndFrame()
        {
            wasPressedThisFrame = false;
            wasReleasedThisFrame = false;
        }
    }
}
