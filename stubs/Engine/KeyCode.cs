// Stand-in for UnityEngine.KeyCode: the keys the player can type.
namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Escape,
        Return,
        Space,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow
    }
}
