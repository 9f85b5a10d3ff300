/*
 * Serializable play configuration naming the active device, the per-device settings and a separate
 * always-play device setting.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BLL
{
    [DataContract]
    public class DataItem_BundlePlaySetting
    {
        [DataMember]
        public Int32 ActiveDeviceId { get; set; }

        [DataMember]
        public List<DataItem_BundlePlaySetting_Device> Devices { get; set; }

        [DataMember]
        public DataItem_BundlePlaySetting_Device AlwaysPlay { get; set; }
    }
}
