/*
 * Implements the bloody archer attribute, whose main effect is the blood bolt. When a projectile
 * hits an enemy, OnProjectileHitEnemy starts a BloodBolt, and the attribute's Update then steps
 * each bolt every frame and drops the finished ones. Each bolt picks the nearest visible enemy it
 * has not hit yet, flies to it, deals the arrow's damage reduced by the loss percentage, and
 * repeats until it reaches the target count or finds no one. The attribute also adds eitr-based
 * bonus damage with a full eitr pool, improves sneaking on spawn, and gives draw and reload
 * modifiers that apply only without heavy armor.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn;
using UnityEngine;

namespace NorseDemigods.Attributes;

public class AttributeBloodyArcher : DemigodAttribute
{
	/// <summary>
	/// One chain of hits that starts at the first arrow victim. It keeps its damage, the characters
	/// it already hit and the last hit position between frames.
	/// </summary>
	public class BloodBolt
	{
		private HitData.DamageTypes damage;

		private Character owner;

		private Character target;

		private GameObject projectile;

		/// <summary>
		/// Seeded with the first victim so the chain never turns back to it.
		/// </summary>
		private List<Character> charactersAlreadyHit;

		private Vector3 latestTargetPosition;

		private int charactersHitCount;

		/// <summary>
		/// Set when a target is picked and cleared after a hit, so Update can tell a target that
		/// vanished in flight from having no target yet.
		/// </summary>
		private bool targetAcquired;

		public bool IsDestroyed { get; private set; }

		public BloodBolt(Character owner, Character characterAlreadyHit, HitData.DamageTypes damage)
		{
			this.owner = owner;
			this.damage = damage;
			charactersAlreadyHit = new List<Character> { characterAlreadyHit };
			latestTargetPosition = charactersAlreadyHit[0].GetCenterPoint();
		}

		public void Update(float dt)
		{
			// A target that died or was removed mid-flight ends the chain and plays the burst at
			// the projectile's current position.
			if (targetAcquired && ((Object)target == (Object)null || target.IsDead() || target.GetHealth() <= 0f))
			{
				SpawnHitSpecialEffects();
				Destroy();
			}
			else
			{
				if (charactersHitCount >= BloodBoltTargetCount.Value)
				{
					Destroy();
					return;
				}
				if ((Object)target != (Object)null)
				{
					Vector3 normalized = (target.GetCenterPoint() - projectile.transform.position).normalized;
					float num = Vector3.Distance(target.GetCenterPoint(), projectile.transform.position);
					projectile.transform.position += normalized * BloodBoltSpeed.Value * dt;
					// If the distance grew after the move, the projectile has passed the target's
					// center this frame, and that counts as the hit.
					if (Vector3.Distance(target.GetCenterPoint(), projectile.transform.position) > num)
					{
						// Damage drops before every hit, including the first bounce. With 100
						// damage and a 30% loss, the first bolt deals 70 and the second deals 49.
						damage.Modify(1f - (float)BloodBoltDamageLoss.Value / 100f);
						HitData hitData = new HitData
						{
							m_damage = damage,
							m_skill = Skills.SkillType.None,
							m_hitType = HitData.HitType.PlayerHit,
							m_backstabBonus = 4f,
							m_point = target.GetCenterPoint(),
							m_dir = normalized
						};
						hitData.SetAttacker(owner);
						target.Damage(hitData);
						projectile.transform.position = target.GetCenterPoint();
						SpawnHitSpecialEffects();
						Helper.DestroyGameObject(projectile);
						// The next search is centred on this victim, and clearing target makes the
						// next frame look for a new one.
						latestTargetPosition = target.GetCenterPoint();
						charactersAlreadyHit.Add(target);
						charactersHitCount++;
						target = null;
						targetAcquired = false;
					}
					return;
				}
				// With no target, the chain either picks the next one and spawns a projectile at
				// the last hit position, or ends when none qualifies.
				FindAndAssignTarget();
				if ((Object)target != (Object)null)
				{
					projectile = Helper.SpawnGameObject(Resources.FxBloodBolt, latestTargetPosition, Quaternion.identity);
					SpawnStartSpecialEffects();
				}
				else
				{
					Destroy();
				}
			}
		}

		private void FindAndAssignTarget()
		{
			List<Character> charactersInRange = new List<Character>();
			Character.GetCharactersInRange(latestTargetPosition, BloodBoltTargetSeekRadius.Value, charactersInRange);
			// Sorting by distance makes the loop below pick the closest valid character.
			charactersInRange = charactersInRange.OrderBy((Character x) => Vector3.Distance(x.GetCenterPoint(), latestTargetPosition)).ToList();
			foreach (Character current in charactersInRange)
			{
				// A candidate must not have been hit before and must be an enemy of the owner. A
				// raycast on the environment layer mask must also find nothing between the last
				// hit position and the candidate.
				if (!charactersAlreadyHit.Contains(current) && Helper.AreCharactersEnemies(owner, current) && !Physics.Raycast(latestTargetPosition, (current.GetCenterPoint() - latestTargetPosition).normalized, out RaycastHit _, Vector3.Distance(latestTargetPosition, current.GetCenterPoint()), Cache.LayerMaskEnvironment))
				{
					target = current;
					targetAcquired = true;
					break;
				}
			}
		}

		private void SpawnStartSpecialEffects()
		{
			Helper.PlaySoundEffect(Resources.SfxHarpStrike1, projectile.transform.position);
		}

		private void SpawnHitSpecialEffects()
		{
			Helper.DestroyFx(Helper.SpawnGameObject(Resources.FxBloodExplosion, projectile.transform.position, Quaternion.identity), false, false);
		}

		private void Destroy()
		{
			Helper.DestroyGameObject(projectile);
			IsDestroyed = true;
		}
	}

	private static ConfigEntry<float> AlteredSneakSpeed;

	private static ConfigEntry<float> AlteredSneakStaminaDrain;

	private static ConfigEntry<int> BloodBoltDamageLoss;

	private static ConfigEntry<int> BloodBoltSpeed;

	private static ConfigEntry<int> BloodBoltTargetCount;

	private static ConfigEntry<int> BloodBoltTargetSeekRadius;

	private static ConfigEntry<int> BonusDamageArrows;

	private static ConfigEntry<float> BonusDamagePerEitr;

	private static ConfigEntry<int> BonusDrawSpeedBows;

	private static ConfigEntry<int> ReloadSpeedModifierCrossbows;

	private static ConfigEntry<int> SkillBowsXpModifier;

	/// <summary>
	/// Active bolts for this attribute. Bolts mark themselves destroyed and are removed here on the
	/// next Update.
	/// </summary>
	private readonly List<BloodBolt> bloodBolts = new List<BloodBolt>();

	private static void SetupConfigs(ConfigFile config, string category)
	{
		AlteredSneakSpeed = config.Bind(category, Configs.GenerateConfigKey("AlteredSneakSpeed"), 2.75f, new ConfigDescription("Changes the player's sneak speed to this value. A value of '2.0' will apply no changes to this attribute, which is the game's default value.", new AcceptableValueRange<float>(0.1f, 10f), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
		AlteredSneakStaminaDrain = config.Bind(category, Configs.GenerateConfigKey("AlteredSneakStaminaDrain"), 3f, new ConfigDescription("Changes the player's sneak stamina drain to this value. A value of '5.0' will apply no changes to this attribute, which is the game's default value.", new AcceptableValueRange<float>(0f, 20f), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
		BloodBoltDamageLoss = config.Bind(category, Configs.GenerateConfigKey("BloodBoltDamageLoss", "%"), 30, new ConfigDescription("Determines the damage loss every time the divine bolt jumps to a new target.", new AcceptableValueRange<int>(0, 100), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
		BloodBoltSpeed = config.Bind(category, Configs.GenerateConfigKey("BloodBoltSpeed"), 30, new ConfigDescription("Determines the speed of the blood bolt.", new AcceptableValueRange<int>(1, 200), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
		BloodBoltTargetCount = config.Bind(category, Configs.GenerateConfigKey("BloodBoltTargetCount"), 2, new ConfigDescription("Determines the number of enemies the blood bolt will hit (the initial target struck by an arrow does not count).", new AcceptableValueRange<int>(1, 10), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
		BloodBoltTargetSeekRadius = config.Bind(category, Configs.GenerateConfigKey("BloodBoltTargetSeekRadius"), 15, new ConfigDescription("Determines the maximum distance from the latest hit target the blood bolt can travel.", new AcceptableValueRange<int>(1, 100), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
		BonusDamageArrows = config.Bind(category, Configs.GenerateConfigKey("BonusDamageArrows", "%"), 30, new ConfigDescription("Additional damage, as a percentage, a bow will cause as spirit damage (based on the total bow's or crossbow's base damage including the launched arrow). A value of '20%' on a bow and arrow with a total of 10 damage would result in a final damage of 12.", new AcceptableValueRange<int>(0, 500), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
		BonusDamagePerEitr = config.Bind(category, Configs.GenerateConfigKey("BonusDamagePerEitr"), 2f, new ConfigDescription("Determines the bonus true damage per available eitr point inflicted on the primary target. A value of '0.5' would mean additional 25 damage on 50 available eitr points. All available eitr will be consumed and the effect can only be triggered if eitr is full.", new AcceptableValueRange<float>(0f, 10f), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
		BonusDrawSpeedBows = config.Bind(category, Configs.GenerateConfigKey("BonusDrawSpeedBows", "%"), 25, new ConfigDescription("Determines how much faster bows will be drawn when not wearing any heavy armor.", new AcceptableValueRange<int>(0, 100), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
		ReloadSpeedModifierCrossbows = config.Bind(category, Configs.GenerateConfigKey("ReloadSpeedModifierCrossbows", "%"), 70, new ConfigDescription("Modifier, as a percentage, to the reload speed of crossbows.", new AcceptableValueRange<int>(1, 200), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
		SkillBowsXpModifier = config.Bind(category, Configs.GenerateConfigKey("SkillBowsXpModifier", "%"), 200, new ConfigDescription("Multiplies the experience obtained with this skill by this amount. Default game value = 100%.", new AcceptableValueRange<int>(0, 1000), new object[1] { Configs.IsAdminOnlyAndAdvanced }));
	}

	public AttributeBloodyArcher()
	{
	}

	public AttributeBloodyArcher(object properties)
		: base(properties)
	{
	}

	public AttributeBloodyArcher(Player owner, Demigod demigod, object properties)
		: base(owner, demigod, properties)
	{
	}

	public override string GetTooltip()
	{
		return Helper.SafeFormat(base.GetTooltip(), BonusDamageArrows.Value * Helper.GetDamageModifier(), (BonusDamagePerEitr.Value * Helper.GetDamageModifier(Owner)).ToString("0.0"), BonusDrawSpeedBows.Value, 100 - ReloadSpeedModifierCrossbows.Value, BloodBoltTargetCount.Value, BloodBoltDamageLoss.Value);
	}

	public override string GetStatusTooltip()
	{
		return Helper.SafeFormat(base.GetStatusTooltip(), (GetDrawSpeedFactor() * 100f).ToString("0"), (GetReloadSpeedModifier() * 100f).ToString("0"), (Helper.PlayerWearingHeavyArmorCount(Owner) > 0) ? NorseDemigods.Localization.TryTranslate("$attribute_wearing_heavy_armor") : string.Empty);
	}

	public override void Update(float dt)
	{
		// Going backwards lets RemoveAt drop entries without skipping the next element.
		for (int num = bloodBolts.Count - 1; num >= 0; num--)
		{
			if (bloodBolts[num] == null || bloodBolts[num].IsDestroyed)
			{
				bloodBolts.RemoveAt(num);
			}
			else
			{
				bloodBolts[num].Update(dt);
			}
		}
		base.Update(dt);
	}

	public override void OnVictimDamage(Character victim, HitData hit)
	{
		// The bonus needs a bow or crossbow in hand and a full pool that is above zero.
		if (((Humanoid)Owner).GetCurrentWeapon() != null && (((Humanoid)Owner).GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Crossbows || ((Humanoid)Owner).GetCurrentWeapon().m_shared.m_skillType == Skills.SkillType.Bows) && Owner.GetEitr() > 0f && Owner.GetEitr() >= ((Character)Owner).GetMaxEitr())
		{
			// The bonus is added to the true damage field. With 50 eitr and a value of 2, it adds
			// 100 times the damage modifier. It is computed before UseEitr because the pool reads
			// zero afterwards.
			hit.m_damage.m_damage += Owner.GetEitr() * BonusDamagePerEitr.Value * Helper.GetDamageModifier(Owner);
			((Character)Owner).UseEitr(Owner.GetEitr());
			Helper.SpawnGameObject(Resources.FxBloodExplosion, hit.m_point, Quaternion.identity);
			Helper.PlaySoundEffect(Resources.SfxHarpStrike2, hit.m_point);
		}
		base.OnVictimDamage(victim, hit);
	}

	public override void OnPlayerSpawned()
	{
		// The sneak speed is only raised: a config value at or below the game default of 2, or a
		// current speed already higher, leaves it unchanged.
		if (AlteredSneakSpeed.Value > 2f && ((Character)Owner).m_crouchSpeed < AlteredSneakSpeed.Value)
		{
			((Character)Owner).m_crouchSpeed = AlteredSneakSpeed.Value;
		}
		// In the same way, stamina drain is only lowered, and only when the config is below the
		// default of 5.
		if (AlteredSneakStaminaDrain.Value < 5f && Owner.m_sneakStaminaDrain > AlteredSneakStaminaDrain.Value)
		{
			Owner.m_sneakStaminaDrain = AlteredSneakStaminaDrain.Value;
		}
		base.OnPlayerSpawned();
	}

	public void OnProjectileHitEnemy(Character victim, HitData.DamageTypes damage)
	{
		// Starts a new chain. The victim is passed in so it is excluded from the bounces.
		bloodBolts.Add(new BloodBolt(Owner, victim, damage));
	}

	public void ModifyWeaponSharedData(ItemDrop.ItemData.SharedData modifiedData, in ItemDrop.ItemData.SharedData originalData)
	{
		// Scaling from the original reload time keeps repeated calls from stacking. The default of
		// 70 gives 0.7 of the original time.
		modifiedData.m_attack.m_reloadTime = originalData.m_attack.m_reloadTime * GetReloadSpeedModifier();
	}

	public float GetDrawSpeedFactor()
	{
		// Any heavy armor piece removes the draw bonus. Without it, the default 25 gives 1.25.
		if (Helper.PlayerWearingHeavyArmorCount(Owner) != 0)
		{
			return 1f;
		}
		return (float)BonusDrawSpeedBows.Value / 100f + 1f;
	}

	public float GetReloadSpeedModifier()
	{
		if (Helper.PlayerWearingHeavyArmorCount(Owner) != 0)
		{
			return 1f;
		}
		// A factor on reload time, so values under 100 shorten it. The tooltip shows 100 minus
		// this value, for example 30, as the reduction.
		return (float)ReloadSpeedModifierCrossbows.Value / 100f;
	}

	public float GetBonusDamageFactorArrows()
	{
		// With 30% and a modifier of 1, the bonus factor is 0.3.
		return (float)BonusDamageArrows.Value / 100f * Helper.GetDamageModifier();
	}

	public float GetSkillBowsExperienceModifier()
	{
		// 200 gives a factor of 2, doubling bow experience.
		return (float)SkillBowsXpModifier.Value / 100f;
	}
}
