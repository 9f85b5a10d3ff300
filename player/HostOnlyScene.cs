namespace Player
{
    public static partial class SceneBuilder
    {
        /// <summary>
        /// The host-only device: what BaseDevice looks up in every scene (camera, texts, menu bar, skins) and
        /// the HostOnly object; no keys, lights or medals, as it plays no instrument.
        /// </summary>
        static void Device_HostOnly()
        {
            Device_Common<Devices.HostOnly>();
        }
    }
}
