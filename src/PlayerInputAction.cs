/*
 * The shape of the class that the Input System generates from the project's input actions: one
 * map, Player, with the MouseWheel value action bound to the mouse scroll.
 */
using UnityEngine.InputSystem;

public class PlayerInputAction
{
    private readonly InputActionMap m_Player;
    private readonly InputAction m_Player_MouseWheel;

    public PlayerInputAction()
    {
        m_Player = new InputActionMap("Player");
        m_Player_MouseWheel = m_Player.AddAction("MouseWheel", InputActionType.Value, "<Mouse>/scroll");
    }

    public PlayerActions Player => new PlayerActions(this);

    public void Enable()
    {
        m_Player.Enable();
    }

    public void Disable()
    {
        m_Player.Disable();
    }

    public struct PlayerActions
    {
        private readonly PlayerInputAction m_Wrapper;

        public PlayerActions(PlayerInputAction wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction MouseWheel => m_Wrapper.m_Player_MouseWheel;
    }
}
