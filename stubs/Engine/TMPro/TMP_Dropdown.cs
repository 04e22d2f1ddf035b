// Stand-in for TMPro.TMP_Dropdown: the selected index, set by the player's `select` command.
using UnityEngine;

namespace TMPro
{
    public class TMP_Dropdown : Behaviour
    {
        public int value;
    }
}
