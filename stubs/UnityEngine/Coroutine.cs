// Stand-in for the Unity engine: coroutines and the things they yield.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { Frame, Seconds, EndOfFrame, Www, Child }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal bool done;
        Wait wait;
        int waitFrame;
        float until;
        WWW www;
        Coroutine child;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }

        internal bool AtEndOfFrame => !done && wait == Wait.EndOfFrame;

        internal bool Ready()
        {
            if (done || wait == Wait.EndOfFrame || Time.frameCount <= waitFrame) return false;
            switch (wait)
            {
                case Wait.Seconds: return Time.time + 1e-4f >= until;
                case Wait.Www: return www.isDone;
                case Wait.Child: return child.done;
                default: return true;
            }
        }

        // Runs the routine to its next yield.
        internal void Advance()
        {
            if (done) return;
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (done) return;
            if (!more) { Stop(); return; }
            waitFrame = Time.frameCount;
            wait = Wait.Frame;
            switch (routine.Current)
            {
                case WaitForSeconds s: wait = Wait.Seconds; until = Time.time + s.seconds; break;
                case WaitForEndOfFrame _: wait = Wait.EndOfFrame; break;
                case WWW w: wait = Wait.Www; www = w; break;
                case Coroutine c: wait = Wait.Child; child = c; break;
                case IEnumerator e:
                    child = owner.StartCoroutine(e);
                    if (child != null) wait = Wait.Child;
                    break;
            }
        }

        internal void Stop()
        {
            done = true;
            Engine.coroutines.Remove(this);
        }
    }
}
