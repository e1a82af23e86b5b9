// Stand-in for Unity's UI, events, event triggers and scene loading as src/ calls them: values and callbacks, no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		protected List<Delegate> listeners = new List<Delegate>();
		/// <summary>How many listeners are attached (the host marks a button with none).</summary>
		public int listenerCount { get { return listeners.Count; } }
		public void RemoveAllListeners() { listeners.Clear(); }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		/// <summary>Builds the named scene; set by the host, which plays Unity's part.</summary>
		public static Action<string> builder;
		internal static string activeScene;

		/// <summary>The scene loads at the start of the next frame, as in Unity.</summary>
		public static void LoadScene(string sceneName) { EngineLoop.pendingScene = sceneName; }
		public static Scene GetActiveScene() { return new Scene { name = activeScene }; }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor, disabledColor;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		public Image image;
		public ColorBlock colors;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		float _value;
		/// <summary>
		/// The range is fixed to 0..1 and no change event fires, whereas Unity clamps to
		/// minValue..maxValue and raises onValueChanged.
		/// </summary>
		public float value { get { return _value; } set { _value = Mathf.Max(0f, Mathf.Min(1f, value)); } }
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool _isOn = true;
		public bool isOn { get { return _isOn; } set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
	}

	public class Dropdown : Selectable
	{
		public class DropdownEvent : UnityEvent<int> { }
		public class OptionData
		{
			public string text;
			public OptionData(string text) { this.text = text; }
		}
		public DropdownEvent onValueChanged = new DropdownEvent();
		public List<OptionData> options = new List<OptionData>();
		int _value;
		/// <summary>
		/// The value is not clamped to the options, whereas Unity clamps it to the option indices
		/// and ignores it when there are no options.
		/// </summary>
		public int value { get { return _value; } set { if (_value == value) return; _value = value; onValueChanged.Invoke(value); } }
		public void Hide() { }
	}

	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;
		public void StopMovement() { }
	}
}
