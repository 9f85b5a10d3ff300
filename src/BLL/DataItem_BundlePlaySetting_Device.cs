/*
 * Serializable pairing of a device id with the playback volume used for it.
 */
using System;
using System.Runtime.Serialization;

namespace BLL
{
    [DataContract]
    public class DataItem_BundlePlaySetting_Device
    {
        [DataMember]
        public Int32 DeviceId { get; set; }

        [DataMember]
        public Single Volume { get; set; }
    }
}
