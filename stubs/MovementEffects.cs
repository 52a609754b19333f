// Replacement for the MovementEffects scheduler (MovementEffects.Timing), written from its callers: a
// process runs its first step at once and one step each frame after that, until it ends, across scene loads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MovementEffects
{
    public static class Timing
    {
        internal static readonly List<IEnumerator<float>> processes = new List<IEnumerator<float>>();

        public static void StartProcess(IEnumerator<float> process)
        {
            if (Host.Step(process)) processes.Add(process);
        }

        /// <summary>Called by the engine stand-in once a frame.</summary>
        internal static void Tick()
        {
            foreach (IEnumerator<float> process in processes.ToList())
                if (!Host.Step(process)) processes.Remove(process);
        }
    }
}
