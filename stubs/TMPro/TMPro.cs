// Stand-in for TextMesh Pro: TMP_Text, TextMeshProUGUI and TMP_InputField (they hold their text; nothing is drawn).
using System;
using UnityEngine.Events;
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
        [Serializable]
        public partial class OnChangeEvent : UnityEvent<string>
        {
        }

        [UnityEngine.SerializeField] private string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set
            {
                string newText = value ?? "";
                if (newText != m_Text)
                {
                    m_Text = newText;
                    onValueChanged.Invoke(m_Text);
                }
            }
        }
    }
}
