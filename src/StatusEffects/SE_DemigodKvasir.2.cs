/*
 * Defines the Kvasir demigod status effect with fixed names and zero ttl.
 */
namespace NorseDemigods.StatusEffects
{
    public class SE_DemigodKvasir : SE_Demigod
    {
        public SE_DemigodKvasir()
        {
            name = "SE_DemigodKvasir";
            m_name = "Kvasir";
            m_ttl = 0f;
        }
    }
}
