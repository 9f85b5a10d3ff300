/*
 * A device for the host alone, with id -1. It has no device objects, no guide lights and no note
 * or hit names, so every lookup returns an empty result. Start_Device creates the shared menu
 * bundle for that id only when none exists yet, then sets the startup sound path.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Devices
{
    public class HostOnly : Shared.BaseDevice
    {
        public override void Start_Device()
        {
            Setting_DeviceId = -1;

            if (Menu.Main.Bundle == null)
            {
                Menu.Main._InitializeBundle(Setting_DeviceId);
            }
            Setting_Bundle = Menu.Main.Bundle;

            StartUp_Counter_AudioClip_ResourcePath = "General/Startup";
        }

        /// <summary>
        /// Fills the matrix that the 16:9 property returns. The last row of 0,0,0,1 gives an
        /// orthographic form with no perspective divide, and 0.1125 / 0.2 = 0.5625, which is 9/16.
        /// </summary>
        public HostOnly()
        {
            _Scale_Matrix.SetRow(0, new Vector4(0.1125f, 0f, 0f, 0f));
            _Scale_Matrix.SetRow(1, new Vector4(0f, 0.2f, 0f, 0f));
            _Scale_Matrix.SetRow(2, new Vector4(0f, 0f, -0.1005f, -1.01005f));
            _Scale_Matrix.SetRow(3, new Vector4(0f, 0f, 0f, 1));
        }

        private Matrix4x4 _Scale_Matrix = new Matrix4x4();
        public override Matrix4x4 Device_CameraProjectionMatrix_16_9
        {
            get
            {
                return _Scale_Matrix;
            }
        }

        public override string Device_DeviceObject_Name_ByNote(BLL.PitchDescriptor pitch, BLL.NoteDescriptor note)
        {
            return string.Empty;
        }

        public override string Device_DeviceObject_Name_ByHit(UnityEngine.GameObject objectHited)
        {
            return string.Empty;
        }

        public override void Device_Initialize()
        {
        }

        public override Light Device_Guide_Light_Get(int noteIndex)
        {
            return null;
        }

        /// <summary>
        /// No two objects count as the same here.
        /// </summary>
        public override bool Device_DeviceObject_PointsToSame(UnityEngine.GameObject g1, UnityEngine.GameObject g2)
        {
            return false;
        }

        public override List<Shared.BaseDeviceObject> Device_DeviceObject_GetAll()
        {
            return new List<Shared.BaseDeviceObject>();
        }
    }
}
