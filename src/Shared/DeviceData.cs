using BLL;
using UnityEngine;

namespace Shared
{
    /// <summary>
    /// One music track of the play scene: an instrument of the bundle (Device_Id -1 and no Device for
    /// a track that always plays), its audio source and its auto-mute state.
    /// </summary>
    public class DeviceData
    {
        public DeviceData()
        {
        }

        public int Device_Id { get; set; }
        public DataItem_BundleDevice Device { get; set; }

        public AudioSource AudioSource { get; set; }
        public float Volume_Initial { get; set; }

        #region Mute

        /// <summary>
        /// A mute runs: the volume fades to 0 from Mute_TimeStarted (song time) over at most
        /// Mute_TimeLength seconds.
        /// </summary>
        public bool Mute_Started_Is { get; set; }
        /// <summary>
        /// The fade has reached silence.
        /// </summary>
        public bool Mute_Muted_Is { get; set; }
        /// <summary>
        /// The silent track has already paused play once.
        /// </summary>
        public bool Mute_Paused_Is { get; set; }
        public float Mute_TimeStarted { get; set; }
        public float? Mute_TimeLength { get; set; }

        /// <summary>
        /// Mute or unmute packets a client has sent for its change.
        /// </summary>
        public int PacketSend_Counter { get; set; }

        #endregion Mute
    }
}
