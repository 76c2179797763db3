/*
 * Holds process-wide static state that the rest of the mod reads and fills in: effect prefabs,
 * attack and animation references, layer masks built once when the class is first used, hashed
 * status-effect ids, and two stores of item SharedData. Original shared data is keyed by item name
 * alone, while modified copies are keyed by item name plus ability type. ClearCache resets only
 * the modified store and the demigod reference, so originals and every other cached value survive
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorseDemigods
{
	public class Cache
	{
		/// <summary>
		/// Key for modified item data. Default struct equality compares both fields, so one item
		/// name paired with two ability types gives two separate entries.
		/// </summary>
		public struct CachedItemDataKey
		{
			public readonly string ItemName;
			public readonly Type Ability;

			public CachedItemDataKey(string itemName, Type ability)
			{
				this.ItemName = itemName;
				this.Ability = ability;
			}
		}

		public static GameObject FxLightningWithSoundOnline = null;
		public static GameObject FxLightningWithoutSoundOnline = null;
		public static GameObject FxLightningWithoutSoundOffline = null;
		public static GameObject FxFlameOnline = null;
		public static GameObject FxFlameWithSoundOnline = null;
		public static GameObject FxFlameTransparentOnline = null;
		public static GameObject FxFlameTransparentOffline = null;

		public static Demigod MyDemigod { get; set; } = null;

		public static Piece PieceWard = null;

		public static Attack AcidBoltAttack = null;
		public static Attack ArcaneBoltAttack = null;
		public static Attack IceshardsAttack = null;
		public static Attack LightningBoltAttack = null;
		public static Attack PoisonJavelinAttack = null;
		public static Attack UnarmedClawAttack = null;

		public static AnimationClip CachedAnimPunch1 = null;
		public static AnimationClip CachedAnimPunch2 = null;
		public static AnimationClip CachedAnimSlash1 = null;
		public static AnimationClip CachedAnimSlash2 = null;
		public static AnimationClip CachedAnimSlash3 = null;
		public static AnimationClip CachedAnimSlash4 = null;
		public static AnimationClip CachedAnimFireball1 = null;
		public static AnimationClip CachedAnimFireball2 = null;
		public static AnimationClip CachedAnimMaceSecondary = null;
		public static AnimationClip CachedAnimSwordSecondary = null;
		public static AnimationClip CachedAnimGuardianPower = null;

		public static Vector3? BrennaLocation = null;

		// Masks
		public static LayerMask LayerMaskDestructibles = LayerMask.GetMask(
			"Default",
			"Default_small",
			"hitbox",
			"piece",
			"piece_nonsolid",
			"static_solid",
			"vehicle");
		/// <summary>
		/// Each mask combines the named layers into one bit mask, built once during static
		/// initialization.
		/// </summary>
		public static LayerMask LayerMaskItems = LayerMask.GetMask("item");
		public static LayerMask LayerMaskPieces = LayerMask.GetMask("piece");
		public static LayerMask LayerMaskCharacters =
		LayerMask.GetMask("character", "character_ghost", "character_net");
		/// <summary>
		/// Holds the destructible layers except "hitbox", and adds "item" and "terrain".
		/// </summary>
		public static LayerMask LayerMaskEnvironment = LayerMask.GetMask(
			"Default",
			"Default_small",
			"item",
			"piece",
			"piece_nonsolid",
			"static_solid",
			"terrain",
			"vehicle");
		/// <summary>
		/// Holds the same layers as LayerMaskEnvironment except "terrain".
		/// </summary>
		public static LayerMask LayerMaskEnvNoTerrain = LayerMask.GetMask(
			"Default",
			"Default_small",
			"item",
			"piece",
			"piece_nonsolid",
			"static_solid",
			"vehicle");
		/// <summary>
		/// Holds LayerMaskEnvironment's layers plus "Water".
		/// </summary>
		public static LayerMask LayerMaskEnvWithWater = LayerMask.GetMask(
			"Default",
			"Default_small",
			"item",
			"piece",
			"piece_nonsolid",
			"static_solid",
			"terrain",
			"vehicle",
			"Water");
		/// <summary>
		/// Keeps only solid geometry layers: it leaves out "item", "piece_nonsolid" and "vehicle"
		/// from the environment set.
		/// </summary>
		public static LayerMask LayerMaskEnvOnlySolid = LayerMask.GetMask(
			"Default",
			"Default_small",
			"piece",
			"static_solid",
			"terrain");
		public static LayerMask LayerMaskTerrainWithWater = LayerMask.GetMask("terrain", "Water");
		public static LayerMask LayerMaskTerrain = LayerMask.GetMask("terrain");
		public static LayerMask LayerMaskWater = LayerMask.GetMask("Water");
		public static LayerMask LayerMaskWaterVolume = LayerMask.GetMask("WaterVolume");
		/// <summary>
		/// Covers character, environment and hitbox layers, but includes neither "Water" nor
		/// "WaterVolume".
		/// </summary>
		public static LayerMask LayerMaskEverything = LayerMask.GetMask(
			"character",
			"character_ghost",
			"character_net",
			"Default",
			"Default_small",
			"hitbox",
			"item",
			"piece",
			"piece_nonsolid",
			"static_solid",
			"terrain",
			"vehicle");

		/// <summary>
		/// GetStableHashCode gives the same int on every run, so these ids can be compared with
		/// hashed status-effect names.
		/// </summary>
		public static readonly int s_statusEffectSlowFall = "SlowFall".GetStableHashCode();
		public static readonly int s_statusEffectJCGliding = "JCGliding".GetStableHashCode();
		public static readonly int s_statusEffectDarkWings = "SE_DarkWings".GetStableHashCode();
		public static readonly int s_statusEffectElectricWings = "JC_Electric_Wings_SE".GetStableHashCode();
		public static readonly int s_statusEffectFenringArmor = "SetEffect_FenringArmor".GetStableHashCode();
		public static readonly int s_statusEffectBerserkerArmor = "SetEffect_BerserkerArmor".GetStableHashCode();
		public static readonly int s_statusEffectInfusedBeltStrength = "SE_Infused_Belt_Strength".GetStableHashCode();

		public static readonly int itemHashFistBjornClaw = "FistBjornClaw".GetStableHashCode();
		public static readonly int itemHashFenrirClaws = "FenrirClaws".GetStableHashCode();

		/// <summary>
		/// Offline prefab variants keyed by an int.
		/// </summary>
		public static readonly Dictionary<int, GameObject> OfflinePrefabs = new Dictionary<int, GameObject>();

		/// <summary>
		/// Unmodified item data with one entry per item name; ClearCache never empties it.
		/// </summary>
		public static readonly Dictionary<string, ItemDrop.ItemData.SharedData> OriginalItemSharedDataDictionary =
			new Dictionary<string, ItemDrop.ItemData.SharedData>();

		/// <summary>
		/// Per-ability modified copies of item data, discarded by ClearCache.
		/// </summary>
		public static readonly
		Dictionary<CachedItemDataKey, ItemDrop.ItemData.SharedData> ModifiedItemSharedDataDictionary =
			new Dictionary<CachedItemDataKey, ItemDrop.ItemData.SharedData>();

		public static CachedItemDataKey GetCachedItemDataKey(string itemName, Type ability) =>
			new CachedItemDataKey(itemName, ability);

		/// <summary>
		/// Leaves the original item data, offline prefabs, effects, attacks and animations in
		/// place.
		/// </summary>
		public static void ClearCache()
		{
			ModifiedItemSharedDataDictionary.Clear();
			MyDemigod = null;
		}
	}
}
