// The stand-in's host side, not Unity's API: what the engine's player loop, input and renderer do
// for the scene, driven by the examples and the tests.
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace UnityHost
{
	public static class Host
	{
		/// <summary>
		/// Runs one frame: Start for the behaviours that became active, Update, the coroutines,
		/// those waiting for the end of the frame, then the pending destructions.
		/// </summary>
		public static void Frame(float deltaTime)
		{
			Time.frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;

			Behaviour[] toStart;
			while ((toStart = Behaviours.Where(b => b.Live && !b.Started).ToArray()).Length > 0)
			{
				foreach (Behaviour behaviour in toStart)
				{
					behaviour.Started = true;
					behaviour.Call("Start");
				}
			}
			foreach (Behaviour behaviour in Behaviours.ToArray())
			{
				if (behaviour.Live && behaviour.Started)
				{
					behaviour.Call("Update");
				}
			}
			Coroutine.Resume(false);
			Coroutine.Resume(true);
			GameObject.DestroyPending();
		}

		public static void Pointer(float x, float y)
		{
			Input.mousePosition = new Vector3(x, y, 0);
		}

		/// <summary>
		/// 0 is the left mouse button, 1 the right one.
		/// </summary>
		public static void MouseButton(int button, bool down)
		{
			Input.Buttons[button] = down;
		}

		public static void Focus(bool hasFocus)
		{
			foreach (Behaviour behaviour in Behaviours.Where(b => b.Live).ToArray())
			{
				behaviour.Call("OnApplicationFocus", hasFocus);
			}
		}

		/// <summary>
		/// Clicks the button on the active object of that name; false when there is no such
		/// button or it is disabled.
		/// </summary>
		public static bool Click(string name)
		{
			Button button = GameObject.All.Where(o => o.name == name && o.activeInHierarchy)
								   .Select(o => o.GetComponent<Button>())
								   .FirstOrDefault(b => b != null && b.enabled);
			button?.onClick.Invoke();
			return button != null;
		}

		/// <summary>
		/// The screen as text: a line for each active object, indented under its parent, with what
		/// it shows.
		/// </summary>
		public static string Screen()
		{
			var screen = new StringBuilder();
			foreach (GameObject root in GameObject.All.Where(o => o.transform.parent == null && o.activeSelf))
			{
				Print(screen, root, 0);
			}
			screen.Append("system cursor: ").AppendLine(UnityEngine.Cursor.visible ? "shown" : "hidden");
			return screen.ToString();
		}

		private static Behaviour[] Behaviours => GameObject.All.SelectMany(o => o.Components).OfType<Behaviour>().ToArray();

		private static void Print(StringBuilder screen, GameObject gameObject, int depth)
		{
			screen.Append(' ', depth * 2).Append(gameObject.name);
			var rectTransform = (RectTransform) gameObject.transform;
			foreach (Component component in gameObject.Components)
			{
				switch (component)
				{
					case Text text:
						screen.Append(" \"").Append(text.text).Append('"');
						break;
					case Image image when image.enabled:
						screen.Append(" [image").Append(image.sprite == null ? "" : " " + image.sprite.name)
							  .Append(image.fillAmount < 1 ? string.Format(CultureInfo.InvariantCulture, " fill {0:0.##}", image.fillAmount) : "")
							  .Append(']');
						break;
					case Button button:
						screen.Append(button.enabled ? " [button]" : " [button disabled]");
						break;
					case ParticleSystem particles:
						screen.Append(" particles played ").Append(particles.Played);
						break;
					case AudioSource audio:
						screen.Append(audio.enabled ? " music on" : " music off");
						break;
				}
			}
			if (rectTransform.anchoredPosition.x != 0 || rectTransform.anchoredPosition.y != 0)
			{
				screen.Append(" at ").Append(rectTransform.anchoredPosition);
			}
			if (rectTransform.position.x != 0 || rectTransform.position.y != 0)
			{
				screen.Append(" position ").Append(rectTransform.position);
			}
			if (rectTransform.sizeDelta.x != 0)
			{
				screen.Append(" width ").Append(rectTransform.sizeDelta.x.ToString(CultureInfo.InvariantCulture));
			}
			screen.AppendLine();
			foreach (Transform child in rectTransform.Children.Where(c => c.gameObject.activeSelf))
			{
				Print(screen, child.gameObject, depth + 1);
			}
		}
	}
}
