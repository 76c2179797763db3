/*
 * Defines the Brokkr demigod status effect with fixed names and zero ttl.
 */
namespace NorseDemigods.StatusEffects
{
    public class SE_DemigodBrokkr : SE_Demigod
    {
        public SE_DemigodBrokkr()
        {
            name = "SE_DemigodBrokkr";
            m_name = "Brokkr";
            m_ttl = 0f;
        }
    }
}
