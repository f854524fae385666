// Stand-in for Unity's coroutines and yield instructions: not Unity itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitUntil
	{
		internal readonly Func<bool> Predicate;

		public WaitUntil(Func<bool> predicate)
		{
			Predicate = predicate;
		}
	}

	/// <summary>
	/// Runs an IEnumerator across frames: at once up to its first yield, then on from where the
	/// yielded instruction lets it. A nested IEnumerator runs to its end before the outer goes on.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		private static readonly List<Coroutine> Running = new List<Coroutine>();

		private readonly MonoBehaviour _owner;
		private readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();
		private Func<bool> _ready;
		private bool _atEndOfFrame;
		private bool _done;

		private Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			_routines.Push(routine);
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var coroutine = new Coroutine(owner, routine);
			Running.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine coroutine in Running.Where(c => c._owner == owner).ToArray())
			{
				coroutine.Stop();
			}
		}

		/// <summary>
		/// Resumes the coroutines whose wait is over: those waiting for the end of the frame, or
		/// the others, each in its own phase of the frame.
		/// </summary>
		internal static void Resume(bool endOfFrame)
		{
			foreach (Coroutine coroutine in Running.ToArray())
			{
				if (!coroutine._done && coroutine._atEndOfFrame == endOfFrame && coroutine._ready())
				{
					coroutine.Step();
				}
			}
		}

		internal void Stop()
		{
			_done = true;
			Running.Remove(this);
		}

		private void Step()
		{
			while (!_done && _routines.Count > 0)
			{
				IEnumerator routine = _routines.Peek();
				bool next;
				try
				{
					next = routine.MoveNext();
				}
				catch (Exception exception)
				{
					// As in Unity, an exception is logged and ends the coroutine.
					Debug.LogException(exception);
					break;
				}
				if (!next)
				{
					_routines.Pop();
					continue;
				}
				int frame = Time.frameCount;
				_atEndOfFrame = false;
				switch (routine.Current)
				{
					case IEnumerator nested:
						_routines.Push(nested);
						continue;
					case WaitForSeconds wait:
						float time = Time.time + wait.Seconds;
						_ready = () => Time.time >= time;
						break;
					case WaitForEndOfFrame _:
						_atEndOfFrame = true;
						_ready = () => true;
						break;
					case WaitUntil wait:
						_ready = wait.Predicate;
						break;
					case Coroutine other:
						_ready = () => other._done;
						break;
					default:
						_ready = () => Time.frameCount > frame;
						break;
				}
				return;
			}
			Stop();
		}
	}
}
