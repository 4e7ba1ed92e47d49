// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems; engine not rebuilt):
// text and input fields keep their text (an input field activated by a tap takes it from the keyboard it opens),
// events call their listeners, sizes are plain estimates.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => listeners.Add(call);
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; } = new EventSystem();
		public bool alreadySelecting { get; internal set; }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public struct TextGenerationSettings { }

	public class TextGenerator
	{
		// About 8 pixels a character.
		public float GetPreferredWidth(string str, TextGenerationSettings settings) => (str ?? "").Length * 8f;
	}

	public class Text : MonoBehaviour
	{
		public string text { get; set; } = "";
		public TextGenerator cachedTextGenerator { get; } = new TextGenerator();
		public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings();
		public void CalculateLayoutInputHorizontal() { }
		// About 16 pixels a line.
		public float preferredHeight => (text.Split('\n').Length) * 16f;
	}

	public class InputField : MonoBehaviour
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }
		protected TouchScreenKeyboard m_Keyboard;
		public string text { get; set; } = "";
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChange { get; set; } = new OnChangeEvent();

		public void ActivateInputField() => m_Keyboard = TouchScreenKeyboard.Open(text);

		// What is typed changes the text; the keyboard's closing ends the edit.
		void LateUpdate()
		{
			if (m_Keyboard == null) return;
			if (m_Keyboard.text != text) onValueChange.Invoke(text = m_Keyboard.text);
			if (!m_Keyboard.done) return;
			m_Keyboard = null;
			onEndEdit.Invoke(text);
		}
	}
}
