// Stand-in for FMOD Studio's Unity emitter (FMODUnity.StudioEventEmitter): no sound is made; whether it
// plays and each parameter's last value are kept for the host to read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventRefAttribute : Attribute { }

    public class ParamRef
    {
        public string Name;
        public float Value;
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public string Event = "";
        public ParamRef[] Params = new ParamRef[0];
        /// <summary>The last value SetParameter gave each parameter.</summary>
        public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
        public bool IsPlaying { get; private set; }

        public void Play() { IsPlaying = true; }
        public void Stop() { IsPlaying = false; }
        public void SetParameter(string name, float value) { Parameters[name] = value; }
    }
}
