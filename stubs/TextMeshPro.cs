// A plain stand-in for Unity's TextMeshPro package (TMPro) so these scripts run here: the members
// the game calls.
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public int value;
    }

    public class TMP_InputField : MonoBehaviour
    {
        private string content = "";
        public UnityEvent<string> onValueChanged = new();

        // Setting a different text raises onValueChanged, as typing does.
        public string text
        {
            get => content;
            set
            {
                if (content != value)
                {
                    content = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}
