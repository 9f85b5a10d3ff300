/*
 * Runs a 2D guitar game screen with six string buttons and four chord buttons, which together
 * drive 24 key objects named "chord_string". Start_Device finds the String1–String6 and
 * Chord1–Chord4 scene objects, and it must run before Device_DeviceObject_GetAll and
 * Device_Initialize, which index those dictionaries. Device_Initialize gives each chord name one
 * of the four chord slots. Device_2D_RefreshKeyStates then turns string and chord presses into key
 * press states. Device_GuideLine_Process moves one guide line per note pitch toward the hit
 * position, and Device_Update destroys any line the latest pass did not refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BLL;
using Shared;
using System.Xml.Linq;
using Skywave;
using UnityEngine.UI;
using Skywave.DataStructure;

#pragma warning disable 618

namespace Devices
{
    public class GuitarNew : BaseDevice
    {
        // UI
        public Text Score_Coefficient_UI;
        private Color _Color_Green = new Color(20f / 255f, 150f / 255f, 64f / 255f, 1f);
        public RectTransform Convas_Game_HitPos;
        public RectTransform Convas_Game_TopLeft_Transform;
        public RectTransform Chords_Last_Transform;
        public GameObject GuideLine_Prefab;
        public GameObject Sol2D_Prefab;
        public Image Convas_Game_BG;
        public Sprite Convas_Game_BG_Classic;
        public Sprite Convas_Game_BG_Electric;
        public UnityEngine.Object Key_Prefab;
        public Texture2D acoustic_Texture;
        public Texture2D electric_Texture;
        private GameObject guitar_Plane;
        //

        private Dictionary<int, GuitarNew_String> Strings_Objects = new Dictionary<int, GuitarNew_String>();
        /// <summary>
        /// Chord buttons keyed by slot 1 to 4, filled in Start_Device; a note's Chord.Manual_Index
        /// is used as the key here.
        /// </summary>
        private Dictionary<int, GuitarNew_Chord> Chords_Objects = new Dictionary<int, GuitarNew_Chord>();
        /// <summary>
        /// Holds the chord slot of the most recently guided note, written by Device_ShowGuide.
        /// </summary>
        private int _DEBUG_CHORD_NUMBER_CORRECT = 1;
        /// <summary>
        /// The 24 keys built by Device_DeviceObject_GetAll, one per chord and string pair; key
        /// press refresh and the pressed and unpressed lists read them.
        /// </summary>
        List<BaseDeviceObject> _DeviceObjects = new List<BaseDeviceObject>();
        private Matrix4x4 _Scale_Matrix = new Matrix4x4();
        const int chordsCount = 4;
        const int stringsCount = 6;
        /// <summary>
        /// Lifetime in seconds of a correct-hit animation object before Update_Device destroys it.
        /// </summary>
        const float correctAnimationLength = 0.5f;

 
        private Color _GuideLines_Color_Pre = new Color(92f / 255f, 79f / 255f, 255f / 255f, 150f / 255f);
        private Color _GuideLines_Color_On = new Color(92f / 255f, 79f / 255f, 255f / 255f, 255f / 255f);
        private List<GuideLine> _GuideLines = new List<GuideLine>();
        /// <summary>
        /// Maps each correct-hit animation object to the Time.time at which it was created, so its
        /// age can be measured each frame.
        /// </summary>
        private Dictionary<GameObject, float> _CorrectAnimation_Objects = new Dictionary<GameObject, float>();

        /// <summary>
        /// One on-screen line for a single pitch of a note. IsAlive is cleared at the start of each
        /// processing pass and set again only if the pair is still in the data. Pos is the spawn
        /// point at the canvas's left edge, at the height of the string.
        /// </summary>
        private class GuideLine
        {
            public bool IsAlive { get; set; }
            public int StringNumber { get; set; }
            public int ChordNumber { get; set; }
            public Vector3 Instance_OriginalLocalScale { get; set; }
            public GuitarNew_GuideLine Instance { get; set; }
            public BLL.GuideLineData Data { get; set; }
            public BLL.PitchDescriptor Data_Pitch { get; set; }
            public Vector3 Pos { get; set; }
        }

        /// <summary>
        /// Fills the fixed matrix that Device_CameraProjectionMatrix_16_9 returns.
        /// </summary>
        public GuitarNew()
        {
            _Scale_Matrix.SetRow(0, new Vector4(1.08055f, 0f, 0f, 0f));
            _Scale_Matrix.SetRow(1, new Vector4(0f, 1.92098f, 0f, 0f));
            _Scale_Matrix.SetRow(2, new Vector4(0f, 0f, -1.0006f, -0.60018f));
            _Scale_Matrix.SetRow(3, new Vector4(0f, 0f, -1f, 0f));
        }

        internal override float _Guide_Intensity_Max
        {
            get
            {
                return 8f;
            }
        }

        internal override float _Guide_StartEarlier_Intensity_Max
        {
            get
            {
                return 1f;
            }
        }

        /// <summary>
        /// Reads the device id and type from the loaded scene, chooses the background sprite, and
        /// makes sure the shared bundle exists. It then looks up the string and chord scene objects
        /// by name.
        /// </summary>
        public override void Start_Device()
        {
            Setting_DeviceId = Menu.Main.Instance.Scene_Loaded.Device_Id;

            isElectric = Menu.Main.Instance.Scene_Loaded.Device_Type == "Electric";

            if (isElectric)
            {
                Convas_Game_BG.sprite = Convas_Game_BG_Electric;
            }
            else
            {
                Convas_Game_BG.sprite = Convas_Game_BG_Classic;
            }

            // The bundle is initialized only when none exists yet, so a bundle loaded earlier is
            // reused.
            if (Menu.Main.Bundle == null)
            {
                Menu.Main._InitializeBundle(Setting_DeviceId);
            }
            Setting_Bundle = Menu.Main.Bundle;

            // Keys 1 to 6 match the scene names String1 to String6. GameObject.Find returns null
            // for a missing name, and the GetComponent call on that null then throws.
            for (int i = 1; i <= stringsCount; i++)
            {
                Strings_Objects.Add(i, GameObject.Find("String" + i).GetComponent<GuitarNew_String>());
                // The lambda reads the transform's position each time it is called, not once, so
                // it follows Chords_Last_Transform if that transform moves.
                Strings_Objects[i].insideX_S = () =>  Chords_Last_Transform.position.x;
            }

            for (int i = 1; i <= chordsCount; i++)
            {
                Chords_Objects.Add(i, GameObject.Find("Chord" + i).GetComponent<GuitarNew_Chord>());
            }

            StartUp_Counter_AudioClip_ResourcePath = "General/Startup";

            _GuideLines.Clear();
        }

        public override bool Scene_Is2D
        {
            get
            {
                return true;
            }
        }

        public override bool Device_IsAlwaysGold_ForNoteLength(float noteLength)
        {
            return true;
        }

        /// <summary>
        /// PressState 1 means held, -1 means released during this refresh, and 0 means idle. A key
        /// becomes held only when exactly one chord button and the key's own string are both
        /// pressed. For example, with chord 2 and string 5 held, key "2_5" goes to 1 and takes
        /// string 5's pointer position.
        /// </summary>
        protected override void Device_2D_RefreshKeyStates()
        {
            var allRopes = Strings_Objects.Where(a1 => a1.Value != null && a1.Value.PressState == 1).ToList();
            var allChords = Chords_Objects.Where(a1 => a1.Value != null && a1.Value.PressState == 1).ToList();
            // String
            int chordNumber = 0;
            // If zero chords or more than one chord is pressed, chordNumber stays 0. Slots start
            // at 1, so no key can become held.
            if (allChords.Count == 1)
            {
                var pairKeyValue = allChords[0];
                chordNumber = pairKeyValue.Key;
            }
            foreach (var loopObj in this._DeviceObjects)
            {
                var key = loopObj.Script as GuitarNew_Key;
                if (key.PressState == 1)
                {
                    // A held key is released when its chord is no longer the single pressed chord
                    // or its string was let go. The pointer position is copied so the unpressed
                    // list reports where the release happened.
                    if (key.Chord_Index != chordNumber || allRopes.Count(a1 => a1.Key == key.String_Index && a1.Value.PressState == 1) == 0)
                    {
                        key.PointerPos = Strings_Objects[key.String_Index].PointerPos;
                        key.PressState = -1;
                    }
                }
                else
                {
                    // A key stays at -1 for one refresh only. On the next refresh it resets to 0
                    // and, in the same pass, can become held again.
                    if (key.PressState == -1)
                    {
                        key.PressState = 0;
                    }
                    if (chordNumber > 0 && key.Chord_Index == chordNumber && allRopes.Count(a1 => a1.Key == key.String_Index && a1.Value.PressState == 1) > 0)
                    {
                        key.PointerPos = Strings_Objects[key.String_Index].PointerPos;
                        key.PressState = 1;
                    }
                }
            }
        }

        protected override List<Pair<GameObject, Vector2>> Device_2D_KeysPressed
        {
            get
            {
                // Lists the held keys (state 1) with their last pointer positions.
                return this._DeviceObjects.Select(a1 => new { a1, a1_Script = a1.Script as GuitarNew_Key }).Where(a => a.a1_Script.PressState == 1).Select(a => new Pair<GameObject, Vector2>(a.a1_Script.gameObject, a.a1_Script.PointerPos)).ToList();
            }
        }

        protected override List<Pair<GameObject, Vector2>> Device_2D_KeysUnPressed
        {
            get
            {
                // Lists the keys released in the latest refresh (state -1), which exist only until
                // the next refresh.
                return this._DeviceObjects.Select(a1 => new { a1, a1_Script = a1.Script as GuitarNew_Key }).Where(a => a.a1_Script.PressState == -1).Select(a => new Pair<GameObject, Vector2>(a.a1_Script.gameObject, a.a1_Script.PointerPos)).ToList();
            }
        }

        /// <summary>
        /// Builds the name "chordSlot_string", for example "3_2" for chord slot 3 on string 2. This
        /// matches the names given in Device_DeviceObject_GetAll. It returns an empty string when
        /// the string is outside 1–6 or the chord is missing or unnamed.
        /// </summary>
        public override string Device_DeviceObject_Name_ByNote(PitchDescriptor pitch, NoteDescriptor note)
        {
            string objName = string.Empty;
            if (pitch.Technical_String < 1 || pitch.Technical_String > stringsCount || note.Chord == null || string.IsNullOrEmpty(note.Chord.Name))
            {
                return objName;
            }
            int stringNumber = pitch.Technical_String;
            int chordNumber = note.Chord.Manual_Index;
            objName = string.Join("_", chordNumber.ToString(), stringNumber.ToString());
            return objName;
        }

        /// <summary>
        /// Uses the hit object's name, which for keys is the same "chord_string" form as the note
        /// names.
        /// </summary>
        public override string Device_DeviceObject_Name_ByHit(GameObject objectHited)
        {
            return objectHited.name;
        }

        /// <summary>
        /// Maps chord names onto the four chord buttons while walking the notes in order. A name
        /// that already has a slot keeps it. When all four slots are taken, the least-used mapping
        /// is evicted first, never the one the previous note used. A new name starts at its use
        /// count mod 4 plus 1 and steps upward, wrapping after 4, to the first free slot.
        /// </summary>
        public override void Device_Initialize()
        {
            GuitarNew_Key.Initialize(this);

            // Assign index to chords 1,2,3 or 4 according to how often they are used
            int iMap = 0;
            var allChordUseCounts = new List<Pair<string, int>> { };
            if (Device_Music_Descriptor != null)
            {
                var allChords = Device_Music_Descriptor.Notes.Where(a1 => a1.Chord != null).Select(a1 => a1.Chord).ToList();
                var allMapped = new List<Pair<int, string>> { };
                // Counts the uses of each chord name over every note that has a chord, sorted by
                // count descending and then by name. Notes that the loop below skips are counted
                // too.
                allChordUseCounts = allChords.Select(a1 => a1.Name).Distinct().Select(a1 => new Pair<string, int>(a1, allChords.Where(b1 => b1.Name == a1).Count())).OrderByDescending(c1 => c1.Data2).ThenBy(c1 => c1.Data1).ToList();

                int manualIndex_Prev = -1;
                for (int iL = 0; iL < Device_Music_Descriptor.Notes.Count; iL++)
                {
                    var loopObj = Device_Music_Descriptor.Notes[iL];
                    // Skips zero-length notes, notes without a string pitch, and notes without a
                    // named chord; these keep whatever Manual_Index they already had.
                    if (loopObj.Note_Length == 0 || !loopObj.Pitches.Exists(a1 => a1.Technical_String > 0) || loopObj.Chord == null || string.IsNullOrEmpty(loopObj.Chord.Name))
                    {
                        continue;
                    }
                    var alreadyMapped = allMapped.FirstOrDefault(a1 => a1.Data2 == loopObj.Chord.Name);
                    if (alreadyMapped != null)
                    {
                        loopObj.Chord.Manual_Index = alreadyMapped.Data1;
                    }
                    else
                    {
                        // Free slots by removing the least used chords
                        while (allMapped.Count >= chordsCount)
                        {
                            // Slots in allMapped are distinct, so at most one entry is excluded as
                            // the previous slot and at least three candidates remain. The one with
                            // the lowest overall use count goes first.
                            var leastUsedFirst = allMapped.Join(allChordUseCounts, a1 => a1.Data2, a2 => a2.Data1, (a1, a2) => new { a1, a2 }).Where(a => a.a1.Data1 != manualIndex_Prev).OrderBy(a => a.a2.Data2).Select(a => a.a1).ToList();
                            allMapped.Remove(leastUsedFirst.First());
                        }

                        // Assign index for current chord
                        var chordUseCount = allChordUseCounts.Single(a1 => a1.Data1 == loopObj.Chord.Name);
                        // Example: a chord used 6 times starts at 6 % 4 + 1 = 3. If slot 3 is
                        // taken it tries 4, then wraps to 1. After eviction at most three slots
                        // are used, so the loop always ends.
                        iMap = chordUseCount.Data2;
                        iMap = iMap % chordsCount + 1;
                        while (allMapped.Exists(a1 => a1.Data1 == iMap))
                        {
                            iMap++;
                            if (iMap > chordsCount)
                            {
                                iMap = 1;
                            }
                        }
                        loopObj.Chord.Manual_Index = iMap;
                        allMapped.Add(new Pair<int, string>(loopObj.Chord.Manual_Index, loopObj.Chord.Name));
                    }

                    manualIndex_Prev = loopObj.Chord.Manual_Index;
                }
            }

            // Clears the label on each of the four chord buttons.
            for (int iChord = 1; iChord <= chordsCount; iChord++)
            {
                Chords_Objects[iChord].ResetText(string.Empty, 0f);
            }
        }

        public override void Device_ShowGuide(BLL.GuideDescriptor feGuideDesc, Color? color, float intensity)
        {
            if (feGuideDesc.Note != null && feGuideDesc.Note.Chord != null)
            {
                _DEBUG_CHORD_NUMBER_CORRECT = feGuideDesc.Note.Chord.Manual_Index;
            }
        }

        public override Light Device_Guide_Light_Get(int noteIndex)
        {
            return null;
        }

        /// <summary>
        /// Objects with the same name count as the same key, so any object named like "1_4" matches
        /// that key.
        /// </summary>
        public override bool Device_DeviceObject_PointsToSame(GameObject g1, GameObject g2)
        {
            if (g1 == g2)
            {
                return true;
            }

            if (g1.name == g2.name)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Instantiates 24 new key objects with the chord as the outer loop and the string as the
        /// inner loop, giving names "1_1" to "4_6". Each key's wrong-note audio is its string's
        /// AudioSource. Strings_Objects must already be filled by Start_Device.
        /// </summary>
        public override List<BaseDeviceObject> Device_DeviceObject_GetAll()
        {
            _DeviceObjects.Clear();
            for (int i = 1; i <= chordsCount; i++)
            {
                for (int j = 1; j <= stringsCount; j++)
                {
                    GameObject key = (GameObject)Instantiate(Key_Prefab);
                    var o = new BaseDeviceObject
                    {
                        Audio_Wrong = Strings_Objects[j].GetComponent<AudioSource>(),
                        Name = string.Join("_", new string[] { i.ToString(), j.ToString() }),
                        Object = key,
                        Script = key.GetComponent<BaseDeviceObject_Script>(),
                    };
                    key.name = o.Name;
                    (o.Script as GuitarNew_Key).Chord_Index = i;
                    (o.Script as GuitarNew_Key).Chords_Objects = Chords_Objects;
                    (o.Script as GuitarNew_Key).String_Index = j;
                    (o.Script as GuitarNew_Key).Strings_Objects = Strings_Objects;
                    _DeviceObjects.Add(o);
                }
            }

            return _DeviceObjects;
        }

        public override Matrix4x4 Device_CameraProjectionMatrix_16_9
        {
            get
            {
                return _Scale_Matrix;
            }
        }

        private bool isElectric;

        public override void Device_Update()
        {
            base.Device_Update();
            _DestroyNotAliveGuideLines();
        }

        /// <summary>
        /// The removal list is a copy, so entries can be removed from _GuideLines while looping
        /// over it; the GameObject is destroyed before its entry is dropped.
        /// </summary>
        private void _DestroyNotAliveGuideLines()
        {
            {
                var guideLines_ToRemove = this._GuideLines.Where(a1 => !a1.IsAlive).ToList();
                foreach (var loopObj in guideLines_ToRemove)
                {
                    Destroy(loopObj.Instance.gameObject);
                    this._GuideLines.Remove(loopObj);
                }
            }
        }

        /// <summary>
        /// Marks every line dead, then revives or creates one line for each valid pitch in data,
        /// matched by note and pitch with ==. New lines start at the left edge, tinted with their
        /// chord button's body color. Lines still dead after this pass are destroyed by the next
        /// Device_Update.
        /// </summary>
        public override void Device_GuideLine_Process(List<GuideLineData> data)
        {
            foreach (var loopObj in _GuideLines)
            {
                loopObj.IsAlive = false;
            }

            foreach (var feData in data)
            {
                // Create
                foreach (var feData_Pitch in feData.Note.Pitches.Where(a1 => !feData.Note.IsEmptyPitch(a1)))
                {
                    if (feData.Note.IsEmptyPitch(feData_Pitch))
                    {
                        continue;
                    }
                    // Only strings 1 to 6 have a String object to place the line on.
                    if (feData_Pitch.Technical_String < 1 || feData_Pitch.Technical_String > stringsCount)
                    {
                        continue;
                    }
                    if (feData.Note.Chord == null || string.IsNullOrEmpty(feData.Note.Chord.Name))
                    {
                        continue;
                    }
                    GuideLine lineObj = _GuideLines.Where(a1 => a1.Data.Note == feData.Note && a1.Data_Pitch == feData_Pitch).FirstOrDefault();
                    if (lineObj == null)
                    {
                        lineObj = new GuideLine();
                        _GuideLines.Add(lineObj);
                        lineObj.StringNumber = feData_Pitch.Technical_String;
                        lineObj.ChordNumber = feData.Note.Chord.Manual_Index;
                        lineObj.Pos = new Vector3(Convas_Game_TopLeft_Transform.position.x, Strings_Objects[lineObj.StringNumber].transform.position.y, Strings_Objects[lineObj.StringNumber].transform.position.z);
                        UnityEngine.Object prefabObj = Instantiate(GuideLine_Prefab, lineObj.Pos, GuideLine_Prefab.transform.rotation);
                        lineObj.Instance = ((GameObject)prefabObj).GetComponent<GuitarNew_GuideLine>();
                        // The original scale is saved because hidden lines are shrunk to zero and
                        // must be restored when they reappear.
                        lineObj.Instance_OriginalLocalScale = lineObj.Instance.transform.localScale;
                        lineObj.Instance.CD_Cover.color = Chords_Objects[lineObj.ChordNumber].UI_Body_Color(1f);
                        lineObj.Instance.gameObject.transform.parent = Convas_Game_TopLeft_Transform.parent;
                        lineObj.Instance.gameObject.transform.position = lineObj.Pos;
                    }
                    lineObj.Data = feData;
                    lineObj.Data_Pitch = feData_Pitch;
                    lineObj.IsAlive = true;

                    const float lengthShowText = 1f;
                    // During the last second before the line period ends, the chord button shows
                    // the chord name with a 0–1 progress value. For example, secondsToHit equal to
                    // GUIDE_LINE_PERIOD minus 0.25 gives 0.25.
                    float secondsToHit = feData.Note.Manual_Time_StartFromZero - feData.TimePassed_FromZero;
                    if (secondsToHit > GUIDE_LINE_PERIOD - lengthShowText && secondsToHit <= GUIDE_LINE_PERIOD)
                    {
                        Chords_Objects[lineObj.ChordNumber].SetText(feData.Note.Chord.Name, (GUIDE_LINE_PERIOD - secondsToHit) / lengthShowText);
                    }

                    // Update Position
                    if (feData.TimePassed_FromZero > feData.Note.Auto_Time_EndFromZero)
                    {
                        lineObj.Instance.transform.localScale = Vector3.zero;
                        continue;
                    }
                    if (feData.TimePassed_FromZero > feData.Note.Manual_Time_StartFromZero - feData.TimeLength_Guide)
                    {
                        // ePercent is 0 when the guide window opens and 1 at the note start. For
                        // example, with TimeLength_Guide 2 and 0.5 s left, it is 0.75, so the line
                        // sits 75% of the way from the left edge to the hit position. After the
                        // note starts, ePercent exceeds 1 and the line moves past the hit position
                        // until the note ends.
                        float ePercent = 1f - ((feData.Note.Manual_Time_StartFromZero - feData.TimePassed_FromZero) / feData.TimeLength_Guide);

                        float eCalc = ePercent * (Convas_Game_HitPos.transform.position.x - Convas_Game_TopLeft_Transform.transform.position.x);

                        var eCalcX = lineObj.Pos.x + eCalc;
                        lineObj.Instance.transform.localScale = lineObj.Instance_OriginalLocalScale;
                        lineObj.Instance.transform.position = new Vector3(eCalcX, lineObj.Pos.y, lineObj.Pos.z);
                        continue;
                    }
                    // Before the guide window opens, the line exists but is hidden.
                    lineObj.Instance.transform.localScale = Vector3.zero;
                }
            }

            base.Device_GuideLine_Process(data);
        }

        /// <summary>
        /// After the base handles the toggle, every guide line is destroyed and the list emptied.
        /// </summary>
        public override void Device_GuideLine_IsEnabledChanged()
        {
            base.Device_GuideLine_IsEnabledChanged();
            foreach (var loopObj in _GuideLines)
            {
                loopObj.IsAlive = false;
            }
            _DestroyNotAliveGuideLines();
            _GuideLines.Clear();
        }

        protected override void Device_CorrectAnimation_Initialize()
        {
        }

        /// <summary>
        /// Spawns a tinted hit marker under the canvas at the hit point and records its start time
        /// for Update_Device.
        /// </summary>
        protected override void Device_CorrectAnimation_Show(Vector3 hitPoint, Color color)
        {
            GameObject o = Instantiate(Sol2D_Prefab);
            o.transform.parent = Convas_Game_TopLeft_Transform.parent;
            o.transform.position = hitPoint;
            Image img = o.GetComponent<Image>();
            img.color = color;
            _CorrectAnimation_Objects.Add(o, Time.time);
        }

        /// <summary>
        /// Modifies the shared music descriptor before base processing. Any note with more than one
        /// pitch has its pitches replaced by six AUTO pitches on strings 1 to 6, so it gets a guide
        /// line on every string. Notes with one pitch are left as they are.
        /// </summary>
        public override void Device_ProcessNotes(float tempoCredit, float delayStart)
        {
            // Each note with several pitches becomes six string notes.
            {
                if (Device_Music_Descriptor != null)
                {
                    foreach (var loopObj in Device_Music_Descriptor.Notes)
                    {
                        if (loopObj.Pitches != null && loopObj.Pitches.Count > 1)
                        {
                            loopObj.Pitches.Clear();
                            for (int i = 1; i <= stringsCount; i++)
                            {
                                loopObj.Pitches.Add(new PitchDescriptor() { Step = "AUTO", Technical_String = i });
                            }
                        }
                    }
                }
                
            }
            base.Device_ProcessNotes(tempoCredit, delayStart);
        }

        public override void Update_Device()
        {
            // Loops over a copy, so expired entries can be removed from the dictionary during the
            // loop.
            foreach (var loopObj in _CorrectAnimation_Objects.ToList())
            {
                if (Time.time - loopObj.Value > correctAnimationLength)
                {
                    _CorrectAnimation_Objects.Remove(loopObj.Key);
                    Destroy(loopObj.Key);
                    continue;
                }
                // Sets the rotation's y component to the elapsed fraction of the animation and
                // keeps the other components. For example, 0.2 s after creation gives 0.2 / 0.5 =
                // 0.4.
                loopObj.Key.transform.rotation = new Quaternion(loopObj.Key.transform.rotation.x, (Time.time - loopObj.Value) / correctAnimationLength, loopObj.Key.transform.rotation.z, loopObj.Key.transform.rotation.w);
            }
            base.Update_Device();
        }

        /// <summary>
        /// The score coefficient is held only in the UI text; reading it returns whatever that text
        /// currently shows.
        /// </summary>
        public override string Device_Score_Coefficient
        {
            get
            {
                return Score_Coefficient_UI.text;
            }
            set
            {
                Score_Coefficient_UI.text = value;
            }
        }
    }
}
