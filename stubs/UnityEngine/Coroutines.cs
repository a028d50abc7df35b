// Stand-in for the Unity engine: coroutine handles and yield instructions (stepped by EngineLoop).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        /// <summary>
        /// Unlike Unity, where a Coroutine exposes no state, this stub keeps the owner, the
        /// iterator stack and the wait condition on the handle for EngineLoop to step.
        /// </summary>
        internal MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _waitingOn;
        internal int _yieldFrame;
        internal float _resumeAt;
        internal bool _done;
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed partial class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _waitUntil = -1;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (_waitUntil < 0)
                {
                    _waitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < _waitUntil;
                if (!wait)
                {
                    _waitUntil = -1;
                }
                return wait;
            }
        }

        public override void Reset() => _waitUntil = -1;
    }

    public partial class AsyncOperation : YieldInstruction
    {
        private bool _isDone;

        public bool isDone => _isDone;

        internal void Complete() => _isDone = true;
    }
}
