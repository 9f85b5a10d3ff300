/*
 * Builds scenes in code for the player. A map from scene name to builder action is filled from an
 * initializer and, in the static constructor, by Devices, so every entry exists before the first
 * Build. Build runs one builder with EngineHost.BuildingScene raised and records the name in
 * Current. The builders create bare objects through New, Hidden and Child, then wire inspector
 * fields and button listeners by hand. Describe and ScreenPoint read the built objects back:
 * Describe turns everything visible or audible into text lines, and ScreenPoint gives a screen
 * position to touch by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Builds, in code, what the scene files would hold: only the objects, components, inspector fields,
    /// tags, layers and bindings that the game's code looks up, with blank art.
    /// </summary>
    public static partial class SceneBuilder
    {
        /// <summary>
        /// Holds the name of the last scene that Build accepted. It is set before the builder runs,
        /// so it already holds the new name while that scene's objects are created, and an unknown
        /// name leaves it unchanged.
        /// </summary>
        public static string Current { get; private set; }

        /// <summary>
        /// Keys must match exactly, since the dictionary uses the default ordinal, case-sensitive
        /// comparer.
        /// </summary>
        static readonly Dictionary<string, Action> _Scenes = new Dictionary<string, Action>
        {
            { "Menu_Main", Menu_Main },
        };

        static SceneBuilder()
        {
            // Devices receives this same map, so any scenes it adds are found by Build; this runs
            // once, before any static member is used.
            Devices(_Scenes);
        }

        /// <summary>Builds the named scene; false when the player has no such scene.</summary>
        public static bool Build(string name)
        {
            Action build;
            if (!_Scenes.TryGetValue(name, out build)) return false;
            Current = name;
            // The finally clears the flag even if the builder throws; the exception still reaches
            // the caller, and Current keeps the new name.
            EngineHost.BuildingScene = true;
            try { build(); }
            finally { EngineHost.BuildingScene = false; }
            return true;
        }

        /// <summary>
        /// Components are added in the order given, and the object is created at the root of the
        /// hierarchy.
        /// </summary>
        static GameObject New(string name, params Type[] components)
        {
            var go = new GameObject(name);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>A sprite that the menus show by enabling its renderer.</summary>
        static void Hidden(string name)
        {
            // Only the renderer is disabled; the object itself stays active, so Describe still
            // visits it but leaves it out of the Shown line.
            New(name, typeof(SpriteRenderer)).GetComponent<Renderer>().enabled = false;
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = New(name, components);
            go.transform.SetParent(parent.transform);
            return go;
        }

        static void Camera()
        {
            // The MainCamera tag is what Camera.main looks up, and the play scene relies on
            // Camera.main for its projection matrix and touch raycasts.
            New("Main Camera", typeof(Camera)).tag = "MainCamera";
        }

        static void Menu_Main()
        {
            Camera();
            New("GAv3", typeof(GoogleAnalyticsV3));
            New("Background", typeof(SpriteRenderer));
            var refresh = New("refresh-icon", typeof(Image), typeof(Animator), typeof(Button), typeof(RefreshIconAnimator));
            // Describe lists a Button only when its Image is enabled, so the refresh icon stays
            // unlisted until something enables the Image.
            refresh.GetComponent<Image>().enabled = false;
            // Clicking jumps straight into Refreshing; RefreshIconAnimator later moves the
            // animator back to "New State".
            refresh.GetComponent<Button>().onClick.AddListener(() => refresh.GetComponent<Animator>().Play("Refreshing"));
            // This yields device_light_1 to device_light_5 and device_dark_1 to device_dark_5, all
            // hidden.
            for (int i = 1; i <= 5; i++)
            {
                Hidden("device_light_" + i);
                Hidden("device_dark_" + i);
            }
            New("Sols");
            for (int i = 1; i <= 10; i++) Hidden("star" + i);

            var arrow = New("HowTo_Arrow", typeof(Image));
            var signIn = New("SignIn_Icon", typeof(Image), typeof(Button));
            Child(signIn, "photo", typeof(Image));
            Child(signIn, "Text", typeof(Text));

            var mainObject = New("Main", typeof(AudioSource));
            // Main is added to the object that already has the AudioSource, and its fields are
            // filled right after, in the same call.
            var main = mainObject.AddComponent<Menu.Main>();
            main.HowTo_Elements_Arraow = arrow;
            main.SignIn_Icon = signIn;
            main.Skin_Menu_1 = Skin("Skin_Menu_1");
            main.Skin_Menu_2 = Skin("Skin_Menu_2");
            main.Skin_Menu_SelectSong_List = Skin("Skin_Menu_SelectSong_List");
            main.Skin_Menu_SelectSong_Tab = Skin("Skin_Menu_SelectSong_Tab");
            main.Skin_Loading = Skin("Skin_Loading");
            main.Skin_UnityDefault = Skin("Skin_UnityDefault");
            main.Skin_HowToPlay = Skin("Skin_HowToPlay");
            main.Skin_SelectLanguage = Skin("Skin_SelectLanguage");
            // The listener is wired last because it needs the Main component created above.
            signIn.GetComponent<Button>().onClick.AddListener(main.SignIn_Menu);
        }

        static GUISkin Skin(string name)
        {
            // Each skin is blank and carries only the name of the field it fills.
            return new GUISkin { name = name };
        }

        /// <summary>The refresh icon's state machine as the scene's animator holds it: "Back Default" leaves Refreshing.
        /// It steps after every script's Update, as an animator does.</summary>
        public class RefreshIconAnimator : MonoBehaviour
        {
            void LateUpdate()
            {
                var animator = GetComponent<Animator>();
                // Only base layer 0 is checked; when the bool is false, the icon stays in
                // Refreshing.
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Refreshing") && animator.GetBool("Back Default"))
                    animator.Play("New State");
            }
        }

        /// <summary>The centre of an object's collider on the screen, for touches by name.</summary>
        public static Vector2 ScreenPoint(GameObject go)
        {
            var collider = go.GetComponent<Collider>();
            // The centre is the rect origin plus half its size; for example, x 100 and width 40
            // give 120.
            if (collider != null) return new Vector2(collider.ScreenRect.x + collider.ScreenRect.width / 2, collider.ScreenRect.y + collider.ScreenRect.height / 2);
            // Without a collider, the transform's x and y are returned as they are, with no
            // conversion to screen space.
            return new Vector2(go.transform.position.x, go.transform.position.y);
        }

        /// <summary>The visible scene parts, a line each: uGUI texts, buttons, toggles, sliders, and shown renderers.</summary>
        public static IEnumerable<string> Describe()
        {
            // Renderer and animator names are collected here and emitted as a single Shown line
            // after all per-object lines.
            var shown = new List<string>();
            // The list is a snapshot, so objects created or destroyed while the lines are consumed
            // don't disturb the loop.
            foreach (var go in EngineHost.Objects.Where(a => a.activeInHierarchy).ToList())
            {
                var text = go.GetComponent<Text>();
                if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) yield return "Text " + go.name + " \"" + text.text + "\"";
                var mesh = go.GetComponent<TextMesh>();
                if (mesh != null && !string.IsNullOrEmpty(mesh.text)) yield return "TextMesh " + go.name + " \"" + mesh.text + "\"";
                var light = go.GetComponent<Light>();
                if (light != null && light.enabled && light.intensity > 0)
                {
                    // A light shows on the keys (objects with a collider) whose layer is in its culling mask.
                    var lit = EngineHost.Objects.Where(k => k.activeInHierarchy && k.GetComponent<Collider>() != null && (light.cullingMask & 1 << k.layer) != 0);
                    // The lit keys are ordered by the left edge of their collider rect, so the
                    // line reads left to right.
                    if (lit.Any()) yield return "Lit " + string.Join(" ", lit.OrderBy(k => k.GetComponent<Collider>().ScreenRect.x).Select(k => k.name)) + " (" + go.name + ")";
                }
                var toggle = go.GetComponent<Toggle>();
                if (toggle != null) yield return "Toggle " + go.name + (toggle.isOn ? " on" : " off");
                var slider = go.GetComponent<Slider>();
                if (slider != null) yield return "Slider " + go.name + " " + slider.value;
                var image = go.GetComponent<Image>();
                if (go.GetComponent<Button>() != null && (image == null || image.enabled)) yield return "Button " + go.name;
                var renderer = go.GetComponent<Renderer>();
                // The background sprite is always left out of the Shown line.
                if (renderer != null && renderer.enabled && go.name != "Background") shown.Add(go.name);
                var animator = go.GetComponent<Animator>();
                // An object can appear twice in Shown: once by name for its renderer and once with
                // "(Refreshing)".
                if (animator != null && animator.GetCurrentAnimatorStateInfo(0).IsName("Refreshing")) shown.Add(go.name + "(Refreshing)");
            }
            if (shown.Count > 0) yield return "Shown " + string.Join(" ", shown);
            foreach (var line in Describe_More()) yield return line;
            // A source counts only when it is playing, unmuted, above zero volume and has a clip.
            var sounds = EngineHost.Objects.Where(a => a.activeInHierarchy).SelectMany(a => a.GetComponents<AudioSource>()).Where(a => a.isPlaying && !a.mute && a.volume > 0 && a.clip != null);
            // Only the part of the clip name after its last '/' is kept, and the volume is written
            // with at most two decimals in the invariant culture; for example, 0.2 gives "0.2" and
            // 1 gives "1".
            if (sounds.Any()) yield return "Sound " + string.Join(", ", sounds.Select(a => a.clip.name.Substring(a.clip.name.LastIndexOf('/') + 1) + " " + a.volume.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
