/*
 * Class tag status effect for Njord, with no time limit set.
 */
using BepInEx.Logging;
using static Skills;

namespace NorseDemigods.StatusEffects {
    public class SE_DemigodNjord : SE_Demigod {
        public SE_DemigodNjord() {
            name = "SE_DemigodNjord";
            m_name = "Njord";
            m_ttl = 0;
        }
    }
}
