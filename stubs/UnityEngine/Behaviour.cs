// Stand-in for the engine's Behaviour, MonoBehaviour and coroutine API (UnityEngine), for running
// the game's scripts outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            // Setting enabled to false sends no OnDisable in this stub, unlike Unity, which calls
            // OnDisable when an enabled behaviour is disabled; only the switch back to true sends
            // a message here.
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (value && (object)mb != null && mb.awakened && gameObject.Running) Host.Send(mb, "OnEnable");
            }
        }

        internal override void CopyFrom(Component original, Dictionary<Object, Object> map)
        {
            enabledValue = ((Behaviour)original).enabledValue;
            base.CopyFrom(original, map);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awakened;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Host.FindMethod(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, null), methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.Running)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine, methodName);
            Host.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Host.coroutines.ToArray())
                if (ReferenceEquals(co.owner, this) && co.routine == routine) co.Stop();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in Host.coroutines.ToArray())
                if (ReferenceEquals(co.owner, this) && co.methodName == methodName) co.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in Host.coroutines.ToArray())
                if (ReferenceEquals(co.owner, this)) co.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            Host.invokes.Add(new Host.PendingInvoke { owner = this, method = methodName, due = Host.time + time });
        }

        public void CancelInvoke()
        {
            Host.invokes.RemoveAll(i => ReferenceEquals(i.owner, this));
        }

        public void CancelInvoke(string methodName)
        {
            Host.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.method == methodName);
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, Frame, Time, EndOfFrame, Other }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done;
        internal Wait wait;
        internal int frame;      // Frame, EndOfFrame: the frame to resume in
        internal double until;   // Time: the scaled time to resume at

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }

        internal void Stop()
        {
            done = true;
            Host.coroutines.Remove(this);
        }

        // Runs the body up to its next yield and records what it waits for.
        internal void Step()
        {
            while (!done)
            {
                wait = Wait.None;
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (done) return;
                if (!more)
                {
                    Finish();
                    return;
                }
                object current = routine.Current;
                Coroutine inner = current as Coroutine;
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    inner = new Coroutine(owner, nested, null);
                    Host.coroutines.Add(inner);
                    inner.Step();
                }
                if (inner != null)
                {
                    if (inner.done) continue;
                    inner.waiters.Add(this);
                    wait = Wait.Other;
                }
                else if (current is WaitForSeconds)
                {
                    wait = Wait.Time;
                    until = Host.time + ((WaitForSeconds)current).seconds;
                    frame = Time.frameCount + 1;
                }
                else if (current is WaitForEndOfFrame)
                {
                    wait = Wait.EndOfFrame;
                    frame = Host.inFrame && !Host.pastEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                }
                else
                {
                    wait = Wait.Frame;
                    frame = Time.frameCount + 1;
                }
                return;
            }
        }

        void Finish()
        {
            done = true;
            Host.coroutines.Remove(this);
            foreach (Coroutine w in waiters)
                if (!w.done) w.Step();
        }

        internal bool Due(bool endOfFrame)
        {
            if (done) return false;
            if (endOfFrame) return wait == Wait.EndOfFrame && frame <= Time.frameCount;
            if (wait == Wait.Frame) return frame <= Time.frameCount;
            return wait == Wait.Time && frame <= Time.frameCount && Host.time + 1e-6 >= until;
        }
    }
}
