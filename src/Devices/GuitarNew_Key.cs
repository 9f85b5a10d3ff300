/*
 * Reacts to hits on a string key. A wrong hit tints its string red, vibrates it and reports the
 * wrong key to the shared device, while a correct hit vibrates the string and keeps it white. Each
 * kind of hit vibrates at most once per second, and HitRemoved clears both timers so the next hit
 * acts at once. Initialize must set the device before any wrong hit, and Strings_Objects must
 * contain String_Index.
 */
using Shared;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Devices
{
    public class GuitarNew_Key : BaseDeviceObject_Script
    {
        /// <summary>
        /// Static, so one device serves every key.
        /// </summary>
        private static BaseDevice _ActiveDevice;

        public int Chord_Index { get; set; }
        public int String_Index { get; set; }

        public Dictionary<int, GuitarNew_String> Strings_Objects { get; set; }
        public Dictionary<int, GuitarNew_Chord> Chords_Objects { get; set; }

        public int PressState { get; set; }
        public Vector2 PointerPos { get; set; }

        public static void Initialize(BaseDevice activeDevice)
        {
            _ActiveDevice = activeDevice;
        }

        private float _Hitted_Incorrect_LastTime = -1;
        private float _Hitted_Correct_LastTime = -1;

        public override void HitRemoved()
        {
            Strings_Objects[String_Index].String_Image.color = Color.white;
            _Hitted_Correct_LastTime = -1;
            _Hitted_Incorrect_LastTime = -1;
        }

        /// <summary>
        /// Returns false only for a wrong hit repeated within a second of the last reported one.
        /// E.g. wrong hits at 5.0 and 5.6 report the first and return false for the second, while
        /// one at 6.2 reports again.
        /// </summary>
        public override bool Hitted(bool isCorrect)
        {
            bool reportFalseClick = true;
            if (isCorrect == false)
            {
                // A hit of one kind resets the other kind's timer, so alternating hits always act.
                _Hitted_Correct_LastTime = -1;
                if (_Hitted_Incorrect_LastTime == -1 || Time.time - _Hitted_Incorrect_LastTime > 1)
                {
                    _Hitted_Incorrect_LastTime = Time.time;
                    _ActiveDevice.Device_WrongKey_Pressed(gameObject.name);
                    Strings_Objects[String_Index].String_Animator_Vibration.SetTrigger("1");
                }
                else
                {
                    reportFalseClick = false;
                }
                Strings_Objects[String_Index].String_Image.color = Color.red;
            }
            else
            {
                _Hitted_Incorrect_LastTime = -1;
                if (_Hitted_Correct_LastTime == -1 || Time.time - _Hitted_Correct_LastTime > 1)
                {
                    _Hitted_Correct_LastTime = Time.time;
                    Strings_Objects[String_Index].String_Animator_Vibration.SetTrigger("1");
                }
                Strings_Objects[String_Index].String_Image.color = Color.white;
            }
            return reportFalseClick;
        }
    }
}
