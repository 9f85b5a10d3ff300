// Stand-in for Unity's audio and rendering components: AudioSource (keeps its state, no sound),
// AudioClip, AudioListener, Animator (keeps parameters and the current state), Light, Renderer,
// Material, SpriteRenderer, TextMesh, and the art placeholders Texture, Texture2D, Sprite.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Unlike Unity, time never advances in this stub, so isPlaying stays true after Play until
        /// Pause or Stop, even for a clip that does not loop.
        /// </summary>
        public void Play() { isPlaying = true; time = 0; }
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; time = 0; }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
    }

    public struct AnimatorStateInfo
    {
        internal string _Name;
        /// <summary>True for "n" or "Base Layer.n".</summary>
        public bool IsName(string name) => _Name != null && (name == _Name || name == "Base Layer." + _Name);
    }

    public class Animator : Behaviour
    {
        private Dictionary<string, object> _Parameters = new Dictionary<string, object>();
        /// <summary>The current state's name (set by Play, or by the host).</summary>
        public string CurrentState { get; set; }
        public void Play(string stateName) => CurrentState = StripLayer(stateName);
        /// <summary>
        /// The layer and normalizedTime arguments are ignored here, as is layerIndex in
        /// GetCurrentAnimatorStateInfo; Unity uses them to choose the layer and the start point of
        /// the state.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) => CurrentState = StripLayer(stateName);
        private static string StripLayer(string n) => n != null && n.StartsWith("Base Layer.") ? n.Substring(11) : n;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { _Name = CurrentState };
        public bool GetBool(string name) => _Parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetBool(string name, bool value) => _Parameters[name] = value;
        public float GetFloat(string name) => _Parameters.TryGetValue(name, out var v) && v is float f ? f : 0;
        public void SetFloat(string name, float value) => _Parameters[name] = value;
        /// <summary>A trigger stays set (no state machine consumes it).</summary>
        public void SetTrigger(string name) => _Parameters[name] = true;
        internal override void _AfterClone() => _Parameters = new Dictionary<string, object>(_Parameters);
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public int cullingMask { get; set; } = -1;
    }

    public class Material : Object
    {
        public Material() { }
        public Material(Material source) { name = source?.name; color = source?.color ?? Color.white; mainTexture = source?.mainTexture; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        private Material _Material;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; } = new Material();
        /// <summary>This renderer's own copy of sharedMaterial, made on first use.</summary>
        public Material material { get => _Material ?? (_Material = new Material(sharedMaterial)); set => _Material = value; }
        internal override void _AfterClone() => _Material = null;
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
}
