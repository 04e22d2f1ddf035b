// Stand-in for UnityEngine.InputSystem.InputAction: reads the one control it is bound to.
namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private readonly string binding;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            this.type = type;
            this.binding = binding;
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        public T ReadValue<T>() where T : struct
        {
            if (!enabled)
            {
                return default;
            }
            object value = null;
            // Only these two mouse paths resolve here, and any other binding reads as default,
            // whereas Unity resolves any control path.
            switch (binding)
            {
                case "<Mouse>/scroll": value = Mouse.current.scroll.ReadValue(); break;
                case "<Mouse>/position": value = Mouse.current.position.ReadValue(); break;
            }
            return value is T read ? read : default;
        }
    }

    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }
}
