// Stand-in for Unity (UnityEngine and UnityEngine.Networking), which can't be had here: a plain
// scene of GameObjects and components, a frame step, a height-field ground for Physics and audio
// clips loaded from files. Only the members that SmoothFishing and its host call. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private int _id = ++_nextId;
        internal bool _destroyed;
        public string name;

        public int GetInstanceID() => _id;

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a._destroyed;
            bool bNull = ReferenceEquals(b, null) || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => _id;

        /// <summary>The live scene objects of a type; prefabs are not in the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.Scene.ToArray())
            {
                if (go is T self) found.Add(self);
                foreach (Component c in go.Components)
                    if (c is T t && !c._destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        /// <summary>Copies a prefab with its components and their field values into the scene.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = (GameObject)(Object)original;
            GameObject copy = new GameObject(source.name + "(Clone)", true);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (Component c in source.Components)
            {
                Component clone = (Component)c.Copy();
                clone.gameObject = copy;
                copy.Components.Add(clone);
            }
            GameObject.Scene.Add(copy);
            foreach (Component c in copy.Components) c.Send("Awake");
            return (T)(Object)copy;
        }

        /// <summary>Takes the object out of the scene at once; OnDestroy runs on its components.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj._destroyed = true;
            if (obj is GameObject go)
            {
                GameObject.Scene.Remove(go);
                foreach (Component c in go.Components)
                {
                    c._destroyed = true;
                    c.Send("OnDestroy");
                }
            }
        }

        internal Object Copy()
        {
            Object copy = (Object)MemberwiseClone();
            copy._id = ++_nextId;
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        public readonly Transform transform;

        /// <summary>A new object enters the scene; a prefab stays out of it, as an asset does.</summary>
        public GameObject(string name, bool prefab = false)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            if (!prefab) Scene.Add(this);
        }

        /// <summary>Awake runs at once when the object is in the scene, as in Unity.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            Components.Add(c);
            if (Scene.Contains(this)) c.Send("Awake");
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in Components)
                if (c is T t) return t;
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Calls a message method such as Awake or Update by name, as Unity does.</summary>
        internal void Send(string message)
        {
            MethodInfo m = GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            m?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the coroutine through; a yielded request is already done.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }
    }

    public class AsyncOperation
    {
    }

    public static class Time
    {
        public static float time { get; private set; }

        /// <summary>Host side: one frame of the player loop. Update runs on every live MonoBehaviour.</summary>
        public static void Frame(float deltaTime)
        {
            time += deltaTime;
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                if (b != null) b.Send("Update");
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1f };

        /// <summary>Turns +z onto forward: a turn about y, then a tilt about x, with y up.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            double yaw = Math.Atan2(forward.x, forward.z) / 2;
            double pitch = -Math.Atan2(forward.y, Math.Sqrt(forward.x * forward.x + forward.z * forward.z)) / 2;
            float cy = (float)Math.Cos(yaw), sy = (float)Math.Sin(yaw);
            float cp = (float)Math.Cos(pitch), sp = (float)Math.Sin(pitch);
            return new Quaternion { x = cy * sp, y = sy * cp, z = -sy * sp, w = cy * cp };
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
    }

    public static class Random
    {
        private static readonly System.Random Rng = new System.Random();

        public static float value => (float)Rng.NextDouble();
        public static float Range(float min, float max) => min + (float)Rng.NextDouble() * (max - min);
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide,
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class LayerMask
    {
        private static readonly string[] Layers = { "Default", "terrain", "static_solid" };

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = Array.IndexOf(Layers, n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics
    {
        /// <summary>Host side: the ground's height at (x, z), on the "terrain" layer. null: no ground.</summary>
        public static Func<float, float, float> Ground;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            return FirstInGround(origin, direction, maxDistance, layerMask, out hitInfo.point);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 d = end - start;
            return FirstInGround(start, d, (float)Math.Sqrt(d.sqrMagnitude), layerMask, out _);
        }

        /// <summary>Walks the ray in steps of 5 cm and reports the first point at or below the ground.</summary>
        private static bool FirstInGround(Vector3 from, Vector3 direction, float distance, int layerMask, out Vector3 point)
        {
            point = default;
            if (Ground == null || (layerMask & LayerMask.GetMask("terrain")) == 0) return false;
            float length = (float)Math.Sqrt(direction.sqrMagnitude);
            Vector3 step = length > 0f ? direction * (0.05f / length) : Vector3.zero;
            for (float t = 0f; t <= distance; t += 0.05f, from += step)
            {
                float ground = Ground(from.x, from.z);
                if (from.y > ground) continue;
                point = new Vector3(from.x, ground, from.z);
                return true;
            }
            return false;
        }
    }

    public enum AudioType
    {
        UNKNOWN,
        MPEG,
        OGGVORBIS,
        WAV,
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public float spatialBlend;

        /// <summary>The stand-in's speaker: one line with the clip's name and the volume.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Console.WriteLine("[Audio] " + clip.name + " " + volumeScale.ToString("0.00", CultureInfo.InvariantCulture));
        }
    }
}

namespace UnityEngine.Networking
{
    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        internal readonly string Url;
        internal AudioType AudioType;
        internal byte[] Data;

        internal UnityWebRequest(string url)
        {
            Url = url;
        }

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        /// <summary>Reads the file behind the file:// URL at once, so the request is done when yielded.</summary>
        public AsyncOperation SendWebRequest()
        {
            try
            {
                Data = File.ReadAllBytes(new Uri(Url).LocalPath);
                result = Result.Success;
            }
            catch (Exception ex)
            {
                result = Result.ConnectionError;
                error = ex.Message;
            }
            return new AsyncOperation();
        }

        public void Dispose()
        {
            Data = null;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri) { AudioType = audioType };
        }
    }

    public static class DownloadHandlerAudioClip
    {
        /// <summary>Makes a clip named after the file; throws when the bytes are not audio of the type asked for.</summary>
        public static AudioClip GetContent(UnityWebRequest www)
        {
            byte[] d = www.Data ?? new byte[0];
            bool wav = Starts(d, 0, "RIFF") && Starts(d, 8, "WAVE");
            bool ogg = Starts(d, 0, "OggS");
            bool mpeg = Starts(d, 0, "ID3") || (d.Length > 1 && d[0] == 0xFF && (d[1] & 0xE0) == 0xE0);
            bool fits = www.AudioType == AudioType.WAV ? wav
                : www.AudioType == AudioType.OGGVORBIS ? ogg
                : www.AudioType == AudioType.MPEG ? mpeg
                : wav || ogg || mpeg;
            if (!fits) throw new InvalidDataException("Not " + www.AudioType + " audio: " + www.Url);
            return new AudioClip { name = Path.GetFileNameWithoutExtension(new Uri(www.Url).LocalPath) };
        }

        private static bool Starts(byte[] data, int offset, string tag)
        {
            if (data.Length < offset + tag.Length) return false;
            for (int i = 0; i < tag.Length; i++)
                if (data[offset + i] != tag[i]) return false;
            return true;
        }
    }
}
