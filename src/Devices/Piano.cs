/*
 * Drives a thirteen-key piano device. It maps note pitches to the key objects K1 to K13,
 * alternates two scene lights for note guidance, supplies a fixed projection matrix, and animates
 * one guide bar per pitch that falls toward its key. Start_Device must run first, because it
 * builds the per-key geometry list that guide-line processing later looks up by key name.
 * Device_GuideLine_Process marks every bar dead, then revives or spawns bars for the notes it is
 * given and positions them by elapsed time. The next Device_Update destroys the bars still marked
 * dead, and toggling guide lines destroys all of them at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLL;
using Shared;
using UnityEngine;

namespace Devices
{
    public class Piano : BaseDevice
    {
        /// <summary>
        /// Template cloned for each new bar. Every clone takes its z position and rotation from
        /// this template, and only the clone's y scale is overwritten.
        /// </summary>
        public GameObject GuideLine_Prefab;

        #region Device Methods

        /// <summary>
        /// Index 0 holds light_1 and index 1 holds light_2. Start_Device fills the list, and
        /// Device_Guide_Light_Get picks from it by note parity.
        /// </summary>
        private List<Light> _GO_Lights = new List<Light>();

        public override void Start_Device()
        {
            // Requires Main.Instance and its Scene_Loaded to be non-null when the device starts.
            this.Setting_DeviceId = Menu.Main.Instance.Scene_Loaded.Device_Id;

            // GameObject.Find returns null when no active object has the name, so both lights must
            // be active in the scene, or GetComponent throws.
            this._GO_Lights.Add(GameObject.Find("light_1").GetComponent<Light>());
            this._GO_Lights.Add(GameObject.Find("light_2").GetComponent<Light>());

            // When no bundle has been set, data is initialized for this device id, and then
            // whatever Main.Bundle holds is copied.
            if (Menu.Main.Bundle == null)
            {
                Menu.Main._InitializeBundle(this.Setting_DeviceId);
            }
            this.Setting_Bundle = Menu.Main.Bundle;
            this.StartUp_Counter_AudioClip_ResourcePath = "General/Startup";

            // Cleared first so a repeated Start_Device adds no duplicate keys. Every key gets the
            // same top value (Pos_Y_Zero 1) and the same full bar height (Scale_Max 0.46).
            this._GuideLines_Keys.Clear();
            for (int i = 1; i <= 13; i++)
            {
                GuideLineKey gl_k = new GuideLineKey
                {
                    Pos_Y_Zero = 1,
                    Scale_Max = 0.46f,
                    KeyName = string.Format("K{0}", i)
                };
                // Fixed x table per key column. For example, K6 gets 2.86, which becomes 2.92
                // after the shared 0.06 shift below.
                switch (i)
                {
                    case 1: gl_k.Pos_X = 3.585f; break;
                    case 2: gl_k.Pos_X = 3.955f; break;
                    case 3: gl_k.Pos_X = 1.9f; break;
                    case 4: gl_k.Pos_X = 2.28f; break;
                    case 5: gl_k.Pos_X = 2.665f; break;
                    case 6: gl_k.Pos_X = 2.86f; break;
                    case 7: gl_k.Pos_X = 3.209f; break;
                    case 8: gl_k.Pos_X = 3.754f; break;
                    case 9: gl_k.Pos_X = 2.079f; break;
                    case 10: gl_k.Pos_X = 2.463f; break;
                    case 11: gl_k.Pos_X = 3.012f; break;
                    case 12: gl_k.Pos_X = 3.38f; break;
                    case 13: gl_k.Pos_X = 4.125f; break;
                    default: break;
                }
                gl_k.Pos_X += 0.06f;

                this._GuideLines_Keys.Add(gl_k);
            }

            this._GuideLines.Clear();
        }

        /// <summary>
        /// Builds a lookup key from the step, adding "#" only when Alter is 1. Any other Alter
        /// falls back to the natural note, so D with Alter -1 maps to D and K4. Spellings with no
        /// entry, such as E# or B#, return null. Octave only matters for the high C case.
        /// </summary>
        public override string Device_DeviceObject_Name_ByNote(BLL.PitchDescriptor pitch, NoteDescriptor note)
        {
            string key = pitch.Step;
            if (pitch.Alter == 1)
            {
                key += "#";
            }
            // Any C at octave 5 or above maps to the single high C key K13 (right of B), even if
            // sharp, because the key is overwritten after the "#" is added.
            if (pitch.Step == "C" && pitch.Octave >= 5)
            {
                key = "C-";
            }

            string deviceObjectName = string.Empty;
            switch (key)
            {
                case "A":
                    deviceObjectName = "K1";
                    break;
                case "A#":
                    deviceObjectName = "K8";
                    break;
                case "C":
                    {
                        deviceObjectName = "K3";
                        break;
                    }
                case "C#":
                    {
                        deviceObjectName = "K9";
                        break;
                    }
                case "D":
                    {
                        deviceObjectName = "K4";
                        break;
                    }
                case "D#":
                    {
                        deviceObjectName = "K10";
                        break;
                    }
                case "E":
                    {
                        deviceObjectName = "K5";
                        break;
                    }
                case "F":
                    {
                        deviceObjectName = "K6";
                        break;
                    }
                case "F#":
                    {
                        deviceObjectName = "K11";
                        break;
                    }
                case "G":
                    {
                        deviceObjectName = "K7";
                        break;
                    }
                case "G#":
                    {
                        deviceObjectName = "K12";
                        break;
                    }
                case "B":
                    {
                        deviceObjectName = "K2";
                        break;
                    }
                case "C-":
                    {
                        deviceObjectName = "K13";
                        break;
                    }
                default:
                    deviceObjectName = null;
                    break;
            }
            return deviceObjectName;
        }

        /// <summary>
        /// A hit is identified by the object's tag, not its name.
        /// </summary>
        public override string Device_DeviceObject_Name_ByHit(GameObject objectHited)
        {
            return objectHited.tag;
        }

        public override void Device_Initialize()
        {
            Piano_Key.Initialize(this);
        }

        /// <summary>
        /// Alternates by note index: notes 0, 1 and 2 get light_1, light_2 and light_1.
        /// </summary>
        public override Light Device_Guide_Light_Get(int noteIndex)
        {
            if (noteIndex % 2 == 0)
                return _GO_Lights[0];
            else
                return _GO_Lights[1];
        }

        /// <summary>
        /// Distinct objects that share a name count as the same key.
        /// </summary>
        public override bool Device_DeviceObject_PointsToSame(GameObject g1, GameObject g2)
        {
            if (g1 == g2) return true;
            if (g1.name == g2.name) return true;
            return false;
        }

        /// <summary>
        /// Builds a fresh list for K1 to K13 in order on each call. Each key must be an active
        /// scene object, or Find returns null and the property reads throw. The key's AudioSource
        /// becomes its wrong-press sound.
        /// </summary>
        public override List<BaseDeviceObject> Device_DeviceObject_GetAll()
        {
            List<BaseDeviceObject> result = new List<BaseDeviceObject>();

            for (int i = 1; i <= 13; i++)
            {
                var gameObj = GameObject.Find(string.Format("K{0}", i));
                result.Add(
                    new BaseDeviceObject
                    {
                        Audio_Wrong = gameObj.GetComponent<AudioSource>(),
                        Name = gameObj.name,
                        Object = gameObj,
                        Script = gameObj.GetComponent<BaseDeviceObject_Script>()
                    }
                );
            }

            return result;
        }

        private Matrix4x4 _Scale_Matrix = new Matrix4x4();
        public Piano()
        {
            // Row 3 is (0, 0, 0, 1), so the matrix is affine and applies no perspective divide. It
            // scales x by 0.75 and y by 1.33333, and maps z linearly with scale -0.002 and offset
            // -1.0006.
            _Scale_Matrix.SetRow(0, new Vector4(0.75f, 0, 0, 0));
            _Scale_Matrix.SetRow(1, new Vector4(0, 1.33333f, 0, 0));
            _Scale_Matrix.SetRow(2, new Vector4(0, 0, -0.002f, -1.0006f));
            _Scale_Matrix.SetRow(3, new Vector4(0, 0, 0, 1));
        }
        public override Matrix4x4 Device_CameraProjectionMatrix_16_9
        {
            get { return _Scale_Matrix; }
        }

        public override void Device_Update()
        {
            base.Device_Update();
            // Removes the bars that the latest Device_GuideLine_Process did not revive.
            _DestroyNotAliveGuideLines();
        }
        private void _DestroyNotAliveGuideLines()
        {
            // ToList snapshots the dead bars, so removing them from _GuideLines inside the loop
            // does not break the enumeration.
            foreach (var t in _GuideLines.Where(a1 => a1.IsAlive == false).ToList())
            {
                DestroyObject(t.UnityObject);
                _GuideLines.Remove(t);
            }
        }
        /// <summary>
        /// Mark and sweep. Every bar is first marked dead, and only bars matched to an entry in
        /// data stay alive. Each non-empty pitch of a note gets its own bar.
        /// </summary>
        public override void Device_GuideLine_Process(List<GuideLineData> data)
        {
            foreach (var item in _GuideLines) item.IsAlive = false;

            foreach (var feData in data)
            {
                // Reset per note, so all pitches of a chord spawned in this call share one height.
                float scaleBase = 0f;
                foreach (var feData_Pitch in feData.Note.Pitches.Where(a1 => !feData.Note.IsEmptyPitch(a1)))
                {
                    var t = _GuideLines.Where(a1 => a1.Data.Note == feData.Note && a1.Data_Pitch == feData_Pitch).FirstOrDefault();
                    if (t == null)
                    {
                        t = new GuideLine();
                        _GuideLines.Add(t);

                        // First throws when the pitch maps to null or to a name with no key entry,
                        // so every incoming pitch must fit the 13 keys.
                        t.Key = _GuideLines_Keys.Where(a1 => a1.KeyName == Device_DeviceObject_Name_ByNote(feData_Pitch, feData.Note)).First();

                        if (scaleBase == 0f)
                        {
                            // Height is the note's guide length as a fraction of the guide window,
                            // times the full height. A length of 0.5 in a window of 1 gives 0.5 /
                            // 1 * 0.46 = 0.23.
                            scaleBase = (feData.Note.Manual_Time_Length_GetForGuideLine()) / feData.TimeLength_Guide * t.Key.Scale_Max;
                        }

                        t.Scale_Y = scaleBase;
                        // Lowers the spawn position by the unused height: with height 0.23, Pos_Y
                        // = 1 - (0.46 - 0.23) = 0.77.
                        t.Pos_Y = t.Key.Pos_Y_Zero - (t.Key.Scale_Max - t.Scale_Y);

                        var gl = (GameObject)Instantiate(GuideLine_Prefab,
                                new Vector3(t.Key.Pos_X, t.Pos_Y, GuideLine_Prefab.transform.position.z),
                                GuideLine_Prefab.transform.rotation);

                        t.UnityObject = gl;
                        t.UnityObject.transform.localScale = new Vector3(t.UnityObject.transform.localScale.x,
                            t.Scale_Y, t.UnityObject.transform.localScale.z);

                        t.UnityObject_Renderers = t.UnityObject.GetComponentsInChildren<Renderer>();

                        
                        // New bars start faint at alpha 50/255 and switch to full alpha once they
                        // reach their target.
                        t.IsFullRender = false;
                        foreach (var lineRenderer in t.UnityObject_Renderers)
                        {
                            Color c = lineRenderer.material.color;
                            c.a = _GuideLines_Alpha_Pre;
                            lineRenderer.material.color = c;
                        }
                    }
                    // Data and pitch are refreshed on each call so the timing read below is
                    // current. IsAlive keeps the bar through the next sweep.
                    t.Data = feData;
                    t.Data_Pitch = feData_Pitch;
                    t.IsAlive = true;

                    // Movement starts only once the elapsed time enters the guide window before
                    // the note's start. Until then the bar stays at its spawn position.
                    if (feData.TimePassed_FromZero > feData.Note.Manual_Time_StartFromZero - feData.TimeLength_Guide)
                    {
                        // Fraction of the window elapsed, 1 at the note's start. Start 10, window
                        // 2 and elapsed 9 give 1 - 1/2 = 0.5. The bar travels 2 * Scale_Max over
                        // the window, so at 0.5 it has dropped 0.46.
                        float percentOfJob = 1 - ((feData.Note.Manual_Time_StartFromZero - feData.TimePassed_FromZero) / feData.TimeLength_Guide);
                        float goSize = percentOfJob * t.Key.Scale_Max * 2;
                        // Because Pos_Y_Zero is 1, cur_Y meets this target exactly at note start.
                        // With height 0.23, both equal -0.15 (0.77 - 0.92).
                        float desiredPos = 1 - (2 * t.Key.Scale_Max) - (t.Key.Scale_Max - t.Scale_Y);
                        float cur_Y = t.Pos_Y - goSize;
                        float scaleY = t.Scale_Y;
                        // Past the target, the bar shrinks by half the overshoot and is raised by
                        // the height it lost. This is computed from the spawn height, so it does
                        // not accumulate. Elapsed 11 gives cur_Y -0.61 and an overshoot of 0.46,
                        // so scaleY = max(0, 0.23 - 0.23) = 0 and cur_Y becomes -0.38.
                        if (cur_Y < desiredPos)
                        {
                            scaleY = Mathf.Max(0, t.Scale_Y - ((desiredPos - cur_Y) / 2));
                            cur_Y += t.Scale_Y - scaleY;

                            if (t.IsFullRender == false)
                            {
                                t.IsFullRender = true;
                                foreach (var lineRenderer in t.UnityObject_Renderers)
                                {
                                    Color c = lineRenderer.material.color;
                                    c.a = _GuideLines_Alpha_On;
                                    lineRenderer.material.color = c;
                                }
                            }
                        }

                        // Scale is rewritten only while shrinking; t.Scale_Y keeps the spawn
                        // height.
                        if (scaleY != t.Scale_Y)
                        {
                            t.UnityObject.transform.localScale = new Vector3(t.UnityObject.transform.localScale.x,
                                scaleY, t.UnityObject.transform.localScale.z);
                        }
                        t.UnityObject.transform.position = new Vector3(t.UnityObject.transform.position.x,
                            cur_Y, t.UnityObject.transform.position.z);
                    }
                }
            }

            base.Device_GuideLine_Process(data);
        }
        /// <summary>
        /// Destroys every bar immediately instead of waiting for the next sweep.
        /// </summary>
        public override void Device_GuideLine_IsEnabledChanged()
        {
            base.Device_GuideLine_IsEnabledChanged();

            foreach (var item in _GuideLines)
            {
                item.IsAlive = false;
            }
            _DestroyNotAliveGuideLines();

            this._GuideLines.Clear();
        }

        /// <summary>
        /// One spawned bar for one pitch of one note. Pos_Y and Scale_Y hold the spawn values that
        /// all later movement is computed from. IsFullRender records whether alpha was already
        /// raised.
        /// </summary>
        class GuideLine
        {
            public Renderer[] UnityObject_Renderers { get; set; }
            public bool IsFullRender { get; set; }

            public bool IsAlive { get; set; }
            public GuideLineKey Key { get; set; }
            public GameObject UnityObject { get; set; }

            public GuideLineData Data { get; set; }
            public PitchDescriptor Data_Pitch { get; set; }
            public float Pos_Y { get; set; }
            public float Scale_Y { get; set; }
        }
        /// <summary>
        /// Fixed geometry for one key column, found by matching KeyName to the name returned for a
        /// pitch.
        /// </summary>
        class GuideLineKey
        {
            public float Scale_Max { get; set; }
            public float Pos_X { get; set; }
            public float Pos_Y_Zero { get; set; }

            public String KeyName { get; set; }
        }

        private List<GuideLineKey> _GuideLines_Keys = new List<GuideLineKey>();
        private List<GuideLine> _GuideLines = new List<GuideLine>();

        /// <summary>
        /// Alpha before the bar reaches its target (about 0.196) and after.
        /// </summary>
        private float _GuideLines_Alpha_Pre = 50.0f / 255;
        private float _GuideLines_Alpha_On = 1;

        #endregion
    }
}
