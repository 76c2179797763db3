/*
 * Defines the Hraesvelgr demigod status effect, setting its names and a zero ttl.
 */
namespace NorseDemigods.StatusEffects
{
    public class SE_DemigodHraesvelgr : SE_Demigod
    {
        public SE_DemigodHraesvelgr()
        {
            name = "SE_DemigodHraesvelgr";
            m_name = "Hraesvelgr";
            m_ttl = 0f;
        }
    }
}
