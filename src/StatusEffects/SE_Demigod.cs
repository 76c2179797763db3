/*
 * Defines one status effect subclass per demigod on top of SE_Demigod. Each one only sets its
 * internal name, its display name and a time-to-live of 0. SE_DemigodFenrir also adds the Unarmed
 * skill to the LockedSkills collection it inherits.
 */
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.StatusEffects
{
    public class SE_DemigodEir : SE_Demigod
    {
        public SE_DemigodEir()
        {
            name = "SE_DemigodEir";
            m_name = "Eir";
            m_ttl = 0f;
        }
    }

    public class SE_DemigodHel : SE_Demigod
    {
        public SE_DemigodHel()
        {
            name = "SE_DemigodHel";
            m_name = "Hel";
            m_ttl = 0f;
        }
    }

    public class SE_DemigodUllr : SE_Demigod
    {
        public SE_DemigodUllr()
        {
            name = "SE_DemigodUllr";
            m_name = "Ullr";
            m_ttl = 0f;
        }
    }

    public class SE_DemigodFreyja : SE_Demigod
    {
        public SE_DemigodFreyja()
        {
            name = "SE_DemigodFreyja";
            m_name = "Freyja";
            m_ttl = 0f;
        }
    }

    public class SE_DemigodSurtr : SE_Demigod
    {
        public SE_DemigodSurtr()
        {
            name = "SE_DemigodSurtr";
            m_name = "Surtr";
            m_ttl = 0f;
        }
    }

    public class SE_DemigodThor : SE_Demigod
    {
        public SE_DemigodThor()
        {
            name = "SE_DemigodThor";
            m_name = "Thor";
            m_ttl = 0f;
        }
    }

    public class SE_DemigodFenrir : SE_Demigod
    {
        public SE_DemigodFenrir()
        {
            name = "SE_DemigodFenrir";
            m_name = "Fenrir";
            m_ttl = 0f;

            // This happens in the constructor, so every SE_DemigodFenrir that is constructed adds
            // Unarmed to LockedSkills.
            LockedSkills.Add(Skills.SkillType.Unarmed);
        }
    }
}
