using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    /// <summary>The play scenes: what the devices and BaseDevice look up, with blank art.</summary>
    public static partial class SceneBuilder
    {
        static void Devices(Dictionary<string, Action> scenes)
        {
        }
    }
}
