/*
 * Serializable chord span with start and end times and a name; Manual_Index is not serialized and
 * exists only in memory.
 */
using System;
using System.Runtime.Serialization;

namespace BLL
{
    [DataContract]
    public class ChordDescriptor
    {
        [DataMember]
        public Single TimeStart { get; set; }
        [DataMember]
        public Single TimeEnd { get; set; }
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Для ручного управления порядком аккордов
        /// </summary>
        [IgnoreDataMember]
        public Int32 Manual_Index { get; set; }

        /// <summary>
        /// Lists and debug views show the chord name, which is null until Name is set.
        /// </summary>
        public override String ToString()
        {
            return this.Name;
        }
    }
}
