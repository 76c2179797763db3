// Stand-in for the game's characters, combat, items and status effects (global namespace).
// This file: the hit record (HitData with its damage types and modifiers) and IDestructible.
// The other Actors*.cs files hold characters, items, attacks, skills, status effects, AI and projectiles.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Anything a hit can damage.</summary>
public partial interface IDestructible
{
    void Damage(HitData hit);
}

public partial class HitData
{
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    [System.Flags]
    public enum DamageType
    {
        Blunt = 1, Slash = 2, Pierce = 4, Chop = 8, Pickaxe = 16, Fire = 32, Frost = 64, Lightning = 128, Poison = 256, Spirit = 512,
        Damage = 1024, Physical = 31, Elemental = 224
    }

    public enum HitType
    {
        Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, EdgeOfWorld, Impact, Cart, Tree, Self,
        Structural, Turret, Boat, Stalagtite, Catapult, CinderFire, AshlandsOcean
    }

    public partial struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    public partial struct DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public DamageModifiers Clone() { return (DamageModifiers)MemberwiseClone(); }

        /// <summary>Applies each pair; a stronger modifier than the one held wins (as the game ranks them).</summary>
        public void Apply(List<DamageModPair> modifiers)
        {
            if (modifiers == null) return;
            foreach (DamageModPair pair in modifiers)
            {
                foreach (DamageType type in new[] { DamageType.Blunt, DamageType.Slash, DamageType.Pierce, DamageType.Chop, DamageType.Pickaxe, DamageType.Fire, DamageType.Frost, DamageType.Lightning, DamageType.Poison, DamageType.Spirit })
                {
                    if ((pair.m_type & type) != 0) ApplyIfBetter(type, pair.m_modifier);
                }
            }
        }

        private static int Rank(DamageModifier m)
        {
            switch (m)
            {
                case DamageModifier.Ignore: return 8;
                case DamageModifier.Immune: return 7;
                case DamageModifier.VeryResistant: return 6;
                case DamageModifier.Resistant: return 5;
                case DamageModifier.SlightlyResistant: return 4;
                case DamageModifier.Normal: return 0;
                case DamageModifier.SlightlyWeak: return 1;
                case DamageModifier.Weak: return 2;
                case DamageModifier.VeryWeak: return 3;
            }
            return 0;
        }

        private void ApplyIfBetter(DamageType type, DamageModifier mod)
        {
            DamageModifier current = GetModifier(type);
            if (current == DamageModifier.Ignore) return;
            if (mod == DamageModifier.Ignore || Rank(mod) > Rank(current) || current == DamageModifier.Normal) SetModifier(type, mod);
        }

        public DamageModifier GetModifier(DamageType type)
        {
            switch (type)
            {
                case DamageType.Blunt: return m_blunt;
                case DamageType.Slash: return m_slash;
                case DamageType.Pierce: return m_pierce;
                case DamageType.Chop: return m_chop;
                case DamageType.Pickaxe: return m_pickaxe;
                case DamageType.Fire: return m_fire;
                case DamageType.Frost: return m_frost;
                case DamageType.Lightning: return m_lightning;
                case DamageType.Poison: return m_poison;
                case DamageType.Spirit: return m_spirit;
            }
            return DamageModifier.Normal;
        }

        public void SetModifier(DamageType type, DamageModifier mod)
        {
            switch (type)
            {
                case DamageType.Blunt: m_blunt = mod; break;
                case DamageType.Slash: m_slash = mod; break;
                case DamageType.Pierce: m_pierce = mod; break;
                case DamageType.Chop: m_chop = mod; break;
                case DamageType.Pickaxe: m_pickaxe = mod; break;
                case DamageType.Fire: m_fire = mod; break;
                case DamageType.Frost: m_frost = mod; break;
                case DamageType.Lightning: m_lightning = mod; break;
                case DamageType.Poison: m_poison = mod; break;
                case DamageType.Spirit: m_spirit = mod; break;
            }
        }

