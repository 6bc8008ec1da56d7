// A plain stand-in for Unity's UI package (UnityEngine.UI) so these scripts run here: the members
// the game calls.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new();
        public bool interactable = true;
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture;
    }
}
