// Stand-in for Steamworks.NET: SteamAPI (Init, Shutdown, RunCallbacks delivering the queued callbacks and call results).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static partial class SteamAPI
    {
        private class Pending
        {
            public ulong call;
            public Func<object> poll;
        }

        private static readonly List<Pending> s_pending = new List<Pending>();
        private static readonly List<(Type type, Action<object> dispatch)> s_callbacks = new List<(Type, Action<object>)>();
        private static readonly Dictionary<ulong, Action<object>> s_callResults = new Dictionary<ulong, Action<object>>();
        private static ulong s_nextCall = 1;

        internal static bool IsInitialized { get; private set; }

        /// <summary>
        /// Always succeeds here, whereas Steamworks.NET's Init returns false when the Steam client
        /// is not running or the app cannot be identified.
        /// </summary>
        public static bool Init()
        {
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
            s_pending.Clear();
            s_callbacks.Clear();
            s_callResults.Clear();
            SteamUserStats.Forget();
        }

        public static void RunCallbacks()
        {
            foreach (var pending in s_pending.ToArray())
            {
                var result = pending.poll();
                if (result == null)
                {
                    continue;
                }

                s_pending.Remove(pending);
                if (pending.call != 0)
                {
                    if (s_callResults.Remove(pending.call, out var dispatch))
                    {
                        dispatch(result);
                    }

                    continue;
                }

                foreach (var callback in s_callbacks.ToArray())
                {
                    if (callback.type == result.GetType())
                    {
                        callback.dispatch(result);
                    }
                }
            }
        }

        // A call result whose poll returns null is still in progress; it is polled again on the next RunCallbacks.
        internal static SteamAPICall_t QueueCallResult(Func<object> poll)
        {
            var call = s_nextCall++;
            s_pending.Add(new Pending { call = call, poll = poll });
            return new SteamAPICall_t(call);
        }

        internal static void QueueCallback(object result)
        {
            s_pending.Add(new Pending { poll = () => result });
        }

        internal static void RegisterCallback(Type type, Action<object> dispatch)
        {
            s_callbacks.Add((type, dispatch));
        }

        internal static void SetCallResult(ulong previousCall, ulong call, Action<object> dispatch)
        {
            s_callResults.Remove(previousCall);
            s_callResults[call] = dispatch;
        }
    }
}
