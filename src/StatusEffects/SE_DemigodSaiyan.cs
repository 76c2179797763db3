/*
 * Class tag status effect for Saiyan, with no time limit; it also locks the Unarmed skill.
 */
using BepInEx.Logging;
using static Skills;

namespace NorseDemigods.StatusEffects {
    public class SE_DemigodSaiyan : SE_Demigod {
        public SE_DemigodSaiyan() {
            name = "SE_DemigodSaiyan";
            m_name = "Saiyan";
            m_ttl = 0;
            LockedSkills.Add(SkillType.Unarmed);
        }
    }
}
