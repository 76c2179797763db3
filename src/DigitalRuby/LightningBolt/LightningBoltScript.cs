/*
 * Stand-in for the third-party lightning bolt renderer that sits beside LightningBoltAnimationMode.
 * It only draws, and a renderer is not rebuilt here: the component just holds the settings that
 * AbilityLightningStrike gives it.
 */
using UnityEngine;

namespace DigitalRuby.LightningBolt
{
    public class LightningBoltScript : MonoBehaviour
    {
        public GameObject StartObject;
        public Vector3 StartPosition;
        public GameObject EndObject;
        public Vector3 EndPosition;
        public int Generations = 6;
        public float Duration = 0.05f;
        public float ChaosFactor = 0.15f;
        public int Rows = 1;
        public int Columns = 1;
        public LightningBoltAnimationMode AnimationMode = LightningBoltAnimationMode.PingPong;
    }
}
