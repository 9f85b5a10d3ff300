using UnityEngine;

namespace Shared
{
    /// <summary>
    /// The script of a device key, told of its presses by BaseDevice.
    /// </summary>
    public abstract class BaseDeviceObject_Script : MonoBehaviour
    {
        /// <summary>
        /// Called each frame while the key is held; true when the hit is taken (and shown).
        /// </summary>
        public abstract bool Hitted(bool isCorrect);
        /// <summary>
        /// The finger has left the key.
        /// </summary>
        public abstract void HitRemoved();
    }
}
