/*
 * Defines the Saiyan demigod status effect with a zero ttl, and adds Unarmed to its locked skills.
 */
namespace NorseDemigods.StatusEffects
{
    public class SE_DemigodSaiyan : SE_Demigod
    {
        public SE_DemigodSaiyan()
        {
            name = "SE_DemigodSaiyan";
            m_name = "Saiyan";
            m_ttl = 0f;
            LockedSkills.Add(Skills.SkillType.Unarmed);
        }
    }
}
