// Stand-in for Unity's rendering, animation, audio, effects and devices (UnityEngine,
// UnityEngine.Audio, UnityEngine.VFX, UnityEngine.Rendering), plain: each holder keeps the values
// set on it; nothing is drawn or played and no device exists. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object { }
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }
        /// <summary>
        /// Gives and sets the shared material itself, while Unity's renderer.material hands out a
        /// copy for this renderer, so a change here reaches every renderer that shares it.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(sharedMaterials); }
        public void SetSharedMaterials(List<Material> m) => sharedMaterials = m.ToArray();
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new();
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
    }

    /// <summary>The enabled camera tagged MainCamera is Camera.main; rays are a real perspective projection.</summary>
    public class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new();
        public float fieldOfView = 60;

        void OnEnable() => cameras.Add(this);
        void OnDisable() => cameras.Remove(this);

        public static Camera main => cameras.Find(c => c.CompareTag("MainCamera"));

        public Ray ScreenPointToRay(Vector3 screenPoint)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (screenPoint.x / Screen.width * 2 - 1) * tan * Screen.width / Screen.height;
            float y = (screenPoint.y / Screen.height * 2 - 1) * tan;
            // The ray starts at the camera's own position, while Unity's starts on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioClip : Object
    {
        public int samples;
        /// <summary>
        /// Leaves data untouched and answers false, while Unity fills data with the clip's samples.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples) => false;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioClip generator;
        public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup;
        public float pitch = 1, volume = 1, spatialBlend;
        public bool loop;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>No recording device exists here.</summary>
    public static class Microphone
    {
        public static string[] devices => new string[0];
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) => null;
        public static bool IsRecording(string deviceName) => false;
        public static void End(string deviceName) { }
        public static int GetPosition(string deviceName) => 0;
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeReference : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new();
        public AudioMixerGroup[] groups = new AudioMixerGroup[0];
        /// <summary>
        /// Any name is stored and true returned, whereas Unity returns false for a name the mixer
        /// does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => Array.FindAll(groups, g => g.name.Contains(subPath));
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public int playCount;
        public void Play() => playCount++;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

// Namespaces the scripts import without using anything of them.
namespace UnityEngine.Rendering { internal class Placeholder { } }
namespace UnityEngine.Rendering.Universal { internal class Placeholder { } }
namespace UnityEngine.PlayerLoop { internal class Placeholder { } }
