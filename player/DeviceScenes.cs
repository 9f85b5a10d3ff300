using System;
using System.Collections.Generic;
using System.Linq;
using Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>The play scenes: what the devices and BaseDevice look up, with blank art.</summary>
    public static partial class SceneBuilder
    {
        static void Devices(Dictionary<string, Action> scenes)
        {
            scenes.Add("Device_Piano", Device_Piano);
            scenes.Add("Device_HostOnly", Device_HostOnly);
            scenes.Add("Device_Drum", Device_Drum);
            scenes.Add("Device_Guitar_New", Device_Guitar_New);
        }

        /// <summary>
        /// A keyboard across the lower half of the screen, left to right as Piano.cs places its guide
        /// columns: white keys C D E F G A B C (K3 K4 K5 K6 K7 K1 K2 K13), black keys C# D# F# G# A#
        /// (K9 K10 K11 K12 K8) over their upper part. Black keys are made first, so a touch on them
        /// hits them and not the white key below.
        /// </summary>
        static void Device_Piano()
        {
            var piano = Device_Common<Devices.Piano>();
            Device_Lights_Sols();
            string[] black = { "K9", "K10", null, "K11", "K12", "K8" }, white = { "K3", "K4", "K5", "K6", "K7", "K1", "K2", "K13" };
            for (int i = 0; i < black.Length; i++)
                if (black[i] != null) Device_Key<Piano_Key>(black[i], new Rect(240 * (i + 1) - 70, 220, 140, 280));
            for (int i = 0; i < white.Length; i++) Device_Key<Piano_Key>(white[i], new Rect(240 * i, 0, 240, 500));
            piano.GuideLine_Prefab = EngineHost.NewAsset("GuideLine");
            piano.GuideLine_Prefab.AddComponent<Renderer>();
        }

        /// <summary>
        /// What every device scene holds: the camera, GAv3, the texts Text_Miss, Text_Wrong (with the
        /// "TextCurve" clip) and "coefficent", the menu bar with its inspector fields, and the device's
        /// object with its skins.
        /// </summary>
        static T Device_Common<T>() where T : BaseDevice
        {
            Camera();
            New("GAv3", typeof(GoogleAnalyticsV3));
            var eventSystem = New("EventSystem", typeof(EventSystem));
            foreach (var name in new[] { "Text_Miss", "Text_Wrong" })
            {
                var text = Child(New(name + "_Parent"), name, typeof(Text), typeof(Animator), typeof(ClipAnimator));
                text.GetComponent<Text>().enabled = false;
                text.GetComponent<ClipAnimator>().State = "TextCurve";
            }
            New("coefficent", typeof(TextMesh), typeof(Animator));

            var device = New(typeof(T).Name).AddComponent<T>();
            device.skin_Menubar = Skin("skin_Menubar");
            device.Skin_Howtoplay = Skin("Skin_Howtoplay");
            device.Skin_HostOnly = Skin("Skin_HostOnly");
            device.Skin_Loading = Skin("Skin_Loading");
            device.eventSystem = eventSystem.GetComponent<EventSystem>();

            var bar = New("MenuBar", typeof(RectTransform), typeof(Animator));
            device.MenuBar = bar;
            device.gameObject.AddComponent<MenuBarAnimator>().Bar = bar;
            device.Menubar_Guideline = Child(bar, "Menubar_Guideline", typeof(Toggle)).GetComponent<Toggle>();
            device.Menubar_Guideline_Lable = Child(bar, "Menubar_Guideline_Lable", typeof(Text)).GetComponent<Text>();
            device.Menubar_Tempocreditslider = Child(bar, "Menubar_Tempocreditslider", typeof(Slider)).GetComponent<Slider>();
            device.Menubar_Tempocreditslider.minValue = 0.5f;
            device.Menubar_Tempocreditslider.maxValue = 1.5f;
            device.Menubar_Tempocredit = Child(bar, "Menubar_Tempocredit", typeof(Text)).GetComponent<Text>();
            device.Menubar_Pause = Child(bar, "Menubar_Pause", typeof(Button)).GetComponent<Button>();
            Child(device.Menubar_Pause.gameObject, "Menubar_Pause_Text", typeof(Text));
            device.Menubar_Exit = Child(bar, "Menubar_Exit", typeof(Button)).GetComponent<Button>();
            Child(device.Menubar_Exit.gameObject, "Menubar_Exit_Text", typeof(Text));
            device.Menubar_Device_Label = (Text)EngineHost.NewAsset("Menubar_Device_Label").AddComponent(typeof(Text));
            device.Menubar_Device_Toggle = (Toggle)EngineHost.NewAsset("Menubar_Device_Toggle").AddComponent(typeof(Toggle));
            return device;
        }

        /// <summary>The 3D devices' guide lights light_1, light_2 and the ring of five medals sol_green1..5 under sol_green_parent1..5.</summary>
        static void Device_Lights_Sols()
        {
            New("light_1", typeof(Light)).GetComponent<Light>().intensity = 0;
            New("light_2", typeof(Light)).GetComponent<Light>().intensity = 0;
            for (int i = 1; i <= 5; i++)
            {
                var sol = Child(New("sol_green_parent" + i), "sol_green" + i, typeof(Renderer), typeof(Animator), typeof(ClipAnimator));
                sol.GetComponent<Renderer>().enabled = false;
                sol.GetComponent<ClipAnimator>().State = "Fade_spinningSole";
            }
        }

        /// <summary>A key of a 3D device: tagged and on a layer named after it (the guide lights' culling mask), a collider where it shows on screen (y from the bottom), its wrong-note sound and its script.</summary>
        static void Device_Key<TScript>(string name, Rect screenRect) where TScript : BaseDeviceObject_Script
        {
            if (!EngineHost.Layers.ContainsKey(name)) EngineHost.Layers[name] = 8 + EngineHost.Layers.Count;
            var key = New(name, typeof(BoxCollider), typeof(Renderer), typeof(AudioSource), typeof(TScript));
            key.tag = name;
            key.layer = EngineHost.Layers[name];
            key.GetComponent<Collider>().ScreenRect = screenRect;
        }

        /// <summary>
        /// A one-shot clip of the scene's animator (the texts' "TextCurve", the medals' "Fade_spinningSole"):
        /// while the animator is in that state the object's text or renderer shows; after Length seconds
        /// the animator goes back to "New State" and it hides.
        /// </summary>
        public class ClipAnimator : MonoBehaviour
        {
            public string State;
            public float Length = 1;
            float _Start = -1;

            void Update()
            {
                var animator = GetComponent<Animator>();
                bool playing = animator.GetCurrentAnimatorStateInfo(0).IsName(State);
                if (playing && _Start < 0) _Start = Time.time;
                if (playing && Time.time - _Start > Length) { animator.Play("New State"); playing = false; }
                if (!playing) _Start = -1;
                var text = GetComponent<Text>();
                if (text != null) text.enabled = playing;
                var renderer = GetComponent<Renderer>();
                if (renderer != null) renderer.enabled = playing;
            }
        }
    }
}
