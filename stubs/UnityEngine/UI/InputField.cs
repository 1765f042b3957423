// Stand-in for the Unity engine's InputField (UnityEngine.UI): holds its text and takes typed characters from the
// keyboard events it is given, through onValidateInput and up to characterLimit (0 for none). No caret or selection.
namespace UnityEngine
{
    public partial class Event
    {
        /// <summary>The character typed, for a KeyDown event.</summary>
        public char character { get; set; }
    }
}

namespace UnityEngine.UI
{
    public partial class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private int m_CharacterLimit;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = value; }
        }

        public OnValidateInput onValidateInput { get; set; }

        /// <summary>Handles a keyboard event as the focused field does: a typed character is appended.</summary>
        public void ProcessEvent(Event e)
        {
            if (e.type == EventType.KeyDown && e.character != '\0')
            {
                Append(e.character);
            }
        }

        protected virtual void Append(char input)
        {
            if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit)
            {
                return;
            }

            if (onValidateInput != null)
            {
                input = onValidateInput(m_Text, m_Text.Length, input);
            }

            if (input != '\0')
            {
                m_Text += input;
            }
        }
    }
}
