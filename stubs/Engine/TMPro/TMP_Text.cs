// Stand-in for TMPro.TMP_Text: a text that the player's `scene` shows.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        [SerializeField] private string shown = "";

        public string text
        {
            get { return shown; }
            set { shown = value ?? ""; }
        }
    }
}
