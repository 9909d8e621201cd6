// Stand-in for the Unity engine's UI and events (not rebuilt), with only the members that src/
// and the start call. A Text is the stand-in's screen: each new text is written to the console.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction m_calls;

        public void AddListener(UnityAction call)
        {
            m_calls += call;
        }

        public void Invoke()
        {
            if (m_calls != null)
            {
                m_calls();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        private string m_text;

        public string text
        {
            get { return m_text; }
            set
            {
                if (value != m_text)
                {
                    Console.WriteLine("[" + gameObject.name + "] " + value);
                }
                m_text = value;
            }
        }
    }

    public class Image : Component
    {
        public float fillAmount { get; set; }
    }

    public class Button : Component
    {
        private readonly ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_onClick; }
        }

        public class ButtonClickedEvent : Events.UnityEvent
        {
        }
    }
}
