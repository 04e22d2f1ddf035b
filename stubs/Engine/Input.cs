// Stand-in for UnityEngine.Input: the mouse position and held keys, read from the Input System devices.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return InputSystem.Mouse.current.position.ReadValue(); }
        }

        public static bool GetKey(KeyCode key)
        {
            return InputSystem.Keyboard.current[key].isPressed;
        }
    }
}
