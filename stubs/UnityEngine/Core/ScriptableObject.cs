// Stand-in for the Unity engine: UnityEngine.ScriptableObject, a data asset not attached to a GameObject.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }
}
