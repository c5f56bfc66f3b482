// Stand-in for the Unity packages that src/ names (Tilemaps, scenes, UI, TextMeshPro, Cinemachine, URP volumes), not the packages.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object
    {
        public TileBase(string name) { this.name = name; }
    }

    public class Tilemap : Component
    {
        private readonly Dictionary<Vector3Int, TileBase> _cells = new Dictionary<Vector3Int, TileBase>();
        /// <summary>How many cells hold a tile.</summary>
        public int cellCount => _cells.Count;
        public void SetTile(Vector3Int position, TileBase tile) { if (tile == null) _cells.Remove(position); else _cells[position] = tile; }
        public TileBase GetTile(Vector3Int position) => _cells.TryGetValue(position, out var t) ? t : null;
        public void ClearAllTiles() => _cells.Clear();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame the scene is replaced by the one registered under that name.</summary>
        public static void LoadScene(string sceneName) => EngineHost.LoadScene(sceneName);
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour { }
}

namespace UnityEngine.Events
{
    /// <summary>The callback type of UI events; DropdownSample names this namespace.</summary>
    public delegate void UnityAction();
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }

    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        /// <summary>
        /// This is a plain field in the stub, so setting it fires no change event, unlike
        /// TextMeshPro's dropdown, whose value setter raises onValueChanged.
        /// </summary>
        public int value;
    }
}

namespace Unity.Cinemachine
{
    /// <summary>Puts its own transform at the target plus the composer's offset, CameraDistance back along its forward; no damping.</summary>
    public class CinemachineCamera : MonoBehaviour
    {
        public Transform Follow;

        private void LateUpdate() => Place();

        public void OnTargetObjectWarped(Transform target, Vector3 positionDelta) => Place();

        private void Place()
        {
            var composer = GetComponent<CinemachinePositionComposer>();
            if (Follow == null || composer == null) return;
            transform.position = Follow.position + composer.TargetOffset - transform.forward * composer.CameraDistance;
        }
    }

    public class CinemachinePositionComposer : MonoBehaviour
    {
        public float CameraDistance = 10f;
        public Vector3 TargetOffset;
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent { }

    public class VolumeParameter<T>
    {
        public T value;
        public VolumeParameter(T value) { this.value = value; }
    }

    public class VolumeProfile : Object
    {
        private readonly List<VolumeComponent> _components = new List<VolumeComponent>();

        /// <summary>
        /// This stub allows a second component of one type, and TryGet then finds the first one.
        /// The render pipeline's VolumeProfile.Add throws instead.
        /// </summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            var c = new T();
            _components.Add(c);
            return c;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = (T)_components.Find(c => c is T);
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Vignette : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f), smoothness = new VolumeParameter<float>(0.2f);
        public VolumeParameter<Color> color = new VolumeParameter<Color>(Color.black);
    }

    public class ChromaticAberration : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
    }

    public class LensDistortion : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
    }
}
