/*
 * Class tag status effect for Hraesvelgr, with no time limit set.
 */
using BepInEx.Logging;
using static Skills;

namespace NorseDemigods.StatusEffects {
    public class SE_DemigodHraesvelgr : SE_Demigod {
        public SE_DemigodHraesvelgr() {
            name = "SE_DemigodHraesvelgr";
            m_name = "Hraesvelgr";
            m_ttl = 0;
        }
    }
}
