// Stand-in for UnityEngine.EventSystems.EventSystem: the selected UI object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        private void OnEnable()
        {
            current = this;
        }

        /// <summary>
        /// Ignored here; Unity selects the object.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
        }
    }
}
