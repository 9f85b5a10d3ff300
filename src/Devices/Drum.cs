/*
 * Turns a note's instrument id into one of the pad names K1 to K5 and draws one guide marker per
 * matching pitch that slides toward its pad as the note's start approaches. Start_Device must run
 * first: it loads the lights and the bundle and builds the eight per-pad placement keys that
 * marker creation looks up. Each Device_GuideLine_Process call marks every marker dead, then
 * revives or creates one per note and pitch pair in the data and sets its scale, position and
 * colour from the elapsed time. Device_Update later destroys any marker the latest call did not
 * revive, so both methods share _GuideLines. Device_Initialize hands this device to Drum_Key as
 * the pads' shared device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Shared;
using BLL;
using UnityEngine;
using Menu;

namespace Devices
{
    public class Drum : BaseDevice
    {
        /// <summary>
        /// Filled in Start_Device with light_1 then light_2; Device_Guide_Light_Get indexes both
        /// entries, so it fails if called before Start_Device.
        /// </summary>
        private List<Light> _GO_Lights = new List<Light>();

        #region GuideLines

        /// <summary>
        /// Placement template for one pad. Pos_Zero is the marker's local position under Parent,
        /// LengthInScene is the full distance it travels along x, and Scale is the uniform scale it
        /// gets once visible.
        /// </summary>
        private class GuideLineKey
        {
            public float LengthInScene { get; set; }
            public float Scale{ get; set; }

            public Vector3 Pos_Zero { get; set; }

            public string KeyName { get; set; }

            public GameObject Parent { get; set; }
        }

        /// <summary>
        /// One on-screen marker per note and pitch pair. IsAlive is cleared at the start of each
        /// process call and set again only for pairs still present in the data.
        /// </summary>
        private class GuideLine
        {

            public bool IsAlive { get; set; }

            public GuideLineKey Key { get; set; }

            public GameObject UnityObject { get; set; }

            public GuideLineData Data { get; set; }

            public PitchDescriptor Data_Pitch { get; set; }

            public Vector3 Pos { get; set; }
        }

        /// <summary>
        /// Holds K1 to K8 after Start_Device. Markers are matched to keys by KeyName with First, so
        /// a pad name without a key here throws.
        /// </summary>
        private List<GuideLineKey> _GuideLines_Keys = new List<GuideLineKey>();

        public GameObject GuideLine_Prefab;

        /// <summary>
        /// Group 2 is the digit run after "E", which Device_DeviceObject_Name_ByNote maps to a pad.
        /// </summary>
        private Regex _Device_Key_GetSceneName_Regex = new Regex("P(\\d+)\\-E(\\d+)\\-V(\\d+)");
        #endregion

        #region New Camera Projection Matrix

        /// <summary>
        /// Set once in the constructor and returned unchanged by
        /// Device_CameraProjectionMatrix_16_9.
        /// </summary>
        private Matrix4x4 _Scale_Matrix = new Matrix4x4();

        public Drum()
        {
            _Scale_Matrix.SetRow(0, new Vector4(1.20629f, 0, 0, 0));
            _Scale_Matrix.SetRow(1, new Vector4(0, 2.14451f, 0, 0));
            _Scale_Matrix.SetRow(2, new Vector4(0, 0, -1.00060f, -0.60018f));
            _Scale_Matrix.SetRow(3, new Vector4(0, 0, -1, 0));
        }
        #endregion


        /// <summary>
        /// Example: an id of "P2-E7-V1" matches, group 2 parses to 7, and the result is "K2". An
        /// empty id or one that does not match returns an empty string, and the numbers 2, 3, 4 and
        /// anything above 9 return null; the guide-line code skips pitches in both cases. A digit
        /// run too long for int makes int.Parse throw an OverflowException.
        /// </summary>
        public override string Device_DeviceObject_Name_ByNote(PitchDescriptor pitch, NoteDescriptor note)
        {
            string output = string.Empty;
            string instrumentInstanceId = pitch.Instrument_Id;
            if (!string.IsNullOrEmpty(instrumentInstanceId))
            {
                Match match = _Device_Key_GetSceneName_Regex.Match(instrumentInstanceId);
                if (match.Success)
                {
                    int keyNumber = int.Parse(match.Groups[2].Value);
                    switch (keyNumber)
                    {
                        case 8:
                        case 9:
                            output = "K1";
                            break;
                        case 7:
                            output = "K2";
                            break;
                        case 5:
                        case 6:
                            output = "K3";
                            break;
                        case 1:
                            output = "K4";
                            break;
                        case 0:
                            output = "K5";
                            break;
                        default:
                            output = null;
                            break;
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// The hit object's tag is used as its pad name, which Device_DeviceObject_PointsToSame
        /// pairs with object names.
        /// </summary>
        public override string Device_DeviceObject_Name_ByHit(GameObject objectHited)
        {
            return objectHited.tag;
        }

        public override void Device_Initialize()
        {
            Drum_Key.Initialize(this);
        }

        /// <summary>
        /// Even indexes use light_1 and the rest use light_2. A negative odd index gives a
        /// remainder of -1, so it also uses light_2.
        /// </summary>
        public override Light Device_Guide_Light_Get(int noteIndex)
        {
            if (noteIndex % 2 == 0)
            {
                return _GO_Lights[0];
            }
            return _GO_Lights[1];
        }
        /// <summary>
        /// Two objects also count as the same when one's name equals the other's tag. For example,
        /// an object tagged K3 matches the pad object named K3, in either argument order.
        /// </summary>
        public override bool Device_DeviceObject_PointsToSame(GameObject g1, GameObject g2)
        {
            if (g1 == g2)
            {
                return true;
            }
            if (g1.name == g2.tag)
            {
                return true;
            }
            if (g2.name == g1.tag)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// The order matters: the device id must be set before the bundle is initialized with it,
        /// and the bundle is built only when Main does not already hold one. GameObject.Find
        /// returns null for a missing light, and the chained GetComponent then throws.
        /// </summary>
        public override void Start_Device()
        {
            Setting_DeviceId = Menu.Main.Instance.Scene_Loaded.Device_Id;
            _GO_Lights.Add(GameObject.Find("light_1").GetComponent<Light>());
            _GO_Lights.Add(GameObject.Find("light_2").GetComponent<Light>());
            if (Main.Bundle == null)
            {
                Main._InitializeBundle(Setting_DeviceId);
            }
            Setting_Bundle = Main.Bundle;

            StartUp_Counter_AudioClip_ResourcePath = "General/Startup";

            #region GuideLines
            // Clearing first keeps the list at eight keys if Start_Device runs again. Every key
            // gets length 0.07 and scale 0.006, and K5 then overrides its scale to 0.008.
            _GuideLines_Keys.Clear();
            for (int i = 1; i <= 8; i++)
            {
                GuideLineKey key = new GuideLineKey
                {
                    KeyName = string.Format("K{0}", i),
                    LengthInScene = 0.07f,
                    Scale = 0.006f
                };
                switch (i)
                {
                    case 1:
                        key.Pos_Zero = new Vector3(0.1635f, 0.0038f, -0.09275892f);
                        break;
                    case 2:
                        key.Pos_Zero = new Vector3(0.0619f, 0.0768f, 0.0073f);
                        break;
                    case 3:
                        key.Pos_Zero = new Vector3(-0.0743f, 0.0685f,0.0225f);
                        break;
                    case 4:
                        key.Pos_Zero = new Vector3(-0.1435f, 0.0311f, -0.0896f);
                        break;
                    case 5:
                        key.Pos_Zero = new Vector3(-0.011f, -0.099f,-0.0356f);
                        key.Scale = 0.008f;
                        break;
                    case 6:
                        key.Pos_Zero = new Vector3(0.152f, 0.141f, 0.029f);
                        break;
                    case 7:
                        key.Pos_Zero = new Vector3(-0.1594f, 0.1242f, 0.0186f);
                        break;
                    case 8:
                        key.Pos_Zero = new Vector3(-0.2291f, 0.0783f, -0.0678f);
                        break;
                    default:
                        break;
                }
                // Every key gets the same Shadows object, so each Pos_Zero is a position in that
                // object's local space.
                key.Parent = GameObject.Find("Shadows");
                _GuideLines_Keys.Add(key);
            }

            // The device starts with no markers, so the first process call creates them all.
            _GuideLines.Clear();
            #endregion
        }

        /// <summary>
        /// Runs the base update first, then removes markers the most recent
        /// Device_GuideLine_Process call left dead.
        /// </summary>
        public override void Device_Update()
        {
            base.Device_Update();

            _DestroyNotAliveGuideLines();
        }

        #region _DestroyNotAliveGuideLines

        /// <summary>
        /// The dead markers are copied into a list first, because removing from _GuideLines while
        /// the query is still enumerating it would throw.
        /// </summary>
        private void _DestroyNotAliveGuideLines()
        {
            List<GuideLine> realGuideLinesToDestroy = (from a in _GuideLines where !a.IsAlive select a).ToList();
            foreach (var guideLine in realGuideLinesToDestroy)
            {
                GameObject.DestroyObject(guideLine.UnityObject);
                _GuideLines.Remove(guideLine);
            }
        }
        #endregion

        #region GuideLine

        /// <summary>
        /// The two colours differ only in alpha: about 0.59 while the marker approaches, and fully
        /// opaque once it is near full length.
        /// </summary>
        private Color _GuideLines_Color_Pre = new Color(92f / 255f, 79f / 255f, 1f, 150f / 255f);
        private Color _GuideLines_Color_On = new Color(92f / 255f, 79f/255f, 1f, 1f);
        private List<GuideLine> _GuideLines = new List<GuideLine>();

        /// <summary>
        /// Uses mark and sweep: markers whose note and pitch no longer appear in data stay dead
        /// here and are destroyed on the next Device_Update.
        /// </summary>
        public override void Device_GuideLine_Process(List<GuideLineData> data)
        {
            foreach (var item in _GuideLines)
            {
                item.IsAlive = false;
            }

            foreach (GuideLineData feData in data)
            {
                // A pitch that maps to no pad (null or empty name) gets no marker.
                foreach (PitchDescriptor feData_Pitch in from a1 in feData.Note.Pitches where !feData.Note.IsEmptyPitch(a1) && !string.IsNullOrEmpty(Device_DeviceObject_Name_ByNote(a1, feData.Note)) select a1)
                {
                    // The note and pitch are matched by reference, so a new GuideLineData for the
                    // same note and pitch reuses the existing marker.
                    GuideLine real = (from a1 in _GuideLines where a1.Data.Note == feData.Note && a1.Data_Pitch == feData_Pitch select a1).FirstOrDefault();
                    if (real == null)
                    {
                        real = new GuideLine();
                        _GuideLines.Add(real);
                        // The pad name comes from the same mapping used in the filter above, so it
                        // is one of K1 to K5. Those keys exist once Start_Device has run.
                        real.Key = (from a1 in _GuideLines_Keys where a1.KeyName == Device_DeviceObject_Name_ByNote(feData_Pitch, feData.Note) select a1).First();
                        real.Pos = real.Key.Pos_Zero;

                        // The marker is created, reparented under the key's Parent, and then given
                        // its local position, so Pos_Zero is applied relative to Shadows rather
                        // than the world.
                        GameObject go = GameObject.Instantiate(GuideLine_Prefab, real.Pos, GuideLine_Prefab.transform.rotation) as GameObject;
                        real.UnityObject = go;
                        real.UnityObject.transform.parent = real.Key.Parent.transform;
                        real.UnityObject.transform.localPosition = real.Pos;
                        real.UnityObject.transform.localRotation = GuideLine_Prefab.transform.localRotation;

                        Renderer rr = real.UnityObject.GetComponent<Renderer>();
                        // A new marker starts in the semi-transparent colour and turns opaque only
                        // near the end of its approach.
                        rr.material.color = _GuideLines_Color_Pre;
                    }
                    // Data is replaced on every call so the timing checks below use the current
                    // elapsed time.
                    real.Data = feData;
                    real.Data_Pitch = feData_Pitch;
                    real.IsAlive = true;

                    // Once the note's automatic end has passed, the marker is hidden by scaling it
                    // to zero. It stays in the list until it drops out of data.
                    if (feData.TimePassed_FromZero > feData.Note.Auto_Time_EndFromZero)
                    {
                        real.UnityObject.transform.localScale = Vector3.zero;
                    }
                    else if (feData.TimePassed_FromZero > feData.Note.Manual_Time_StartFromZero - feData.TimeLength_Guide)
                    {
                        // The guide window opens when TimeLength_Guide remains before the note's
                        // start. Example: with a guide length of 2, a start of 10 and a passed
                        // time of 9, factor is 1 - 1/2 = 0.5 and newLength is 0.035. The x
                        // position becomes Pos.x - 0.07 + 0.035, and it reaches Pos.x at the
                        // start. After the start, factor goes above 1 and the marker keeps moving
                        // until the end check above hides it.
                        float factor = 1f - ((feData.Note.Manual_Time_StartFromZero - feData.TimePassed_FromZero) / feData.TimeLength_Guide);
                        float newLength = factor * real.Key.LengthInScene;
                        float increaseLength = real.Pos.x - real.Key.LengthInScene + newLength;

                        // The marker turns opaque in the last tenth of the window, when factor is
                        // above 0.9, which is after 9.8 in the example above.
                        if (newLength > real.Key.LengthInScene * 0.9f)
                        {
                            Renderer rr = real.UnityObject.GetComponent<Renderer>();
                            rr.material.color = _GuideLines_Color_On;
                        }

                        real.UnityObject.transform.localScale = new Vector3(real.Key.Scale, real.Key.Scale, real.Key.Scale);
                        real.UnityObject.transform.localPosition = new Vector3(increaseLength, real.Pos.y, real.Pos.z);
                    }
                    else
                    {
                        // Before the guide window opens, the marker exists but is hidden by
                        // scaling it to zero.
                        real.UnityObject.transform.localScale = Vector3.zero;
                    }
                }
            }
            // The base processing runs after the markers have been updated.
            base.Device_GuideLine_Process(data);
        }

        /// <summary>
        /// Every marker is destroyed at once, so the next process call builds a fresh set.
        /// </summary>
        public override void Device_GuideLine_IsEnabledChanged()
        {
            base.Device_GuideLine_IsEnabledChanged();

            foreach (GuideLine item in _GuideLines)
            {
                item.IsAlive = false;
            }
            _DestroyNotAliveGuideLines();
            _GuideLines.Clear();
        }
        #endregion

        #region Device_IsAlwaysGold_ForNoteLength
        /// <summary>
        /// Every note length is treated as gold.
        /// </summary>
        public override bool Device_IsAlwaysGold_ForNoteLength(float noteLength)
        {
            return true;
        }
        #endregion

        #region Device_DeviceObject_GetAll

        /// <summary>
        /// Finds pads K1 to K8 by name, in that order. If a pad is missing, go is null and the
        /// GetComponent call throws.
        /// </summary>
        public override List<BaseDeviceObject> Device_DeviceObject_GetAll()
        {
            List<BaseDeviceObject> output = new List<BaseDeviceObject>();
            for (int i = 1; i <= 8; i++)
            {
                GameObject go = GameObject.Find(string.Format("K{0}", i));
                output.Add(new BaseDeviceObject
                {
                    Audio_Wrong = go.GetComponent<AudioSource>(),
                    Name = go.name,
                    Object = go,
                    Script = go.GetComponent<BaseDeviceObject_Script>()
                });
            }
            return output;
        }
        #endregion

        #region Device_CameraProjectionMatrix_16_9
        /// <summary>
        /// Returns the same matrix on every call.
        /// </summary>
        public override Matrix4x4 Device_CameraProjectionMatrix_16_9
        {
            get
            {
                return _Scale_Matrix;
            }
        }
        #endregion
    }
}
