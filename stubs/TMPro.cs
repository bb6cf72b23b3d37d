// Stand-in for TextMesh Pro (namespace TMPro): plain, not the vendor's code.
// Text components keep their text, colour, size and alignment (nothing is drawn); the dropdown
// and the input field keep their values and carry the events the game listens to.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center
    }

    public class TMP_Text : Behaviour
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
    }

    // UI text (on a canvas).
    public class TextMeshProUGUI : TMP_Text
    {
    }

    // Text in the world.
    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_Dropdown : Behaviour
    {
        [System.Serializable]
        public class OptionData
        {
            // For Instantiate, which copies serializable objects into new ones.
            private OptionData()
            {
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_options = new List<OptionData>();
        [SerializeField] private int m_value;
        [SerializeField] private DropdownEvent m_onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_options; }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_onValueChanged; }
        }

        // Setting a different value sends onValueChanged; setting the same value sends nothing.
        public int value
        {
            get { return m_value; }
            set
            {
                if (value == m_value)
                {
                    return;
                }
                m_value = value;
                m_onValueChanged.Invoke(m_value);
            }
        }

        public void AddOptions(List<OptionData> newOptions)
        {
            m_options.AddRange(newOptions);
        }
    }

    public class TMP_InputField : Behaviour
    {
        [System.Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        // Setting the text from code does not send onEndEdit; the host sends it after an edit.
        public string text { get; set; } = string.Empty;
        public SubmitEvent onEndEdit { get; } = new SubmitEvent();
    }
}
