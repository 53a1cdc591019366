// Stand-in for the Steamworks.NET plug-in: Callback<T>, a handler for a Steam reply. No Steam client runs here, so it is never called.
namespace Steamworks
{
    public class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>();
        }
    }
}
