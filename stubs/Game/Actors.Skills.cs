// Stand-in for the game's Skills: skill definitions, levels that grow as a skill is raised,
// reset and the loss on death.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8, ElementalMagic = 9,
        BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14, Jump = 100, Sneak = 101, Run = 102, Swim = 103,
        Fishing = 104, Cooking = 105, Farming = 106, Crafting = 107, Ride = 110, All = 999
    }

    [System.Serializable]
    public partial class SkillDef
    {
        public SkillType m_skill = SkillType.Swords;
        public Sprite m_icon;
        public string m_description = "";
        public float m_increseStep = 1f;
        public bool m_hideInUI;
    }

    public partial class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info)
        {
            m_info = info;
        }

        /// <summary>Adds to the accumulator; a full accumulator gives one level (up to 100).</summary>
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            float increase = m_info.m_increseStep * factor;
            m_accumulator += increase;
            float required = GetNextLevelRequirement();
            if (m_accumulator >= required)
            {
                m_level += 1f;
                m_level = Mathf.Clamp(m_level, 0f, 100f);
                m_accumulator = 0f;
                return true;
            }
            return false;
        }

        public float GetNextLevelRequirement()
        {
            return Mathf.Pow(Mathf.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f;
        }

        public float GetLevelPercentage()
        {
            if (m_level >= 100f) return 0f;
            return Mathf.Clamp01(m_accumulator / GetNextLevelRequirement());
        }

        public SkillType SkillType => m_info.m_skill;
    }

    /// <summary>Skill definitions that mods add; GetSkillDef looks here after m_skills.</summary>
    public static readonly List<SkillDef> s_extraSkillDefs = new List<SkillDef>();

    public float m_DeathLowerFactor = 0.25f;
    public bool m_useSkillCap;
    public float m_totalSkillCap = 600f;
    public List<SkillDef> m_skills = new List<SkillDef>();
    public EffectList m_skillLevelUpEffects = new EffectList();
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();
    public Player m_player;

    public virtual void Awake()
    {
        if (m_player == null) m_player = GetComponent<Player>();
        // When no definitions are set, this stub builds one per skill type, with no icon. The
        // game's Skills does not build any here and uses the definitions set on the component.
        if (m_skills.Count == 0)
        {
            foreach (SkillType type in System.Enum.GetValues(typeof(SkillType)))
            {
                if (type == SkillType.None || type == SkillType.All) continue;
                m_skills.Add(new SkillDef { m_skill = type, m_description = "$skill_" + type.ToString().ToLowerInvariant() });
            }
        }
    }

    public SkillDef GetSkillDef(SkillType type)
    {
        SkillDef def = m_skills.FirstOrDefault(d => d.m_skill == type);
        if (def == null) def = s_extraSkillDefs.FirstOrDefault(d => d.m_skill == type);
        return def;
    }

    public Skill GetSkill(SkillType skillType)
    {
        if (m_skillData.TryGetValue(skillType, out Skill skill)) return skill;
        SkillDef def = GetSkillDef(skillType);
        if (def == null) return null;
        skill = new Skill(def);
        m_skillData.Add(skillType, skill);
        return skill;
    }

    public bool IsSkillValid(SkillType type)
    {
        return type != SkillType.None && GetSkillDef(type) != null;
    }

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None) return;
        Skill skill = GetSkill(skillType);
        if (skill == null) return;
        float before = skill.m_level;
        if (skill.Raise(factor))
        {
            if (m_useSkillCap) RebalanceSkills(skillType);
            m_skillLevelUpEffects.Create(transform.position, transform.rotation, transform);
            string name = "$skill_" + skill.m_info.m_skill.ToString().ToLower();
            if (m_player != null)
            {
                m_player.Message(MessageHud.MessageType.TopLeft, "$msg_skillup " + name + ": " + (int)skill.m_level, 0, skill.m_info.m_icon);
            }
            System.Console.WriteLine("Skill " + Localization.instance.Localize(name) + " raised from " + before + " to " + skill.m_level);
        }
    }

    /// <summary>With the skill cap on, other skills give up levels so the total stays under the cap.</summary>
    public void RebalanceSkills(SkillType skillType)
    {
        float total = GetTotalSkill();
        if (total <= m_totalSkillCap) return;
        float over = total - m_totalSkillCap;
        float others = total - GetSkill(skillType).m_level;
        if (others <= 0f) return;
        foreach (var pair in m_skillData)
        {
            if (pair.Key == skillType) continue;
            pair.Value.m_level = Mathf.Max(0f, pair.Value.m_level - over * pair.Value.m_level / others);
        }
    }

    public float GetTotalSkill() { return m_skillData.Values.Sum(s => s.m_level); }
    public float GetTotalSkillCap() { return m_totalSkillCap; }

    public float GetSkillLevel(SkillType skillType)
    {
        Skill skill = GetSkill(skillType);
        return skill != null ? skill.m_level : 0f;
    }

    public float GetSkillFactor(SkillType skillType)
    {
        return Mathf.Clamp01(GetSkillLevel(skillType) / 100f);
    }

    public void GetSkillLevel(SkillType skillType, out float level, out float accumulator)
    {
        Skill skill = GetSkill(skillType);
        level = skill != null ? skill.m_level : 0f;
        accumulator = skill != null ? skill.m_accumulator : 0f;
    }

    public List<Skill> GetSkillList()
    {
        return m_skillData.Values.ToList();
    }

    /// <summary>
    /// The showMessage argument is never read in this stub, so the player gets no message. In the
    /// game it decides whether the raise is reported to the player.
    /// </summary>
    public void CheatRaiseSkill(string name, float value, bool showMessage = true)
    {
        foreach (SkillType type in m_skillData.Keys.Concat(m_skills.Select(d => d.m_skill)).Distinct().ToList())
        {
            if (type.ToString().ToLower() != name.ToLower()) continue;
            Skill skill = GetSkill(type);
            skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, 100f);
            skill.m_accumulator = 0f;
            return;
        }
    }

    public void CheatResetSkill(string name)
    {
        foreach (SkillType type in m_skillData.Keys.ToList())
        {
            if (type.ToString().ToLower() == name.ToLower()) ResetSkill(type);
        }
    }

    public void ResetSkill(SkillType skillType)
    {
        m_skillData.Remove(skillType);
    }

    public void Clear()
    {
        m_skillData.Clear();
    }

    public void OnDeath()
    {
        LowerAllSkills(m_DeathLowerFactor);
    }

    /// <summary>Each skill loses that fraction of its level; the accumulators are emptied.</summary>
    public void LowerAllSkills(float factor)
    {
        foreach (var pair in m_skillData)
        {
            float loss = pair.Value.m_level * factor;
            pair.Value.m_level -= loss;
            pair.Value.m_accumulator = 0f;
        }
        if (m_player != null) m_player.Message(MessageHud.MessageType.TopLeft, "$msg_skills_lowered");
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(2);
        pkg.Write(m_skillData.Count);
        foreach (var pair in m_skillData)
        {
            pkg.Write((int)pair.Key);
            pkg.Write(pair.Value.m_level);
            pkg.Write(pair.Value.m_accumulator);
        }
    }

    public void Load(ZPackage pkg)
    {
        int version = pkg.ReadInt();
        m_skillData.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            SkillType type = (SkillType)pkg.ReadInt();
            float level = pkg.ReadSingle();
            float accumulator = version >= 2 ? pkg.ReadSingle() : 0f;
            Skill skill = GetSkill(type);
            if (skill == null) continue;
            skill.m_level = level;
            skill.m_accumulator = accumulator;
        }
    }
}
