/*
 * Serializable wolf record with a name, a hit count, health and a last feeding value; SE_Wolf
 * restores Health and increments HitCount.
 */
using System;

namespace NorseDemigods.DataProperties
{
    [Serializable]
    public class DataPropertyWolf : DemigodDataProperty
    {
        public string Name { get; set; }
        public int HitCount { get; set; }
        public float Health { get; set; }
        public long LastFeeding { get; set; }
    }
}
