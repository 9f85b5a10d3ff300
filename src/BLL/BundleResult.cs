/*
 * Data contract holding one device's outcome within a bundle: its score, its stars and the gold,
 * silver and bronze action figures, all serialized.
 */
using System;
using System.Runtime.Serialization;

namespace BLL
{
    [DataContract]
    public class BundleResult
    {
        [DataMember]
        public Int32 BundleId { get; set; }
        
        [DataMember]
        public Int32 DeviceId { get; set; }

        [DataMember]
        public Single Score { get; set; }

        [DataMember]
        public Single Stars { get; set; }

        [DataMember]
        public Single Actions_Gold { get; set; }

        [DataMember]
        public Single Actions_Silver { get; set; }

        [DataMember]
        public Single Actions_Bronze { get; set; }
    }
}
