// Stand-in for Steamworks.NET: CallResult<T>, the handler of one pending asynchronous call, called from SteamAPI.RunCallbacks.
namespace Steamworks
{
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate _func;
        private ulong _call;

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T> { _func = func };
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
            {
                _func = func;
            }

            // bIOFailure is always false here; Steamworks.NET passes true when the call failed on
            // I/O.
            SteamAPI.SetCallResult(_call, hAPICall.m_SteamAPICall, result => _func?.Invoke((T)result, false));
            _call = hAPICall.m_SteamAPICall;
        }
    }
}
