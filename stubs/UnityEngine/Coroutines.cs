// Stand-in for the engine's coroutine types (UnityEngine): Coroutine, the yield instructions, CustomYieldInstruction
// and AsyncOperation, and the scheduler that resumes coroutines in the frame loop the way the engine does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int waitFrame;
        internal bool done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A yield that the coroutine stays on while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;

        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }

        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    /// <summary>A piece of work finished in a later frame (or at once for asset loads); yield it to wait for it.</summary>
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> completedHandlers;

        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>Raised when the operation finishes; a handler added after that runs at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else completedHandlers += value;
            }
            remove { completedHandlers -= value; }
        }

        internal void Finish()
        {
            if (isDone) return;
            progress = 1f;
            isDone = true;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            if (handlers == null) return;
            try
            {
                handlers(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>The coroutine scheduler of the frame loop.</summary>
    internal static class Coroutines
    {
        enum Phase { Frame, Fixed, EndOfFrame }

        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() => running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            co.done = true;
            running.Remove(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.owner == owner) Stop(co);
            }
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(co);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Stop(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait) co.waitFor = Time.time + wait.seconds;
                else co.waitFor = current;
                co.waitFrame = Time.frameCount;
                return;
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            object w = co.waitFor;
            if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (phase != Phase.Frame || co.waitFrame >= Time.frameCount) return false;
            // A yielded boxed float also lands here and is read as a deadline in Time.time, so
            // yield return 2f waits until Time.time reaches 2; Unity instead waits one frame for
            // any yielded value it does not recognise.
            if (w is float until) return Time.time >= until;
            if (w is Coroutine other) return other.done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is CustomYieldInstruction custom) return !custom.keepWaiting;
            return true;
        }

        static void Resume(Phase phase)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (!co.done && Ready(co, phase)) Advance(co);
            }
        }

        internal static void ResumeFrame() => Resume(Phase.Frame);

        internal static void ResumeFixed() => Resume(Phase.Fixed);

        internal static void ResumeEndOfFrame() => Resume(Phase.EndOfFrame);
    }
}
