// Stand-in for the rest of UnityEngine that the game calls: logging, application paths, JSON,
// rigidbodies, sphere-collider triggers (the only physics simulated), particle systems and audio
// (recorded, not drawn or heard), animator, layers, collisions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static bool isBatchMode => Environment.GetCommandLineArgs().Contains("-batchmode");
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }

    public class AsyncOperation { }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    /// <summary>Records that it plays; nothing is drawn.</summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public void Clear() { }
        public void Play() => isPlaying = true;
    }

    public class Animator : Component { }
    public class AudioClip : Object { }

    /// <summary>Records each clip played; no sound is made.</summary>
    public class AudioSource : Component
    {
        public List<AudioClip> played = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip) => played.Add(clip);
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Collision
    {
        public Transform transform;
    }

    public class Collider : Component { }

    /// <summary>A sphere around its object's position; its radius scales with the object.</summary>
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public bool isTrigger;
        internal float worldRadius => radius * transform.localScale.x;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        internal static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();

        static List<SphereCollider> Colliders() => Engine.Find<SphereCollider>().ToList();

        /// <summary>The colliders on the mask that a sphere of this radius meets, swept from origin along direction.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 dir = direction.normalized;
            return Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Distance(c.transform.position, origin, dir, maxDistance) <= radius + c.worldRadius)
                .Select(c => new RaycastHit { collider = c }).ToArray();
        }

        static float Distance(Vector3 point, Vector3 origin, Vector3 dir, float length)
        {
            float along = Math.Clamp(Vector3.Dot(point - origin, dir), 0, length);
            return Vector3.Distance(point, origin + dir * along);
        }

        /// <summary>After a fixed step: a collider that comes to overlap a trigger sends OnTriggerEnter to both objects, once.</summary>
        internal static void Step()
        {
            List<SphereCollider> all = Colliders();
            touching.RemoveWhere(p => !all.Contains(p.Item1) || !all.Contains(p.Item2) || !Overlap(p.Item1, p.Item2));
            foreach (SphereCollider trigger in all.Where(c => c.isTrigger).ToList())
                foreach (SphereCollider other in all.Where(c => c != trigger && c.gameObject.live && Overlap(trigger, c)).ToList())
                    if (!touching.Contains((other, trigger)) && touching.Add((trigger, other)))
                    {
                        foreach (Component c in trigger.gameObject.components.ToList())
                            Engine.Call(c, "OnTriggerEnter", other);
                        foreach (Component c in other.gameObject.components.ToList())
                            Engine.Call(c, "OnTriggerEnter", trigger);
                    }
        }

        static bool Overlap(SphereCollider a, SphereCollider b) =>
            Vector3.Distance(a.transform.position, b.transform.position) < a.worldRadius + b.worldRadius;
    }
}
