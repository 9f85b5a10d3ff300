using UnityEngine;

namespace Shared
{
    /// <summary>
    /// One playable key, pad or string of a device.
    /// </summary>
    public class BaseDeviceObject
    {
        public BaseDeviceObject()
        {
        }

        public string Name { get; set; }
        public GameObject Object { get; set; }
        public AudioSource Audio_Wrong { get; set; }
        public BaseDeviceObject_Script Script { get; set; }
    }
}
