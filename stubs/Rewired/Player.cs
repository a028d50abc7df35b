// Stand-in for Rewired: Player (controller buttons by action id), pressed from the start through Press.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public partial class Player
    {
        private static HashSet<int> s_pending = new HashSet<int>();
        private static HashSet<int> s_down = new HashSet<int>();
        private static int s_frame = -1;

        // The press is down during the first frame that reads input after it, as a button tapped between two frames.
        public static void Press(int actionId)
        {
            s_pending.Add(actionId);
        }

        public bool GetButtonDown(int actionId)
        {
            if (s_frame != Time.frameCount)
            {
                s_frame = Time.frameCount;
                s_down = s_pending;
                s_pending = new HashSet<int>();
            }

            return s_down.Contains(actionId);
        }

        public bool GetButton(int actionId)
        {
            return GetButtonDown(actionId);
        }
    }
}
