// Stands in for the Unity engine's UI: UnityEngine.UI (Graphic, Text, Image, RawImage, ScrollRect),
// UnityEngine.EventSystems (pointer data and handler interfaces) and UnityEngine.Events (UnityEvent<T0>).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        private Color m_color = new Color(1f, 1f, 1f, 1f);

        public virtual Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }
    }

    public class Text : Graphic
    {
        private string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }

    public class Image : Graphic
    {
        private Sprite m_sprite;

        public Sprite sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }
    }

    public class RawImage : Graphic
    {
        private Texture m_texture;

        public Texture texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }
    }

    // No scrolling is simulated; the stand-in counts the drag calls it receives.
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        internal int m_beginDragCount;
        internal int m_dragCount;
        internal int m_endDragCount;
        internal int m_scrollCount;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            m_beginDragCount++;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            m_dragCount++;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            m_endDragCount++;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            m_scrollCount++;
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Empty here, with a parameterless constructor; Unity's takes an EventSystem and carries
    /// pointer position, button and deltas.
    /// </summary>
    public class PointerEventData
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Only AddListener and Invoke exist here; Unity's can also remove listeners.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0>
    {
        private List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            UnityAction<T0>[] listeners = m_listeners.ToArray();
            for (int i = 0; i < listeners.Length; i++)
            {
                listeners[i](arg0);
            }
        }
    }
}
