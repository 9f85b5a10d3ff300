/*
 * Sets up and drives a guitar scene of six string objects with three key objects each, named K1 to
 * K18. Start_Device looks up the lights, picks the plane texture and audio clips for the acoustic
 * or electric variant, and builds one placement record per key. Device_DeviceObject_Name_ByNote
 * maps a pitch's string and fret, in the context of its whole note, onto one of those key names.
 * Device_GuideLine_Process finds or creates one prefab guide line per non-empty pitch, parents it
 * under the key's string object, and stretches and slides it as the note nears. It marks every
 * line dead first and revives only the lines it touches, and the next Device_Update destroys the
 * rest, so only the last Process call before an Update decides which lines survive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Devices{
    public class Guitar : Shared.BaseDevice {
        public GameObject GuideLine_Prefab;//to set in inspector.
        public Texture2D acoustic_Texture;//to set in inspector.
        public Texture2D electric_Texture;//to set in inspector.
        /// <summary>
        /// Scene object found by the name "Plane" in Start_Device; its shared material receives the
        /// acoustic or electric texture.
        /// </summary>
        GameObject guitar_Plane;


        /// <summary>
        /// Set once in Start_Device from the loaded scene's Device_Type and used both for the plane
        /// texture and for the audio folder name.
        /// </summary>
        bool isElectric;
        #region ==========  Designs  ==========
        Color _Color_Green = new Color(20f / 255, 150f / 255, 64f / 255, 1);
        #endregion==========  Designs  ==========

        #region ==========  Audios  ==========
        /// <summary>
        /// Filled with K1..K18 in Start_Device; each name is both a scene object name and a clip
        /// file name under the Songs resource folder.
        /// </summary>
        List<string> _String_Audios = new List<string>();//Dont destroy these names!
        #endregion==========  Audios  ==========

        #region ==========  Child Controls  ==========
        /// <summary>
        /// Index 0 holds "light_1" and index 1 holds "light_2", which Device_Guide_Light_Get
        /// alternates between by note index.
        /// </summary>
        List<Light> _GO_Lights = new List<Light>();
        #endregion==========  Child Controls  ==========

        #region ==========  Devices Keys  ==========
        /// <summary>
        /// One entry per key, K1..K18 in order, built in Start_Device and searched by KeyName when
        /// a new guide line is created.
        /// </summary>
        List<GuideLineKey> _GuideLines_Keys = new List<GuideLineKey>();

        /// <summary>
        /// Placement data for guide lines of one key: Pos_Zero is the key's local anchor under
        /// Parent, and Scale_Length_Max caps a line's Y scale.
        /// </summary>
        private class GuideLineKey{
            public float Scale_Length_Max { get; set; }
            public float Scale_Diameter { get; set; }

            public Vector3 Pos_Zero { get; set; }

            public String KeyName { get; set; }
            public GameObject Parent { get; set; }
        }
        #endregion==========  Devices Keys  ==========

        #region ==========  Devices Video  ==========
        /// <summary>
        /// Filled row by row in the constructor and returned unchanged as the 16:9 camera
        /// projection.
        /// </summary>
        Matrix4x4 _Scale_Matrix = new Matrix4x4();
        #endregion==========  Devices Video  ==========

        #region ==========  Guide Lines  ==========
        /// <summary>
        /// Alpha of a guide line while its note is still ahead, about 0.39; it switches to
        /// _GuideLines_Alpha_On once the line has passed the key.
        /// </summary>
        float _GuideLines_Alpha_Pre = 1f * 100f / 255f;//100;
        float _GuideLines_Alpha_On = 1f * 255f / 255f;//255;
        /// <summary>
        /// Live guide lines, matched to incoming data by note and pitch reference; entries flagged
        /// not alive are destroyed in _DestroyNotAliveGuideLines.
        /// </summary>
        List<GuideLine> _GuideLines = new List<GuideLine>();

        private class GuideLine{
            public Renderer[] UnityObject_Renderers { get; set; }
            /// <summary>
            /// True once the renderers were switched to full alpha, so the colour loop in
            /// Device_GuideLine_Process runs at most once per line.
            /// </summary>
            public bool IsFullRender { get; set; }

            /// <summary>
            /// Cleared for every line at the start of each Device_GuideLine_Process call and set
            /// again only for lines still present in the data.
            /// </summary>
            public bool IsAlive { get; set; }
            public GuideLineKey Key { get; set; }
            public GameObject UnityObject { get; set; }
            public BLL.GuideLineData Data { get; set; }
            public BLL.PitchDescriptor Data_Pitch { get; set; }

            /// <summary>
            /// Start position in the parent string's local space, computed once at creation; each
            /// later update offsets its x from here.
            /// </summary>
            public Vector3 Pos { get; set; }
            /// <summary>
            /// Length of the line as first created, derived from the note length relative to the
            /// guide window; shrinking and growing start from this value.
            /// </summary>
            public float Scale_Y { get; set; }
        }
        #endregion ==========  Guide Lines  ==========

        /// <summary>
        /// Row 3 of (0, 0, -1, 0) puts negated view depth into w, the layout of a perspective
        /// projection matrix.
        /// </summary>
        public Guitar() : base() {
            _Scale_Matrix.SetRow(0, new Vector4(1.08055f, 0.00000f, 0.00000f, 0.00000f));
            _Scale_Matrix.SetRow(1, new Vector4(0.00000f, 1.92098f, 0.00000f, 0.00000f));
            _Scale_Matrix.SetRow(2, new Vector4(0.00000f, 0.00000f, -1.0006f, -0.60018f));
            _Scale_Matrix.SetRow(3, new Vector4(0.00000f, 0.00000f, -1.0000f, 0.00000f));
        }

        #region ==========  Event Regions  ==========
        /// <summary>
        /// Colours and intensities returned to the base class: the first guide colour is white, the
        /// other two are the shared green.
        /// </summary>
        internal override Color _Guide_Light_Color_1{
            get { return Color.white; }
        }
        internal override Color _Guide_Light_Color_2{
            get { return _Color_Green; }
        }
        internal override Color _Guide_Light_Color_3{
            get { return _Color_Green; }
        }

        internal override float _Guide_Intensity_Max{
            get { return 8; }
        }
        internal override float _Guide_StartEarlier_Intensity_Max{
            get { return 1; }
        }
        #endregion ==========  Event Regions  ==========

        #region ==========  Base Functions  ==========
        /// <summary>
        /// Needs the scene to contain light_1, light_2, Plane, K1..K18 with AudioSource components
        /// and String1..String6; GameObject.Find returns null for a missing name and the following
        /// member access then throws.
        /// </summary>
        public override void Start_Device(){
            this.Setting_DeviceId = Menu.Main.Instance.Scene_Loaded.Device_Id;
            // Any other Device_Type value, including null, selects the acoustic texture and audio
            // folder.
            isElectric = Menu.Main.Instance.Scene_Loaded.Device_Type == "Electric";
            {
                _GO_Lights.Add(GameObject.Find("light_1").GetComponent<Light>());
                _GO_Lights.Add(GameObject.Find("light_2").GetComponent<Light>());
            }

            // The bundle is created only when none exists yet, so a bundle already loaded by the
            // menu is reused.
            if(Menu.Main.Bundle == null) Menu.Main._InitializeBundle(Setting_DeviceId);
            this.Setting_Bundle = Menu.Main.Bundle;

            for(int i = 1; i <= 18; i++) _String_Audios.Add("K" + i);
            //plane
            guitar_Plane = GameObject.Find("Plane");
            if(isElectric){
                // Writing to sharedMaterial changes the material every renderer using it shares,
                // not a per-object copy.
                guitar_Plane.GetComponent<Renderer>().sharedMaterial.mainTexture = electric_Texture;
            }else{
                guitar_Plane.GetComponent<Renderer>().sharedMaterial.mainTexture = acoustic_Texture;

            }

            //asign audioclip
            foreach(string _audioName in _String_Audios){
                // For example the electric variant loads "Songs/Guitar_Electric/K5" into the
                // AudioSource of the object named K5; a missing resource leaves the clip null.
                GameObject.Find(_audioName).GetComponent<AudioSource>().clip = Resources.Load<AudioClip>(String.Format("Songs/Guitar_{0}/{1}", isElectric ? "Electric" : "Acoustic", _audioName));
            }

            StartUp_Counter_AudioClip_ResourcePath = @"General/Startup";
            #region ==========  Keys  ==========
            _GuideLines_Keys.Clear();
            // The cases repeat a three-key pattern per string, by x anchor -0.42, -0.204 and
            // 0.002; keys 10 to 18 also get a thicker Scale_Diameter of 0.007.
            for(int i = 1; i <= 18; i++){
                GuideLineKey _key = new GuideLineKey(){
                    Scale_Diameter = 0.005f,
                    KeyName = String.Format("K{0}", i),
                };
                switch(i){
                    case 1:
                        _key.Pos_Zero = new Vector3(-0.42f, 0.0123f, 0.197f);
                        _key.Scale_Length_Max = 0.103f;

                        break;
                    case 2:
                        _key.Pos_Zero = new Vector3(-0.204f, 0.0125f, 0.193f);
                        _key.Scale_Length_Max = 0.100f;

                        break;
                    case 3:
                        _key.Pos_Zero = new Vector3(0.002f, 0.0123f, 0.189f);
                        _key.Scale_Length_Max = 0.092f;

                        break;
                    case 4:
                        _key.Pos_Zero = new Vector3(-0.42f, 0.0123f, 0.197f);
                        _key.Scale_Length_Max = 0.103f;

                        break;
                    case 5:
                        _key.Pos_Zero = new Vector3(-0.204f, 0.0125f, 0.193f);
                        _key.Scale_Length_Max = 0.100f;

                        break;
                    case 6:
                        _key.Pos_Zero = new Vector3(0.002f, 0.0127f, 0.189f);
                        _key.Scale_Length_Max = 0.092f;

                        break;
                    case 7:
                        _key.Pos_Zero = new Vector3(-0.42f, 0.0123f, 0.197f);
                        _key.Scale_Length_Max = 0.103f;

                        break;
                    case 8:
                        _key.Pos_Zero = new Vector3(-0.204f, 0.0125f, 0.193f);
                        _key.Scale_Length_Max = 0.100f;

                        break;
                    case 9:
                        _key.Pos_Zero = new Vector3(0.002f, 0.0127f, 0.19f);
                        _key.Scale_Length_Max = 0.092f;

                        break;
                    #region ==========  7 Stars  ==========
                    case 10:
                        _key.Pos_Zero = new Vector3(-0.42f, 0.0123f, 0.197f);
                        _key.Scale_Length_Max = 0.103f;
                        _key.Scale_Diameter = 0.007f;
                        break;
                    case 11:
                        _key.Pos_Zero = new Vector3(-0.204f, 0.0125f, 0.193f);
                        _key.Scale_Length_Max = 0.100f;
                        _key.Scale_Diameter = 0.007f;
                        break;
                    case 12:
                        _key.Pos_Zero = new Vector3(0.002f, 0.0127f, 0.19f);
                        _key.Scale_Length_Max = 0.092f;
                        _key.Scale_Diameter = 0.007f;
                        break;
                    case 13:
                        _key.Pos_Zero = new Vector3(-0.42f, 0.0123f, 0.197f);
                        _key.Scale_Length_Max = 0.103f;
                        _key.Scale_Diameter = 0.007f;
                        break;
                    case 14:
                        _key.Pos_Zero = new Vector3(-0.204f, 0.0125f, 0.193f);
                        _key.Scale_Length_Max = 0.100f;
                        _key.Scale_Diameter = 0.007f;
                        break;
                    case 15:
                        _key.Pos_Zero = new Vector3(0.002f, 0.0127f, 0.19f);
                        _key.Scale_Length_Max = 0.092f;
                        _key.Scale_Diameter = 0.007f;
                        break;
                    case 16:
                        _key.Pos_Zero = new Vector3(-0.42f, 0.0123f, 0.197f);
                        _key.Scale_Length_Max = 0.103f;
                        _key.Scale_Diameter = 0.007f;
                        break;
                    case 17:
                        _key.Pos_Zero = new Vector3(-0.204f, 0.0125f, 0.193f);
                        _key.Scale_Length_Max = 0.100f;
                        _key.Scale_Diameter = 0.007f;
                        break;
                    case 18:
                        _key.Pos_Zero = new Vector3(0.002f, 0.0127f, 0.19f);
                        _key.Scale_Length_Max = 0.092f;
                        _key.Scale_Diameter = 0.007f;
                        break;
                    #endregion==========  7 Stars  ==========
                }
                // Every anchor is moved 0.01 back on z after the switch, so K1 ends at z 0.187.
                _key.Pos_Zero = new Vector3(_key.Pos_Zero.x, _key.Pos_Zero.y, _key.Pos_Zero.z - 0.01f);
                // Integer division groups keys in threes: K1..K3 go to String1, K4..K6 to String2,
                // and K16..K18 to String6.
                _key.Parent = GameObject.Find(String.Format("String{0}", ((i - 1) / 3) + 1));
                _GuideLines_Keys.Add(_key);
            }
            #endregion==========  Keys  ==========
            #region ==========  Guide Lines  ==========
            // Lines from an earlier session are dropped from the list here; their scene objects
            // are not destroyed by this call.
            _GuideLines.Clear();
            #endregion==========  Guide Lines  ==========
        }
        /// <summary>
        /// Returns "K" plus 3 * (string - 1) + slot, where slot 1..3 picks one of the string's
        /// three keys; an empty Step yields an empty name.
        /// </summary>
        public override string Device_DeviceObject_Name_ByNote(BLL.PitchDescriptor pitch, BLL.NoteDescriptor note) {
            if(String.IsNullOrEmpty(pitch.Step)){
                return String.Empty;
            }

            List<BLL.PitchDescriptor> _pitches = new List<BLL.PitchDescriptor>();
            foreach(var _pitchNote in note.Pitches){
                _pitches.Add(_pitchNote);
            }
            // Sorting a copy by fret lets First() and Last() give the lowest and highest fret of
            // the chord without reordering note.Pitches.
            _pitches.Sort((p1, p2) => p1.Technical_Fret.CompareTo(p2.Technical_Fret));
            var _r = "K";
            // Case one: three or more pitches whose frets cover all three remainders mod 3; the
            // slot then comes from the distance to the lowest fret.
            if(_pitches.Count > 2 && _pitches.Exists(a1 => a1.Technical_Fret % 3 == 0)
                && _pitches.Exists(a2 => a2.Technical_Fret % 3 == 1)
                && _pitches.Exists(a3 => a3.Technical_Fret % 3 == 2)){

                // For frets 7, 8 and 9 on string 2, fret 7 gives K4, fret 8 gives K5 and fret 9,
                // being neither lowest nor lowest plus one, gives K6.
                if(pitch.Technical_Fret == _pitches.First().Technical_Fret){
                    _r += ((3 * (pitch.Technical_String - 1)) + 1);
                }else if(pitch.Technical_Fret == _pitches.First().Technical_Fret + 1){
                    _r += ((3 * (pitch.Technical_String - 1)) + 2);
                }else{
                    _r += ((3 * (pitch.Technical_String - 1)) + 3);
                }
            }else if(_pitches.Count > 2
                && _pitches.First().Technical_Fret == _pitches.Last().Technical_Fret){
                // Case two: three or more pitches all on one fret, so every pitch gets the slot
                // that _KeyName_ByFret derives from that fret.
                _r = _KeyName_ByFret(_r, pitch);
            }else if(_pitches.Count > 2 &&
                (((_pitches.Last().Technical_Fret - _pitches.First().Technical_Fret == 1) && _pitches.First().Technical_Fret % 3 == 0)
                || (_pitches.Last().Technical_Fret - _pitches.First().Technical_Fret == 2 && _pitches.First().Technical_Fret % 3 != 1))){
                // Case three: three or more pitches spanning one fret from a multiple of 3, or two
                // frets from a lowest fret whose remainder is not 1; remainder 0 maps to slot 2, 1
                // to 3 and 2 to 1, so frets 2, 3 and 4 on string 1 give K1, K2 and K3.
                int _t = 0;
                switch(pitch.Technical_Fret % 3){
                    case 0: _t = 2; break;
                    case 1: _t = 3; break;
                    default:
                        _t = 1; break;
                }
                _r += (3 * (pitch.Technical_String - 1)) + (_t);
            }else{
                // Every other note, including any with fewer than three pitches, uses the plain
                // fret-remainder rule.
                _r = _KeyName_ByFret(_r, pitch);
            }
            return _r;
        }

        /// <summary>
        /// Remainder 0 maps to slot 3 and remainders 1 and 2 map to themselves: fret 5 on string 2
        /// gives 3 * 1 + 2, so "K5", and fret 3 on string 1 gives "K3".
        /// </summary>
        string _KeyName_ByFret(string _r, BLL.PitchDescriptor _pitch) {
            if(_pitch.Technical_Fret % 3 == 0){
                _r += ((3 * (_pitch.Technical_String - 1)) + 3);
            }else{
                _r += ((3 * (_pitch.Technical_String - 1)) + (_pitch.Technical_Fret % 3));
            }

            return _r;
        }
        /// <summary>
        /// The hit object's tag is taken as the key name, so colliders must be tagged with their
        /// key's name.
        /// </summary>
        public override string Device_DeviceObject_Name_ByHit(UnityEngine.GameObject objectHited) {
            return objectHited.tag;
        }
        public override void Device_Initialize() {
            Guitar_Key.Initialize(this);
        }
        /// <summary>
        /// Even indexes use light_1 and all others, negative odd ones included, use light_2, so
        /// consecutive notes alternate lights.
        /// </summary>
        public override UnityEngine.Light Device_Guide_Light_Get(int noteIndex) {
            if(noteIndex % 2 == 0) return _GO_Lights[0];
            //else
            return _GO_Lights[1];
        }
        /// <summary>
        /// Besides reference equality, a hit object counts as the same key when its tag equals the
        /// key object's name, checked in either direction.
        /// </summary>
        public override bool Device_DeviceObject_PointsToSame(UnityEngine.GameObject g1, UnityEngine.GameObject g2) {
            if(g1 == g2) return true;
            if(g1.tag == g2.name) return true;
            if(g2.tag == g1.name) return true;
            return false;
        }
        public override List<Shared.BaseDeviceObject> Device_DeviceObject_GetAll() {
            List<Shared.BaseDeviceObject> _result = new List<Shared.BaseDeviceObject>();

            // The same 18 names as in Start_Device; a missing object makes _key null and the
            // GetComponent call throws.
            for(int i = 1; i <= 18; i++){
                GameObject _key = GameObject.Find(String.Format("K{0}", i));
                _result.Add(new Shared.BaseDeviceObject(){
                    Audio_Wrong = _key.GetComponent<AudioSource>(),
                    Name = _key.name,
                    Object = _key,
                    Script = _key.GetComponent<Shared.BaseDeviceObject_Script>()
                });
            }

            return _result;
        }
        #endregion ==========  Base Functions  ==========

        #region ==========  Devices Video  ==========

        public override Matrix4x4 Device_CameraProjectionMatrix_16_9 {
            get {
                return _Scale_Matrix;
            }
        }
        #endregion==========  Devices Video  ==========

        #region ==========  Guide Lines  ==========
        public override void Device_Update() {
            base.Device_Update();

            // Runs after the base update, removing lines the last Device_GuideLine_Process call
            // did not refresh.
            _DestroyNotAliveGuideLines();
        }
        /// <summary>
        /// Collects the dead lines with ToList first because removing from _GuideLines while
        /// enumerating it directly would throw.
        /// </summary>
        void _DestroyNotAliveGuideLines() {
            List<GuideLine> _guideLines_ForDispose = _GuideLines.Where(a1 => !a1.IsAlive).ToList();
            foreach(GuideLine _guideLines_ForDispose_TempData in _guideLines_ForDispose){
                GameObject.DestroyObject(_guideLines_ForDispose_TempData.UnityObject);
                _GuideLines.Remove(_guideLines_ForDispose_TempData);
            }
        }
        /// <summary>
        /// Refreshes or creates lines for the current data and then calls the base; data and its
        /// notes and pitches are matched by reference, so new descriptor objects for the same note
        /// create new lines.
        /// </summary>
        public override void Device_GuideLine_Process(List<BLL.GuideLineData> data) {
            foreach(GuideLine _guideLine in _GuideLines){
                _guideLine.IsAlive = false;
            }

            foreach(BLL.GuideLineData _data in data){
                float _time_Shift = 0;
                // Empty pitches, as judged by the note's IsEmptyPitch, get no line.
                foreach(BLL.PitchDescriptor _data_Pitch in _data.Note.Pitches.Where(a1 => !_data.Note.IsEmptyPitch(a1))){
                    GuideLine _guideLine = _GuideLines.Where(a1 => a1.Data.Note == _data.Note && a1.Data_Pitch == _data_Pitch).FirstOrDefault();

                    if(_guideLine == null){
                        _guideLine = new GuideLine();
                        _GuideLines.Add(_guideLine);
                        // First throws if no key carries the computed name, for instance when the
                        // name is empty.
                        _guideLine.Key = _GuideLines_Keys.First(a1 => a1.KeyName == Device_DeviceObject_Name_ByNote(_data_Pitch, _data.Note));//get Key by Pitch

                        // Computed for the first new line of a note and reused for its later
                        // pitches: a note lasting half the guide window on a key with
                        // Scale_Length_Max 0.103 gives 0.0515; if that line already existed, the
                        // next new line computes it instead.
                        if(_time_Shift == 0) _time_Shift = _data.Note.Manual_Time_Length_GetForGuideLine() / _data.TimeLength_Guide * _guideLine.Key.Scale_Length_Max;
                        // Start x is Pos_Zero.x - Scale_Length_Max - Scale_Y; for K1 with Scale_Y
                        // 0.05 that is -0.41 (after the z shift x is still -0.42) minus 0.153, so
                        // -0.573.
                        _guideLine.Scale_Y = _time_Shift;

                        //set position according maximum scale
                        _guideLine.Pos = new Vector3(_guideLine.Key.Pos_Zero.x - (_guideLine.Key.Scale_Length_Max - _guideLine.Scale_Y) - (_guideLine.Scale_Y * 2), _guideLine.Key.Pos_Zero.y, _guideLine.Key.Pos_Zero.z);

                        UnityEngine.Object _go = UnityEngine.Object.Instantiate(GuideLine_Prefab,
                            _guideLine.Pos,
                            GuideLine_Prefab.transform.rotation);
                        _guideLine.UnityObject = (GameObject)_go;
                        _guideLine.UnityObject.transform.parent = _guideLine.Key.Parent.transform;
                        // The instantiate position is in world space, so after parenting the same
                        // vector is applied again as the local position under the string object.
                        _guideLine.UnityObject.transform.localPosition = _guideLine.Pos;
                        _guideLine.UnityObject.transform.localRotation = GuideLine_Prefab.transform.localRotation;
                        _guideLine.UnityObject.transform.localScale = new Vector3(_guideLine.UnityObject.transform.localScale.x, _guideLine.Scale_Y, _guideLine.UnityObject.transform.localScale.z);

                        // Reading Renderer.material gives each renderer its own material instance,
                        // so changing alpha here affects only this line.
                        _guideLine.UnityObject_Renderers = _guideLine.UnityObject.GetComponentsInChildren<Renderer>();
                        _guideLine.IsFullRender = false;
                        foreach(Renderer _a_Render in _guideLine.UnityObject_Renderers){
                            Color _newColor = _a_Render.material.color;
                            _newColor.a = _GuideLines_Alpha_Pre;
                            _a_Render.material.color = _newColor;
                        }
                    }

                    // Refreshed on every call, including for lines that already existed, so the
                    // checks below always use the latest time values.
                    _guideLine.Data = _data;
                    _guideLine.Data_Pitch = _data_Pitch;
                    _guideLine.IsAlive = true;

                    // True once the current time is inside the guide window that ends at the
                    // note's start; before that the line is kept at zero Y scale and hidden.
                    if(_data.TimePassed_FromZero > _data.Note.Manual_Time_StartFromZero - _data.TimeLength_Guide){

                        float _newScale_Y = _guideLine.Scale_Y;
                        // Progress through the window scaled to 2 * Scale_Length_Max: with a
                        // window of 2 and time 0.5 into it, Scale_Length_Max 0.103 gives a shift
                        // of 0.0515; TimeLength_Guide must be nonzero.
                        float _shift = (_data.TimePassed_FromZero - (_data.Note.Manual_Time_StartFromZero - _data.TimeLength_Guide)) / _data.TimeLength_Guide
                            * (_guideLine.Key.Scale_Length_Max * 2);
                        float _newPos_x = _guideLine.Pos.x + _shift;

                        // Growing phase: the line enters at half the shift and its x moves by
                        // shift + Scale_Y - new scale; with Scale_Y 0.05 and shift 0.0515 the
                        // scale becomes 0.02575 and x goes from -0.573 to -0.49725.
                        if(_shift < 2 * _guideLine.Scale_Y){
                            _newScale_Y = _shift / 2;
                            _newPos_x += _guideLine.Scale_Y - (2 * _newScale_Y) + _newScale_Y;
                        }else if(_shift > 2 * _guideLine.Key.Scale_Length_Max){
                            // Shrinking phase after the note start: scale loses half the
                            // overshoot, not below 0; a shift of 0.2472 on a 0.103 key gives 0.05
                            // - 0.0206 = 0.0294, and the line switches to full alpha once.
                            _newScale_Y = Mathf.Max(0, _guideLine.Scale_Y - (_shift - (2 * _guideLine.Key.Scale_Length_Max)) / 2);
                            _newPos_x -= _guideLine.Scale_Y - _newScale_Y;

                            if(!_guideLine.IsFullRender){
                                _guideLine.IsFullRender = true;
                                foreach(Renderer _a_Render in _guideLine.UnityObject_Renderers){
                                    Color _newColor = _a_Render.material.color;
                                    _newColor.a = _GuideLines_Alpha_On;
                                    _a_Render.material.color = _newColor;
                                }
                            }

                        }
                        // A note longer than the guide window gives a Scale_Y above the key
                        // maximum; the scale is then capped and x pinned to the key's anchor.
                        float _newScale_Y_max = Mathf.Min(_newScale_Y, _guideLine.Key.Scale_Length_Max);
                        if(_newScale_Y != _newScale_Y_max) {
                            _newScale_Y = _newScale_Y_max;
                            _newPos_x = _guideLine.Key.Pos_Zero.x;
                        }

                        _guideLine.UnityObject.transform.localScale = new Vector3(_guideLine.UnityObject.transform.localScale.x, _newScale_Y, _guideLine.UnityObject.transform.localScale.z);
                        _guideLine.UnityObject.transform.localPosition = new Vector3(_newPos_x, _guideLine.Pos.y, _guideLine.Pos.z);
                    }else{
                        // Only the Y scale is zeroed; position stays at the start value until the
                        // guide window opens.
                        _guideLine.UnityObject.transform.localScale = new Vector3(_guideLine.UnityObject.transform.localScale.x, 0, _guideLine.UnityObject.transform.localScale.z);
                    }
                }
            }

            // The base is called after the local lines are updated, with the same data list.
            base.Device_GuideLine_Process(data);
        }
        /// <summary>
        /// Marks every line dead and destroys it at once, so no guide line outlives a change of the
        /// enabled setting.
        /// </summary>
        public override void Device_GuideLine_IsEnabledChanged() {
            base.Device_GuideLine_IsEnabledChanged();

            foreach(GuideLine _guideLine in _GuideLines){
                _guideLine.IsAlive = false;
            }
            _DestroyNotAliveGuideLines();
            _GuideLines.Clear();
        }
        #endregion ==========  Guide Lines  ==========
    }
}
