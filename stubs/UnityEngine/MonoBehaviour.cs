// Stand-in for Unity's UnityEngine.MonoBehaviour and coroutines (engine not rebuilt): StartCoroutine runs the
// routine's first step at once and the player loop (UnityHost) resumes it per the yielded instruction.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only this IEnumerator overload of StopCoroutine is given here, and StartCoroutine takes only
	/// an IEnumerator; Unity's MonoBehaviour also has StopCoroutine(Coroutine) and string forms of
	/// both.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, isOn;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (go == null || !go.Live || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			coroutines.Add(c);
			UnityHost.coroutines.Add(c);
			c.Advance();
			return c;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.ToArray()) if (c.root == routine) c.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray()) c.Stop();
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Done }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		Wait wait;
		int mark;
		float until;
		object waitOn;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			root = routine;
			stack.Push(routine);
		}

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
		}

		internal bool Ready(UnityHost.Phase phase)
		{
			switch (wait)
			{
				case Wait.Frame: return phase == UnityHost.Phase.Update && Time.frameCount > mark;
				case Wait.Seconds: return phase == UnityHost.Phase.Update && Time.frameCount > mark && Time.time >= until;
				case Wait.Fixed: return phase == UnityHost.Phase.Fixed && UnityHost.fixedSteps > mark;
				case Wait.EndOfFrame: return phase == UnityHost.Phase.EndOfFrame;
				default: return phase == UnityHost.Phase.Update && UnityHost.IsDone(waitOn);
			}
		}

		// Runs the routine until it yields something that has to be waited for, or ends.
		internal void Advance()
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (System.Exception e)
				{
					UnityHost.LogException(e);
					Stop();
					return;
				}
				if (done) return;
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0)
					{
						Stop();
						// A routine waiting on this one goes on at once, as in Unity.
						foreach (Coroutine w in UnityHost.coroutines.ToArray())
							if (!w.done && w.wait == Wait.Done && w.waitOn == this) w.Advance();
						return;
					}
					continue;
				}
				object y = top.Current;
				mark = Time.frameCount;
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				if (y is Coroutine c && c.done) continue;
				if (y is WaitForSeconds ws) { wait = Wait.Seconds; until = Time.time + ws.seconds; }
				else if (y is WaitForFixedUpdate) { wait = Wait.Fixed; mark = UnityHost.fixedSteps; }
				else if (y is WaitForEndOfFrame) wait = Wait.EndOfFrame;
				else if (y is Coroutine || y is WWW || y is AsyncOperation) { wait = Wait.Done; waitOn = y; }
				else wait = Wait.Frame;
				return;
			}
		}
	}
}
