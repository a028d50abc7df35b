// Stand-in for Steamworks.NET: Callback<T>, a listener that SteamAPI.RunCallbacks calls for every callback of type T.
namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate _func;

        private Callback(DispatchDelegate func)
        {
            _func = func;
            SteamAPI.RegisterCallback(typeof(T), result => _func((T)result));
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }
    }
}
