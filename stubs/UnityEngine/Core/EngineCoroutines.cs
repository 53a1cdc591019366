// Stand-in for the Unity engine's player loop: coroutine scheduling and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        const int WaitNextFrame = 0;
        const int WaitTime = 1;
        const int WaitEndOfFrame = 2;
        const int WaitFixed = 3;
        const int WaitCustom = 4;
        const int WaitChild = 5;

        struct PendingInvoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
        }

        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
        static long s_yieldSeq;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            return Begin(owner, routine);
        }

        static Coroutine Begin(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { m_owner = owner, m_routine = routine };
            owner.m_coroutineCount++;
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        // Runs one step of the coroutine and records what it waits for.
        static void Advance(Coroutine c)
        {
            if (c.m_done)
            {
                return;
            }
            bool more;
            try
            {
                more = c.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.m_done)
            {
                return;
            }
            if (!more)
            {
                Finish(c);
                return;
            }
            object y = c.m_routine.Current;
            c.m_yieldFrame = Time.s_frameCount;
            c.m_yieldSeq = ++s_yieldSeq;
            c.m_waitingOn = null;
            c.m_custom = null;
            c.m_waitKind = WaitNextFrame;
            if (y is WaitForSeconds)
            {
                c.m_waitKind = WaitTime;
                c.m_waitUntil = Time.s_time + ((WaitForSeconds)y).m_Seconds;
            }
            else if (y is WaitForEndOfFrame)
            {
                c.m_waitKind = WaitEndOfFrame;
            }
            else if (y is WaitForFixedUpdate)
            {
                c.m_waitKind = WaitFixed;
            }
            else if (y is Coroutine)
            {
                Coroutine other = (Coroutine)y;
                if (!other.m_done)
                {
                    c.m_waitKind = WaitChild;
                    c.m_waitingOn = other;
                }
            }
            else if (y is CustomYieldInstruction)
            {
                CustomYieldInstruction custom = (CustomYieldInstruction)y;
                if (custom.keepWaiting)
                {
                    c.m_waitKind = WaitCustom;
                    c.m_custom = custom;
                }
            }
            else if (y is IEnumerator)
            {
                Coroutine child = Begin(c.m_owner, (IEnumerator)y);
                c.m_nestedChild = child;
                if (!child.m_done)
                {
                    c.m_waitKind = WaitChild;
                    c.m_waitingOn = child;
                }
            }
        }

        // A coroutine that ran to its end resumes the ones waiting for it at once.
        static void Finish(Coroutine c)
        {
            c.m_done = true;
            c.m_owner.m_coroutineCount--;
            foreach (Coroutine w in s_coroutines.ToArray())
            {
                if (!w.m_done && w.m_waitKind == WaitChild && ReferenceEquals(w.m_waitingOn, c))
                {
                    Advance(w);
                }
            }
        }

        static void Stop(Coroutine c)
        {
            if (c.m_done)
            {
                return;
            }
            c.m_done = true;
            c.m_owner.m_coroutineCount--;
            if (c.m_nestedChild != null)
            {
                Stop(c.m_nestedChild);
            }
        }

        static void RunCoroutines(int phase)
        {
            long seqAtStart = s_yieldSeq;
            int frame = Time.s_frameCount;
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done)
                {
                    continue;
                }
                if (c.m_owner.m_destroyed || !c.m_owner.m_gameObject.activeInHierarchy)
                {
                    Stop(c);
                    continue;
                }
                bool resume = false;
                switch (c.m_waitKind)
                {
                    case WaitNextFrame:
                        resume = phase == WaitNextFrame && c.m_yieldFrame < frame;
                        break;
                    case WaitTime:
                        resume = phase == WaitNextFrame && c.m_yieldFrame < frame && Time.s_time + 1e-5 >= c.m_waitUntil;
                        break;
                    case WaitCustom:
                        resume = phase == WaitNextFrame && c.m_yieldFrame < frame && !c.m_custom.keepWaiting;
                        break;
                    case WaitEndOfFrame:
                        resume = phase == WaitEndOfFrame && c.m_yieldSeq <= seqAtStart;
                        break;
                    case WaitFixed:
                        resume = phase == WaitFixed && c.m_yieldSeq <= seqAtStart;
                        break;
                }
                if (resume)
                {
                    Advance(c);
                }
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine, Coroutine handle)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (!c.m_done && ReferenceEquals(c.m_owner, owner) && (handle != null ? ReferenceEquals(c, handle) : routine != null && ReferenceEquals(c.m_routine, routine)))
                {
                    Stop(c);
                }
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            if (owner.m_coroutineCount <= 0)
            {
                return;
            }
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (!c.m_done && ReferenceEquals(c.m_owner, owner))
                {
                    Stop(c);
                }
            }
        }

        // Invoke

        internal static void Invoke(MonoBehaviour owner, string methodName, float time)
        {
            s_invokes.Add(new PendingInvoke { Owner = owner, Method = methodName, Due = Time.s_time + time });
        }

        static void RunInvokes()
        {
            List<PendingInvoke> due = new List<PendingInvoke>();
            s_invokes.RemoveAll(p =>
            {
                if (p.Owner.m_destroyed)
                {
                    return true;
                }
                if (p.Due <= Time.s_time + 1e-6)
                {
                    due.Add(p);
                    return true;
                }
                return false;
            });
            foreach (PendingInvoke p in due)
            {
                if (p.Owner.m_destroyed)
                {
                    continue;
                }
                MethodInfo target = null;
                foreach (MethodInfo mi in MethodsNamed(p.Owner.GetType(), p.Method))
                {
                    if (mi.GetParameters().Length == 0)
                    {
                        target = mi;
                        break;
                    }
                }
                if (target == null)
                {
                    Debug.LogError("Trying to Invoke method: " + p.Owner.GetType().Name + "." + p.Method + " couldn't be called.");
                    continue;
                }
                Call(p.Owner, target);
            }
        }
    }
}
