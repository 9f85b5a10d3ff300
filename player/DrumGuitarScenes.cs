using System.Collections.Generic;
using System.Linq;
using Devices;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>The drum and the guitar scenes, and the lines that show their parts on the screen.</summary>
    public static partial class SceneBuilder
    {
        /// <summary>
        /// A kit over the screen as Drum.cs places its guide markers (local to "Shadows", which maps them onto
        /// the screen): cymbals K8 K7 top left, K6 top right; drums K4 K3 left, K2 K1 right; the kick K5 at the
        /// bottom. Each pad's "set" object (what Drum_Key wobbles) is made before the pads wake; a cymbal pad has
        /// the Rigidbody that Drum_Key turns.
        /// </summary>
        static void Device_Drum()
        {
            var drum = Device_Common<Drum>();
            Device_Lights_Sols();
            var shadows = New("Shadows");
            shadows.transform.position = new Vector3(960, 400, 0);
            shadows.transform.localScale = new Vector3(3600, 3000, 1);
            foreach (var set in new[] { "drum_right_down(c)", "drum_right_up(c)", "drum_left_up(c)", "drum_left_down(c)", "drum_kick(c)", "cymball_right(c)", "cymball_left(c)", "cymball_kick(c)" })
                New(set);
            // Pad centres: K1..K8, the markers' Pos_Zero through the Shadows mapping.
            int[,] centres = { { 1549, 411 }, { 1183, 630 }, { 693, 605 }, { 443, 493 }, { 920, 103 }, { 1507, 823 }, { 386, 773 }, { 135, 635 } };
            for (int i = 0; i < 8; i++)
                Device_Key<Drum_Key>("K" + (i + 1), new Rect(centres[i, 0] - 120, centres[i, 1] - 90, 240, 180));
            foreach (var cymbal in new[] { "K6", "K7", "K8" }) GameObject.Find(cymbal).AddComponent<Rigidbody>();
            drum.GuideLine_Prefab = EngineHost.NewAsset("GuideLine");
            drum.GuideLine_Prefab.AddComponent<Renderer>();
        }

        /// <summary>
        /// The guitar's screen-space canvas (pixels, y from the bottom): four chord slots Chord1..Chord4 as columns
        /// on the left (a slot takes touches between its corners' x, below its top corner), six strings String1
        /// (lowest) .. String6 across the right (a string takes touches within 40 px of its height, right of
        /// Chords_Last). Guide lines start at the right (Convas_Game_TopLeft) and reach the hit position by the
        /// strings' start at their note's time. Each part's object sits at its middle, so a touch by name lands in it.
        /// </summary>
        static void Device_Guitar_New()
        {
            var guitar = Device_Common<GuitarNew>();
            var canvas = New("Convas_Game", typeof(RectTransform));
            RectTransform Point(string name, float x, float y)
            {
                var t = (RectTransform)Child(canvas, name, typeof(RectTransform)).transform;
                t.position = new Vector3(x, y, 0);
                return t;
            }
            guitar.Convas_Game_BG = Child(canvas, "Convas_Game_BG", typeof(Image)).GetComponent<Image>();
            guitar.Convas_Game_BG_Classic = new Sprite { name = "Convas_Game_BG_Classic" };
            guitar.Convas_Game_BG_Electric = new Sprite { name = "Convas_Game_BG_Electric" };
            guitar.Convas_Game_TopLeft_Transform = Point("Convas_Game_TopLeft", 1880, 1000);
            guitar.Convas_Game_HitPos = Point("Convas_Game_HitPos", 760, 100);
            guitar.Chords_Last_Transform = Point("Chords_Last", 720, 100);
            guitar.Score_Coefficient_UI = Child(canvas, "Score_Coefficient", typeof(Text)).GetComponent<Text>();
            guitar.Score_Coefficient_UI.transform.position = new Vector3(1800, 1040, 0);

            Color[] colours = { new Color(1, 0.2f, 0.2f, 1 / 3f), new Color(0.2f, 0.8f, 0.2f, 1 / 3f), new Color(0.2f, 0.4f, 1, 1 / 3f), new Color(1, 0.8f, 0, 1 / 3f) };
            for (int i = 1; i <= 4; i++)
            {
                float left = 40 + (i - 1) * 170;
                var slot = Child(canvas, "Chord" + i, typeof(Image), typeof(GuitarNew_Chord));
                slot.transform.position = new Vector3(left + 75, 500, 0);
                var chord = slot.GetComponent<GuitarNew_Chord>();
                chord.UI_Body = slot.GetComponent<Image>();
                chord.UI_Body.color = colours[i - 1];
                chord.UI_Text = Child(slot, "Chord" + i + "_Text", typeof(Text)).GetComponent<Text>();
                chord.UI_TopLeft = (RectTransform)Child(slot, "Chord" + i + "_TopLeft", typeof(RectTransform)).transform;
                chord.UI_TopLeft.position = new Vector3(left, 900, 0);
                chord.UI_BottomRight = (RectTransform)Child(slot, "Chord" + i + "_BottomRight", typeof(RectTransform)).transform;
                chord.UI_BottomRight.position = new Vector3(left + 150, 100, 0);
            }
            for (int i = 1; i <= 6; i++)
            {
                var line = Child(canvas, "String" + i, typeof(Image), typeof(Animator), typeof(AudioSource), typeof(GuitarNew_String));
                line.transform.position = new Vector3(1300, 250 + (i - 1) * 120, 0);
                var guitarString = line.GetComponent<GuitarNew_String>();
                guitarString.String_Image = line.GetComponent<Image>();
                guitarString.String_Animator_Vibration = line.GetComponent<Animator>();
            }

            var guide = EngineHost.NewAsset("GuideLine");
            guide.AddComponent<RectTransform>();
            guide.AddComponent<GuitarNew_GuideLine>().CD_Cover = guide.AddComponent<Image>();
            guitar.GuideLine_Prefab = guide;
            guitar.Sol2D_Prefab = EngineHost.NewAsset("Sol2D");
            guitar.Sol2D_Prefab.AddComponent<Image>();
            var key = EngineHost.NewAsset("Key");
            key.AddComponent<GuitarNew_Key>();
            guitar.Key_Prefab = key;
        }

        /// <summary>
        /// What the screen shows beyond the parts' own lines: the menus' first-run arrow; on the guitar its background,
        /// the slots and strings being pressed, and the shown guide lines grouped by note ("Guide Chord3 String 5 at
        /// 1200": the slot by the line's colour, the strings by its height; x reaches the hit position at the note's
        /// time); and the music's pitch when the tempo has changed it.
        /// </summary>
        static IEnumerable<string> Describe_More()
        {
            var arrow = GameObject.Find("HowTo_Arrow")?.GetComponent<Image>();
            if (arrow != null && arrow.color.a > 0) yield return "Image HowTo_Arrow at " + arrow.transform.position.x + "," + arrow.transform.position.y;
            var guitar = Object.FindObjectsOfType<GuitarNew>().FirstOrDefault();
            if (guitar != null)
            {
                yield return "Image Convas_Game_BG " + guitar.Convas_Game_BG.sprite?.name;
                var chords = Object.FindObjectsOfType<GuitarNew_Chord>().ToList();
                var strings = Object.FindObjectsOfType<GuitarNew_String>().ToList();
                var pressed = chords.Where(c => c.PressState == 1).Select(c => c.name).Concat(strings.Where(s => s.PressState == 1).Select(s => s.name));
                if (pressed.Any()) yield return "Pressed " + string.Join(" ", pressed);
                var lines = Object.FindObjectsOfType<GuitarNew_GuideLine>().Where(l => l.transform.localScale != Vector3.zero)
                    .Select(l => new
                    {
                        X = Mathf.RoundToInt(l.transform.position.x),
                        Chord = chords.FirstOrDefault(c => c.UI_Body.color.r == l.CD_Cover.color.r && c.UI_Body.color.g == l.CD_Cover.color.g && c.UI_Body.color.b == l.CD_Cover.color.b)?.name,
                        String = strings.FirstOrDefault(s => s.transform.position.y == l.transform.position.y)?.name.Substring(6),
                    });
                foreach (var note in lines.GroupBy(l => (l.X, l.Chord)).OrderBy(g => g.Key.X))
                    yield return "Guide " + note.Key.Chord + " String " + string.Join(",", note.Select(l => l.String).OrderBy(s => s)) + " at " + note.Key.X;
            }
            var pitches = EngineHost.Objects.Where(a => a.activeInHierarchy).SelectMany(a => a.GetComponents<AudioSource>()).Where(a => a.isPlaying && a.clip != null && a.pitch != 1).Select(a => a.pitch).Distinct();
            if (pitches.Any()) yield return "Pitch " + string.Join(" ", pitches.Select(p => p.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The menu bar's slide as the scene's animator plays it: the bar shows while its "On-Off" is set. The
        /// label and toggle that BaseDevice clones into it for each other instrument are named by row
        /// (Menubar_Device_Label1 beside Menubar_Device_Toggle1, ...), so each can be told apart.
        /// </summary>
        public class MenuBarAnimator : MonoBehaviour
        {
            public GameObject Bar;
            bool? _Open;

            void Update()
            {
                foreach (var kind in new[] { "Menubar_Device_Label", "Menubar_Device_Toggle" })
                    for (int i = 0, row = 0; i < Bar.transform.childCount; i++)
                    {
                        var part = Bar.transform.GetChild(i).gameObject;
                        if (!part.name.StartsWith(kind)) continue;
                        row++;
                        if (part.name == kind + "(Clone)") part.name = kind + row;
                    }
                bool open = Bar.GetComponent<Animator>().GetBool("On-Off");
                if (_Open != open) Bar.SetActive((_Open = open).Value);
            }
        }
    }
}
