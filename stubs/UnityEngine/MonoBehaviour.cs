// Stand-in for UnityEngine.MonoBehaviour (Unity 4 API): coroutines (yield null, WaitForSeconds, nested IEnumerators), Invoke.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal object waitingFor;
        internal float resumeTime;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        // Runs the routine until it yields something to wait for; false once it has ended.
        internal bool Advance()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (System.Exception ex) { Debug.LogException(ex); stack.Clear(); break; }
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingFor = y;
                if (y is WaitForSeconds w) resumeTime = Time.time + w.seconds;
                return true;
            }
            finished = true;
            return false;
        }

        // True when what the routine waits for lets it go on in this phase of the frame.
        internal bool Ready(string phase)
        {
            switch (waitingFor)
            {
                case null: return phase == "Update";
                case WaitForSeconds _: return phase == "Update" && Time.time >= resumeTime;
                case WaitForFixedUpdate _: return phase == "FixedUpdate";
                case WaitForEndOfFrame _: return phase == "EndOfFrame";
                case Coroutine other: return phase == "Update" && other.finished;
                case WWW www: return phase == "Update" && www.isDone;
                default: return phase == "Update";
            }
        }
    }

    /// <summary>
    /// Unlike Unity's MonoBehaviour, this stub has no StartCoroutine by method name, no
    /// StopCoroutine, no IsInvoking and no CancelInvoke without arguments.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<KeyValuePair<string, float[]>> invokes = new List<KeyValuePair<string, float[]>>();
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            if (!co.Advance()) coroutines.Remove(co);
            return co;
        }

        public void StopAllCoroutines() { coroutines.Clear(); }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(new KeyValuePair<string, float[]>(methodName, new[] { Time.time + time, repeatRate }));
        }

        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.Key == methodName); }

        internal void RunCoroutines(string phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (destroyed || !coroutines.Contains(co) || !co.Ready(phase)) continue;
                if (!co.Advance()) coroutines.Remove(co);
            }
        }

        internal void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (destroyed || Time.time < inv.Value[0] || !invokes.Contains(inv)) continue;
                if (inv.Value[1] > 0) inv.Value[0] += inv.Value[1]; else invokes.Remove(inv);
                Engine.CallMessage(this, inv.Key, null);
            }
        }
    }
}
