/*
 * Serializable device entry of a bundle: its ids, display text, and paths to its music descriptor
 * and music clip.
 */
using System;
using System.Runtime.Serialization;

namespace BLL
{
    [DataContract]
    public class DataItem_BundleDevice
    {
        [DataMember]
        public Int32 Id { get; set; }

        [DataMember]
        public String Text { get; set; }

        [DataMember]
        public Int32 DeviceDevId { get; set; }

        [DataMember]
        public String Path_MusicDescriptor { get; set; }

        [DataMember]
        public String Path_MusicClip { get; set; }
    }
}
