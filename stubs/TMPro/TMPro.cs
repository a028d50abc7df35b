// Stand-in for TextMesh Pro: TMP_Text, TextMeshProUGUI and TMP_InputField (they hold their text; nothing is drawn).
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        [UnityEngine.SerializeField] private string m_text = "";

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }

    public partial class TMP_InputField : UnityEngine.EventSystems.UIBehaviour
    {
        [UnityEngine.SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
