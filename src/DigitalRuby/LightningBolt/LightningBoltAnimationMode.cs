using UnityEngine;

namespace DigitalRuby.LightningBolt
{
    /// <summary>
    /// Animation mode for lightning
    /// </summary>
    public enum LightningBoltAnimationMode
    {
        /// <summary>
        /// No animation
        /// </summary>
        None,

        Random,

        Loop,

        PingPong
    }
}
