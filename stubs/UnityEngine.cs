// Stand-in for the Unity engine (UnityEngine, UnityEngine.AI, UnityEngine.UI): its math, the clock that
// the host's frame loop sets, objects with instance ids, a transform tree holding components, UI text, and
// a navigation mesh over flat open ground.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public static class Mathf {
        /// <summary>Halves round to even, as in Unity.</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Abs(float f) => Math.Abs(f);
    }

    /// <summary>Set by the host's frame loop.</summary>
    public static class Time {
        public static float unscaledTime { get; set; }
        public static float deltaTime { get; set; }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>Turns z degrees about the z axis, then x about the x axis, then y about the y axis.</summary>
        public static Quaternion Euler(float x, float y, float z)
            => Multiply(Multiply(Axis(y, 0f, 1f, 0f), Axis(x, 1f, 0f, 0f)), Axis(z, 0f, 0f, 1f));

        private static Quaternion Axis(float degrees, float ax, float ay, float az) {
            var half = degrees * MathF.PI / 360f;
            var s = MathF.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, MathF.Cos(half));
        }

        private static Quaternion Multiply(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v) {
            float tx = 2f * (q.y * v.z - q.z * v.y), ty = 2f * (q.z * v.x - q.x * v.z), tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(v.x + q.w * tx + q.y * tz - q.z * ty,
                v.y + q.w * ty + q.z * tx - q.x * tz,
                v.z + q.w * tz + q.x * ty - q.y * tx);
        }
    }

    public class Object {
        private static readonly List<Object> live = new List<Object>();
        private static int lastId;
        private readonly int id;

        public Object() {
            id = ++lastId;
            live.Add(this);
        }

        public int GetInstanceID() => id;

        /// <summary>
        /// Every object ever constructed is returned, since nothing leaves the list; Unity's
        /// FindObjectsOfType skips inactive and destroyed objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();
    }

    public class Component : Object {
        public Transform transform { get; internal set; }

        public T GetComponent<T>() => transform.components.OfType<T>().FirstOrDefault();
    }

    public class Transform : Component {
        public readonly string name;
        private readonly List<Transform> children = new List<Transform>();
        internal readonly List<Component> components = new List<Component>();

        public Transform(string name, Transform parent = null) {
            this.name = name;
            transform = this;
            components.Add(this);
            parent?.children.Add(this);
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Only a direct child with the exact name matches; Unity's Transform.Find also accepts a
        /// slash-separated path into deeper children.
        /// </summary>
        public Transform Find(string childName) => children.Find(c => c.name == childName);

        /// <summary>
        /// Unity adds components through GameObject.AddComponent; here the transform holds the
        /// component list itself.
        /// </summary>
        internal T AddComponent<T>() where T : Component, new() {
            var component = new T { transform = this };
            components.Add(component);
            return component;
        }
    }
}

namespace UnityEngine.UI {
    public class Text : Component {
        public string text { get; set; }
    }
}

namespace UnityEngine.AI {
    public struct NavMeshHit {
        public Vector3 position;
    }

    public static class NavMesh {
        public const int AllAreas = -1;

        /// <summary>The stand-in world is flat open ground, so every point lies on the mesh.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
            // maxDistance and areaMask are ignored and the call always succeeds, whereas Unity
            // returns false when no mesh point lies within maxDistance.
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }
}
