// Stand-in for the Unity engine: UI (Graphic, Image, RawImage, Text, Button, Canvas), UnityEvent and pointer events; values are held, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract partial class UnityEventBase
    {
        [NonSerialized] private protected List<Delegate> _listeners = new List<Delegate>();

    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => (_listeners ??= new List<Delegate>()).Add(call);

        /// <summary>
        /// Only listeners added with AddListener run here, unlike Unity, which also calls the
        /// persistent listeners stored in the event's serialized data.
        /// </summary>
        public void Invoke()
        {
            foreach (Delegate listener in (_listeners ?? new List<Delegate>()).ToArray())
            {
                ((UnityAction)listener)();
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public partial class PointerEventData
    {
    }

    public abstract partial class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public partial class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
    }

    public partial class Button : UIBehaviour, IPointerClickHandler
    {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Only isActiveAndEnabled gates the click here, while Unity's Button also ignores
            // non-left buttons and does nothing when not interactable.
            if (isActiveAndEnabled)
            {
                m_OnClick.Invoke();
            }
        }
    }
}
