/*
 * Data contract for a band's result: a text label plus the list of per-player results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BLL
{
    [DataContract]
    public class BandResult
    {
        [DataMember]
        public String Text { get; set; }

        [DataMember]
        public List<PlayerResult> PlayerResults { get; set; }
    }
}
