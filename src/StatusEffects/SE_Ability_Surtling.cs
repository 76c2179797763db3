/*
 * Two status effects for the Surtling ability. SE_Ability_Surtling sits on the summoner and stops
 * the ability when any summoned surtling is 55 units or more away, or when its time runs out.
 * SE_Surtling sits on each surtling: it heals it every second, rewrites its attack damage, grants
 * energy and demigod experience on hits, and stops the ability when it ends. Both dereference
 * Ability, so it must be set before they update.
 */
using NorseDemigods.Abilities;
using NorseDemigods.Demigods;
using UnityEngine;

namespace NorseDemigods.StatusEffects {
    public class SE_Ability_Surtling : StatusEffect {
        /// <summary>
        /// Set by the first constructed instance from NameHash() and reused afterwards.
        /// </summary>
        public static int? StatusEffectHash = null;

        public AbilitySurtling Ability;

        public SE_Ability_Surtling() {
            name = "SE_Ability_Surtling";
            m_name = "Surtling";
            // The icon comes from the surtling trophy prefab, so ZNetScene.instance must exist
            // when this is constructed.
            m_icon = ZNetScene.instance.GetPrefab("TrophySurtling")
                .GetComponent<ItemDrop>().m_itemData.GetIcon();

            if (StatusEffectHash == null) StatusEffectHash = NameHash();
        }

        public override void UpdateStatusEffect(float dt) 
        {
            foreach (var character in Ability.SurtlingCharacters) {
                // One distant surtling is enough to stop the whole ability; the early return skips
                // the base update for that frame.
                if (Vector3.Distance(m_character.transform.position, character.transform.position) >= 55f) {
                    Ability.Stop();
                    return;
                }
            }

            base.UpdateStatusEffect(dt);
        }

        public override void Stop() 
        {
            // Calls Ability.Stop only when no time remains.
            if (GetRemaningTime() <= 0f) Ability.Stop(); // Summoner deactivation

            base.Stop();
        }
    }

    public class SE_Surtling : StatusEffect
    {
        public static int? StatusEffectHash = null;

        public float Damage { get; set; }
        public AbilitySurtling Ability;

        /// <summary>
        /// Counts down to each one-second heal.
        /// </summary>
        private float regenerationTimer = 1f;

        public SE_Surtling() {
            name = "SE_Surtling";
            
            if (StatusEffectHash == null) StatusEffectHash = NameHash();
        }

        public override void UpdateStatusEffect(float dt) 
        {
            regenerationTimer -= dt;
            if (regenerationTimer <= 0) {
                // Only positive amounts are healed. The timer carries overshoot forward, like the
                // other per-second timers.
                float healAmount = Ability.GetHealthRegenerationPerSecond(m_character);
                if (healAmount > 0f) m_character.Heal(healAmount, true); // Show floating text
                regenerationTimer += 1f;
            }
        }

        public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData) 
        {
            // Damage = 25% Blunt (Physical), 75% Fire
            hitData.m_damage.m_blunt = 0.25f * Damage;
            // A Damage of 40 yields 10 blunt and 30 fire; other damage types already in hitData
            // keep their values.
            hitData.m_damage.m_fire = 0.75f * Damage;

            // Energy continuous regeneration on hit
            if (Ability.GetRegenerationChance() > 0f && Random.Range(0f,1f) <= Ability.GetRegenerationChance()) {
                // GetRegenerationChance is compared with a 0 to 1 roll, so it is a fraction; zero
                // skips the roll entirely.
                Ability.Demigod.DemigodStatusEffect.AddEnergy(1);
            }    
            
            // Demigod skill experience if Surtr
            if (Ability.Demigod is DemigodSurtr) {
                // Add experience based on total damage caused (converted to fire)
                float skillExperience = ((DemigodSurtr)Ability.Demigod).GetSkillDemigodExperiencePerFireDamagePoint() * hitData.m_damage.GetTotalDamage();
                // The total also counts any damage types besides blunt and fire that remain in the
                // hit.
                if (skillExperience > 0f) Ability.Demigod.DemigodStatusEffect.RaiseSkill(NorseDemigods.Instance.SkillDemigod, skillExperience);
            }
            
            base.ModifyAttack(skill, ref hitData);
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir) 
        {
            // Beyond 35 units from the summoner, the surtling moves five times faster.
            if (Vector3.Distance(Ability.Owner.transform.position, m_character.transform.position) >= 35f) speed *= 5f;
            base.ModifySpeed(baseSpeed, ref speed, character, dir);
        }
        
        public override void Stop() 
        {
            // Both Stop and OnDestroy call Ability.Stop, so ending or destroying one surtling's
            // effect stops the ability.
            Ability.Stop();
            base.Stop();
        }
        
        public override void OnDestroy() 
        {
            Ability.Stop();
            base.OnDestroy();
        }
    }
}
