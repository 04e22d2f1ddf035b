// Stand-in for UnityEngine.InputSystem.Mouse, fed by the player's commands.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        /// <summary>
        /// This starts non-null here, whereas Unity gives null when no mouse exists.
        /// </summary>
        public static Mouse current { get; internal set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();

        internal void EndFrame()
        {
            leftButton.EndFrame();
            rightButton.EndFrame();
            scroll.value = Vector2.zero;
        }
    }
}
