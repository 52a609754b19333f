// Stand-ins for Unity's plain components and services (UnityEngine, UnityEngine.Analytics): camera,
// audio, light, particles, trails, projector and analytics, each holding the state the game sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float fov { get { return fieldOfView; } set { fieldOfView = value; } }

        /// <summary>The active camera tagged MainCamera.</summary>
        public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera"); } }

        /// <summary>A perspective projection looking down +z from the camera, at a 16:9 aspect.</summary>
        public Vector3 WorldToViewportPoint(Vector3 point)
        {
            Vector3 d = point - transform.position;
            float halfHeight = d.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector3(0.5f + d.x / (2 * halfHeight * 16 / 9), 0.5f + d.y / (2 * halfHeight), d.z);
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool isPlaying { get; private set; }
        /// <summary>Every clip PlayOneShot was given, in order.</summary>
        public readonly List<AudioClip> oneShots = new List<AudioClip>();
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// Records the clip and ignores volumeScale, which Unity applies to the clip's volume.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1) { oneShots.Add(oneShot); }
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Ignores withChildren, with which Unity also plays child particle systems.
        /// </summary>
        public void Play(bool withChildren) { isPlaying = true; }
    }

    public class EllipsoidParticleEmitter : Component
    {
        public bool emit = true;
        public Vector3 worldVelocity;
        public int particleCount;
        public void Emit(int count) { particleCount += count; }
        public void ClearParticles() { particleCount = 0; }
    }

    public class TrailRenderer : Component
    {
        public float time;
    }

    public class Projector : Behaviour { }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        /// <summary>Every event sent, for the host to read.</summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            Debug.Log("Analytics " + customEventName + ": " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)));
            // Always returns Ok, while Unity can return other results, for instance when analytics
            // is disabled.
            return AnalyticsResult.Ok;
        }
    }
}
