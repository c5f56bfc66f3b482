// Stand-in for the Unity engine's built-in components (camera, physics, renderers, animator, audio, UI), not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A perspective camera with a 60° vertical field of view on the whole screen.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in EngineHost.SceneObjects())
                    if (go.CompareTag("MainCamera") && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }

        private float TanHalf => (float)Math.Tan(fieldOfView * Math.PI / 360.0);
        private float Aspect => Screen.width / (float)Screen.height;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var local = new Vector3((2f * pos.x / Screen.width - 1f) * TanHalf * Aspect, (2f * pos.y / Screen.height - 1f) * TanHalf, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>The screen pixel of a world point; z is its depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (local.z * TanHalf * Aspect) + 1f) * 0.5f * Screen.width,
                (local.y / (local.z * TanHalf) + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Rigidbody : Component
    {
        public bool freezeRotation;
        public Vector3 linearVelocity;
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        private static readonly HashSet<(SphereCollider, SphereCollider)> _touching = new HashSet<(SphereCollider, SphereCollider)>();
        private static GameObject _mouseOver;

        /// <summary>The enabled sphere colliders of active scene objects.</summary>
        private static List<SphereCollider> Colliders()
        {
            var list = new List<SphereCollider>();
            foreach (var go in EngineHost.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go._components) if (c is SphereCollider s && s.enabled) list.Add(s);
            return list;
        }

        private static bool Overlaps(SphereCollider a, Vector3 centre, float radius) =>
            Vector3.Distance(a.transform.position, centre) <= a.radius + radius;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders().FindAll(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Overlaps(c, position, radius)).ToArray();

        /// <summary>OnTriggerEnter and OnTriggerExit between trigger colliders and the others, one of them with a Rigidbody.</summary>
        internal static void Step()
        {
            List<SphereCollider> all = Colliders();
            var now = new HashSet<(SphereCollider, SphereCollider)>();
            foreach (var t in all)
            {
                if (!t.isTrigger) continue;
                foreach (var o in all)
                {
                    if (o.gameObject == t.gameObject || (t.GetComponent<Rigidbody>() == null && o.GetComponent<Rigidbody>() == null)) continue;
                    if (!Overlaps(t, o.transform.position, o.radius)) continue;
                    now.Add((t, o));
                    if (!_touching.Contains((t, o))) Message(t, o, "OnTriggerEnter");
                }
            }
            foreach (var pair in _touching)
                if (!now.Contains(pair) && pair.Item1 && pair.Item2 && all.Contains(pair.Item1) && all.Contains(pair.Item2)) Message(pair.Item1, pair.Item2, "OnTriggerExit");
            _touching.Clear();
            _touching.UnionWith(now);
        }

        private static void Message(Collider a, Collider b, string message)
        {
            EngineHost.SendTo(a.gameObject, message, b);
            EngineHost.SendTo(b.gameObject, message, a);
        }

        /// <summary>OnMouseEnter and OnMouseExit for the collider nearest along the main camera's ray through the pointer.</summary>
        internal static void MouseOver()
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            Ray ray = cam.ScreenPointToRay(InputSystem.Mouse.current.position.ReadValue());
            GameObject nearest = null;
            float best = float.MaxValue;
            foreach (var c in Colliders())
            {
                Vector3 toCentre = c.transform.position - ray.origin;
                float along = Vector3.Dot(toCentre, ray.direction);
                float miss = toCentre.sqrMagnitude - along * along;
                if (along > 0 && miss <= c.radius * c.radius && along < best) { best = along; nearest = c.gameObject; }
            }
            if (nearest == _mouseOver) return;
            if (_mouseOver) EngineHost.SendTo(_mouseOver, "OnMouseExit", null);
            _mouseOver = nearest;
            if (nearest) EngineHost.SendTo(nearest, "OnMouseEnter", null);
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Renderer : Behaviour { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2];
        public bool loop, useWorldSpace;
        public Color startColor = Color.white, endColor = Color.white;
        public float startWidth = 0.1f, endWidth = 0.1f;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
        internal override void Cloned() => _positions = (Vector3[])_positions.Clone();
    }

    /// <summary>An animator controller: here only its parameters' names.</summary>
    public class RuntimeAnimatorController : Object
    {
        public readonly AnimatorControllerParameter[] parameters;

        public RuntimeAnimatorController(string name, params string[] parameterNames)
        {
            this.name = name;
            parameters = Array.ConvertAll(parameterNames, n => new AnimatorControllerParameter { name = n });
        }
    }

    public class AnimatorControllerParameter
    {
        public string name;
    }

    /// <summary>Holds the controller's parameters; bools are kept as 0 or 1.</summary>
    public class Animator : Behaviour
    {
        private RuntimeAnimatorController _controller;
        private Dictionary<string, float> _values = new Dictionary<string, float>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set { _controller = value; Rebind(); }
        }

        public AnimatorControllerParameter[] parameters => _controller != null ? _controller.parameters : new AnimatorControllerParameter[0];

        public void SetBool(string name, bool value) => Set(name, value ? 1f : 0f);
        public void SetFloat(string name, float value) => Set(name, value);
        public bool GetBool(string name) => GetFloat(name) != 0f;
        public float GetFloat(string name) => _values.TryGetValue(name, out float v) ? v : 0f;
        private void Set(string name, float value) { if (_values.ContainsKey(name)) _values[name] = value; }

        /// <summary>Every parameter of the controller back to its default.</summary>
        public void Rebind()
        {
            _values.Clear();
            foreach (var p in parameters) _values[p.name] = 0f;
        }

        /// <summary>Evaluates the pose; the stand-in has no poses to evaluate.</summary>
        public void Update(float deltaTime) { }

        internal override void Cloned() => _values = new Dictionary<string, float>(_values);
    }

    public class AudioSource : MonoBehaviour
    {
        public bool playOnAwake = true;
        public bool isPlaying { get; private set; }
        private void Awake() { if (playOnAwake) Play(); }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        private Color _startColor = Color.white;
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public Color startColor { get => _system._startColor; set => _system._startColor = value; }
        }
    }

    public class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;
        /// <summary>Kept within 0..1.</summary>
        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
    }
}
