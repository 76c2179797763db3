/*
 * Defines the Njord demigod status effect with fixed names and zero ttl.
 */
namespace NorseDemigods.StatusEffects
{
    public class SE_DemigodNjord : SE_Demigod
    {
        public SE_DemigodNjord()
        {
            name = "SE_DemigodNjord";
            m_name = "Njord";
            m_ttl = 0f;
        }
    }
}