        public static float GetFactor(DamageModifier mod)
        {
            switch (mod)
            {
                case DamageModifier.Resistant: return 0.5f;
                case DamageModifier.VeryResistant: return 0.25f;
                case DamageModifier.SlightlyResistant: return 0.75f;
                case DamageModifier.Weak: return 1.5f;
                case DamageModifier.VeryWeak: return 2f;
                case DamageModifier.SlightlyWeak: return 1.25f;
                case DamageModifier.Immune: return 0f;
                case DamageModifier.Ignore: return 0f;
            }
            return 1f;
        }
    }

    public partial struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public DamageTypes Clone() { return (DamageTypes)MemberwiseClone(); }

        public bool HaveDamage()
        {
            return m_damage > 0f || m_blunt > 0f || m_slash > 0f || m_pierce > 0f || m_chop > 0f || m_pickaxe > 0f || m_fire > 0f || m_frost > 0f || m_lightning > 0f || m_poison > 0f || m_spirit > 0f;
        }

        public float GetTotalPhysicalDamage() { return m_blunt + m_slash + m_pierce; }
        public float GetTotalElementalDamage() { return m_fire + m_frost + m_lightning; }
        public float GetTotalStaggerDamage() { return m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning; }
        public float GetTotalBlockableDamage() { return m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit; }
        public float GetTotalDamage() { return m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit; }

        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier; m_blunt += other.m_blunt * multiplier; m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier; m_chop += other.m_chop * multiplier; m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier; m_frost += other.m_frost * multiplier; m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier; m_spirit += other.m_spirit * multiplier;
        }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier; m_chop *= multiplier;
            m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier; m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
        }

        public void Modify(DamageTypes multipliers)
        {
            m_damage *= 1f + multipliers.m_damage; m_blunt *= 1f + multipliers.m_blunt; m_slash *= 1f + multipliers.m_slash;
            m_pierce *= 1f + multipliers.m_pierce; m_chop *= 1f + multipliers.m_chop; m_pickaxe *= 1f + multipliers.m_pickaxe;
            m_fire *= 1f + multipliers.m_fire; m_frost *= 1f + multipliers.m_frost; m_lightning *= 1f + multipliers.m_lightning;
            m_poison *= 1f + multipliers.m_poison; m_spirit *= 1f + multipliers.m_spirit;
        }

        /// <summary>Armor reduces each damage kind as the game's curve does: full armor value below half the damage, then tapering.</summary>
        public static float ApplyArmor(float dmg, float ac)
        {
            float result = Mathf.Clamp01(dmg / (ac * 4f)) * dmg;
            if (ac < dmg / 2f) result = dmg - ac;
            return result;
        }

        public void ApplyArmor(float ac)
        {
            if (ac <= 0f) return;
            float total = m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_spirit;
            if (total <= 0f) return;
            float factor = ApplyArmor(total, ac) / total;
            m_blunt *= factor; m_slash *= factor; m_pierce *= factor; m_fire *= factor; m_frost *= factor; m_lightning *= factor; m_spirit *= factor;
        }

        public HitData.DamageModifier ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
        {
            m_blunt *= DamageModifiers.GetFactor(modifiers.m_blunt);
            m_slash *= DamageModifiers.GetFactor(modifiers.m_slash);
            m_pierce *= DamageModifiers.GetFactor(modifiers.m_pierce);
            m_chop *= DamageModifiers.GetFactor(modifiers.m_chop);
            m_pickaxe *= DamageModifiers.GetFactor(modifiers.m_pickaxe);
            m_fire *= DamageModifiers.GetFactor(modifiers.m_fire);
            m_frost *= DamageModifiers.GetFactor(modifiers.m_frost);
            m_lightning *= DamageModifiers.GetFactor(modifiers.m_lightning);
            m_poison *= DamageModifiers.GetFactor(modifiers.m_poison);
            m_spirit *= DamageModifiers.GetFactor(modifiers.m_spirit);
            significantModifier = DamageModifier.Normal;
            float best = 0f;
            foreach (var pair in new[] { (m_blunt, modifiers.m_blunt), (m_slash, modifiers.m_slash), (m_pierce, modifiers.m_pierce), (m_fire, modifiers.m_fire), (m_frost, modifiers.m_frost), (m_lightning, modifiers.m_lightning), (m_poison, modifiers.m_poison), (m_spirit, modifiers.m_spirit) })
            {
                if (pair.Item1 > best) { best = pair.Item1; significantModifier = pair.Item2; }
            }
            return significantModifier;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            void Add(string n, float v) { if (v != 0f) parts.Add(n + " " + v.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)); }
            Add("damage", m_damage); Add("blunt", m_blunt); Add("slash", m_slash); Add("pierce", m_pierce); Add("chop", m_chop); Add("pickaxe", m_pickaxe);
            Add("fire", m_fire); Add("frost", m_frost); Add("lightning", m_lightning); Add("poison", m_poison); Add("spirit", m_spirit);
            return string.Join(", ", parts);
        }
    }

    public DamageTypes m_damage;
    public bool m_dodgeable;
    public bool m_blockable;
    public bool m_ranged;
    public bool m_ignorePVP;
    public short m_toolTier;
    public float m_pushForce;
    public float m_backstabBonus = 1f;
    public float m_staggerMultiplier = 1f;
    public Vector3 m_point = Vector3.zero;
    public Vector3 m_dir = Vector3.zero;
    public string m_statusEffect = "";
    public int m_statusEffectHash;
    public ZDOID m_attacker;
    public Skills.SkillType m_skill;
    public float m_skillLevel;
    public float m_skillRaiseAmount = 1f;
    public short m_itemLevel;
    public short m_itemWorldLevel;
    public float m_healthReturn;
    public float m_radius;
    public byte m_weakSpot;
    public Collider m_hitCollider;
    public HitType m_hitType;
    public Character m_attackerCharacter;

    public HitData() { }

    public HitData(float damage)
    {
        m_damage.m_damage = damage;
    }

    public HitData Clone()
    {
        return (HitData)MemberwiseClone();
    }

    public void SetAttacker(Character attacker)
    {
        m_attackerCharacter = attacker;
        m_attacker = attacker != null ? attacker.GetZDOID() : ZDOID.None;
    }

    public bool HaveAttacker()
    {
        return m_attackerCharacter != null || !m_attacker.IsNone();
    }

    /// <summary>
    /// This stub returns the character given to SetAttacker first, and otherwise scans
    /// Character.GetAllCharacters for one with the stored ZDOID. The game keeps only the ZDOID and
    /// resolves it through ZNetScene's instance lookup. So here an attacker set by SetAttacker is
    /// returned even when ZNetScene holds no object for it.
    /// </summary>
    public Character GetAttacker()
    {
        if (m_attackerCharacter != null) return m_attackerCharacter;
        if (m_attacker.IsNone()) return null;
        foreach (Character character in Character.GetAllCharacters())
        {
            if (character != null && character.GetZDOID() == m_attacker) return character;
        }
        return null;
    }

    public float GetTotalDamage()
    {
        return m_damage.GetTotalDamage();
    }

    public bool CheckToolTier(int minToolTier, bool alwaysAllowTierZero = false)
    {
        if (alwaysAllowTierZero && minToolTier == 0) return true;
        return m_toolTier >= minToolTier;
    }

    public float GetTotalPhysicalDamage() { return m_damage.GetTotalPhysicalDamage(); }
    public float GetTotalElementalDamage() { return m_damage.GetTotalElementalDamage(); }
    public float GetTotalBlockableDamage() { return m_damage.GetTotalBlockableDamage(); }

    public void ApplyModifier(float multiplier)
    {
        m_damage.Modify(multiplier);
    }

    public void ApplyArmor(float ac)
    {
        m_damage.ApplyArmor(ac);
    }

    public DamageModifier ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
    {
        return m_damage.ApplyResistance(modifiers, out significantModifier);
    }

    /// <summary>Takes the block power off the blockable damage kinds, in proportion.</summary>
    public void BlockDamage(float damage)
    {
        float total = GetTotalBlockableDamage();
        if (total <= 0f) return;
        float factor = Mathf.Max(0f, total - damage) / total;
        m_damage.m_blunt *= factor; m_damage.m_slash *= factor; m_damage.m_pierce *= factor; m_damage.m_fire *= factor;
        m_damage.m_frost *= factor; m_damage.m_lightning *= factor; m_damage.m_poison *= factor; m_damage.m_spirit *= factor;
    }

    public override string ToString()
    {
        return m_damage.ToString();
    }
}
