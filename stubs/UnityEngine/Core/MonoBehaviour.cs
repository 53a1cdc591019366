// Stand-in for the Unity engine: UnityEngine.MonoBehaviour (coroutines and Invoke; the loop calls its message methods).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal int m_coroutineCount;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutine(this, routine, null);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutine(this, null, routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopAllCoroutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.Invoke(this, methodName, time);
        }
    }
}
