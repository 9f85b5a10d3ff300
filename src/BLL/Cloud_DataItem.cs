/*
 * Serializable cloud record carrying a key, a user token and a user id.
 */
using System;
using System.Runtime.Serialization;

namespace BLL
{
    [DataContract]
    public class Cloud_DataItem
    {
        private String __Key;
        /// <summary>
        /// The data member is the property, so the field is serialized under the name _Key.
        /// </summary>
        [DataMember]
        public String _Key
        {
            get
            {
                return this.__Key;
            }
            set
            {
                this.__Key = value;
            }
        }

        [DataMember]
        public String UserToken { get; set; }
        [DataMember]
        public String UserId { get; set; }
    }
}
