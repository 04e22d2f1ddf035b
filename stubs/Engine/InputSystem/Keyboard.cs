// Stand-in for UnityEngine.InputSystem.Keyboard, fed by the player's commands.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        private readonly Dictionary<KeyCode, ButtonControl> keys = new Dictionary<KeyCode, ButtonControl>();

        public static Keyboard current { get; internal set; } = new Keyboard();

        /// <summary>
        /// This indexer takes KeyCode and makes each control on first use, whereas Unity's Keyboard
        /// is indexed by its own Key enum.
        /// </summary>
        public ButtonControl this[KeyCode key]
        {
            get
            {
                if (!keys.TryGetValue(key, out ButtonControl control))
                {
                    control = new ButtonControl();
                    keys[key] = control;
                }
                return control;
            }
        }

        public ButtonControl escapeKey => this[KeyCode.Escape];

        internal void EndFrame()
        {
            foreach (ButtonControl control in keys.Values)
            {
                control.EndFrame();
            }
        }
    }
}
