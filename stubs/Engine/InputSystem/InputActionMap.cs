// Stand-in for UnityEngine.InputSystem.InputActionMap.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionMap
    {
        private readonly List<InputAction> actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        /// <summary>
        /// Duplicate or empty names are accepted here; the Input System throws on them.
        /// </summary>
        public InputAction AddAction(string name, InputActionType type = default, string binding = null)
        {
            InputAction action = new InputAction(name, type, binding);
            actions.Add(action);
            return action;
        }

        public void Enable()
        {
            actions.ForEach(action => action.Enable());
        }

        public void Disable()
        {
            actions.ForEach(action => action.Disable());
        }
    }
}
