/*
 * Class tag status effect for Kvasir, with no time limit set.
 */
using BepInEx.Logging;
using static Skills;

namespace NorseDemigods.StatusEffects {
    public class SE_DemigodKvasir : SE_Demigod {
        public SE_DemigodKvasir() {
            name = "SE_DemigodKvasir";
            m_name = "Kvasir";
            m_ttl = 0;
        }
    }
}
