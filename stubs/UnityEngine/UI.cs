// Stand-in for Unity's UI components (UnityEngine.UI) and events (UnityEngine.Events): not Unity
// itself.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => _listeners.Add(call);

		public void RemoveAllListeners() => _listeners.Clear();

		public void Invoke()
		{
			foreach (UnityAction listener in _listeners.ToArray())
			{
				listener();
			}
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text { get; set; } = string.Empty;

		public Color color { get; set; } = new Color(1, 1, 1, 1);
	}

	public class Image : Behaviour
	{
		public Sprite sprite { get; set; }

		public float fillAmount { get; set; } = 1;
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
	}

	/// <summary>
	/// The host clicks it by its object's name, while it is active and enabled.
	/// </summary>
	public class Button : Behaviour
	{
		public UnityEvent onClick { get; set; } = new UnityEvent();

		public SpriteState spriteState { get; set; }
	}
}
