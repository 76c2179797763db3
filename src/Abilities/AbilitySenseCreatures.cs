/*
 * A one-shot detection ability. Execute scans characters within MaxRange and, for each enemy,
 * spawns a star effect beside the player in that enemy's direction: red for prefabs matched by the
 * configurable prey list, purple for any other enemy when abilities are infused. Each effect is
 * stored with its offset from the player; Update moves them with the player until the timer set
 * from AbilityDuration runs out, then destroys them all. The prey list is parsed from
 * comma-separated config at setup and parsed again whenever the setting changes.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorseDemigods.Abilities
{
   public class AbilitySenseCreatures : DemigodAbility
   {
      private static ConfigEntry<int> AbilityCooldown;
      private static ConfigEntry<int> AbilityDuration;
      private static ConfigEntry<int> MaxRange;

      private const float EffectSpawnDistanceFromPlayer = 1.5f;
      private const float EffectSpawnHeightAdjustment = 0.5f;

      /// <summary>
      /// A value of -1 or 0 means no effects are shown; a positive value counts down while they are
      /// visible, and CanExecute refuses use during that time.
      /// </summary>
      private float effectfadeTimer = -1.0f;

      private readonly List<PreyEffect> preyEffects = new List<PreyEffect>();

      //semi-configurable lists
      private static ConfigEntry<string> PreyList;
      /// <summary>
      /// Filled by PreyPrefabsSettingChanged from the comma-separated PreyList value.
      /// </summary>
      private static List<string> PreyListPrefabs;

      public AbilitySenseCreatures(DemigodAbility.AbilityParametersStruct abilityInfo) : base(abilityInfo)
      {
      }

      public AbilitySenseCreatures(Player player, Demigod demigod, DemigodAbility.AbilityParametersStruct abilityInfo) : base(player, demigod, abilityInfo)
      {
         Icon = Resources.IconAbilitySenseCreatures;
         Cooldown = AbilityCooldown.Value;
      }

      private static void SetupConfigs(ConfigFile config, string category)
      {
         AbilityCooldown = config.Bind(category, Configs.GenerateConfigKey("AbilityCooldown", "seconds"), 3, new ConfigDescription("Determines the time, in seconds, that the player must wait before using the ability again.", new AcceptableValueRange<int>(0, 600), Configs.IsAdminOnlyAndAdvanced));
         AbilityDuration = config.Bind(category, Configs.GenerateConfigKey("AbilityDuration", "seconds"), 1, new ConfigDescription("Determines the time, in seconds, that the active effects will last.", new AcceptableValueRange<int>(1, 300), Configs.IsAdminOnlyAndAdvanced));
         MaxRange = config.Bind(category, Configs.GenerateConfigKey("MaxRange"), 70, new ConfigDescription("Maximum distance from the player at which a creature can be detected.", new AcceptableValueRange<int>(1, 115), Configs.IsAdminOnlyAndAdvanced));
         PreyList = config.Bind(category, Configs.GenerateConfigKey("PreyList"), "Boar,Deer,Wolf,Lox,Hare,Asksvin,Fox_TW,Razorback_TW,BlackBear_TW,RottingElk_TW,GrizzlyBear_TW", new ConfigDescription("Names of the prefabs separated by commas.", null, new ConfigurationManagerAttributes { IsAdminOnly = true, IsAdvanced = true, CustomDrawer = Configs.TextAreaDrawer }));

         PreyList.SettingChanged += PreyPrefabsSettingChanged;
         // Called once directly so the list is filled before first use; SettingChanged fires only
         // on later edits.
         PreyPrefabsSettingChanged(null, null);
      }

      private static void PreyPrefabsSettingChanged(object sender, EventArgs e)
      {
         if (Helper.StringToList(PreyList.Value, ref PreyListPrefabs))
            Jotunn.Logger.LogInfo($"Config entry '{nameof(PreyList)}' for entity '{"AttributeHunter"}' parsed successfully.");
         else
            Jotunn.Logger.LogError($"Could not parse config entry '{nameof(PreyList)}' for entity '{"AttributeHunter"}'.");
      }
      
      public override string GetTooltip()
      {
         return Helper.SafeFormat(base.GetTooltip(), MaxRange.Value);
      }

      public override void Update(float dt)
      {
         if (effectfadeTimer > 0.0f)
         {
            effectfadeTimer -= dt;
            if (effectfadeTimer <= 0.0f)
            {
               // Iterates backwards so RemoveAt never shifts an entry that has not been visited
               // yet.
               for (int i = preyEffects.Count - 1; i >= 0; i--)
               {
                  Helper.DestroyFx(preyEffects[i].Effect, true);
                  preyEffects.RemoveAt(i);
               }
            }
            else
            {
               // Each effect is placed again at the player's position plus its stored offset, so
               // effects move with the player but keep their original direction.
               foreach(PreyEffect preyEffect in preyEffects)
                  preyEffect.Effect.transform.position = Owner.transform.position + preyEffect.Offset;
            }
         }

         base.Update(dt);
      }

      public override bool CanExecute(bool showMessage = true)
      {
         // Refuses while the player is busy and while earlier effects are still shown.
         if (Helper.IsPlayerBusy(Owner, true, true, true) || effectfadeTimer > 0.0f)
            return false;

         return base.CanExecute(showMessage);
      }

      public override void Execute()
      {
         List<Character> characters = new List<Character>();
         Character.GetCharactersInRange(Owner.transform.position, MaxRange.Value, characters);

         foreach (Character character in characters)
         {
            if (Helper.AreCharactersEnemies(Owner, character))
            {
               // Matching is by name prefix, so instance names with extra suffixes still match;
               // the first list entry that matches wins.
               string prefabName = PreyListPrefabs.FirstOrDefault(x => character.gameObject.name.StartsWith(x));
               bool infused = Helper.AreAbilitiesInfused(Owner);

               if (prefabName != null || infused)
               {
                  Vector3 directionFromPlayerToCreature = (character.transform.position - Owner.transform.position).normalized;
                  // Because y is zeroed after normalizing, the vector is shorter than 1 for
                  // creatures above or below the player, so their effect sits closer than
                  // EffectSpawnDistanceFromPlayer.
                  directionFromPlayerToCreature.y = 0;

                  GameObject effect = Helper.SpawnGameObject(prefabName != null ? Resources.FxStarsRed : Resources.FxStarsPurple, Owner.GetCenterPoint() + directionFromPlayerToCreature * EffectSpawnDistanceFromPlayer + new Vector3(0, EffectSpawnHeightAdjustment, 0), Owner.transform.rotation);
                  // Scale runs from full size at distance 0 down to half size at MaxRange. Example
                  // with range 70: a creature 35 away gives 1 - 0.5 * 0.5 = 0.75.
                  effect.transform.localScale *= (1.0f - (Vector3.Distance(character.transform.position, Owner.transform.position) / MaxRange.Value * 0.5f));

                  // The offset is measured from the player's transform position, the same point
                  // Update adds it back to.
                  PreyEffect preyEffect = new PreyEffect(effect, effect.transform.position - Owner.transform.position);
                  preyEffects.Add(preyEffect);
               }
            }
         }

         // The timer and the success sound are set only when at least one effect was spawned;
         // base.Execute runs in both cases.
         if (preyEffects.Count > 0)
         {
            effectfadeTimer = AbilityDuration.Value;
            Helper.PlaySoundEffect(Resources.SfxSenseCreatures, Owner.gameObject.transform);
         }
         else
         {
            Helper.PlaySoundEffect(Resources.SfxSenseCreaturesFailed, Owner.gameObject.transform);
         }

         base.Execute();
      }

      /// <summary>
      /// Pairs a spawned effect with its fixed offset from the player.
      /// </summary>
      public class PreyEffect
      {
         public GameObject Effect;
         public Vector3 Offset;
         
         public PreyEffect(GameObject effect, Vector3 offset)
         {
            Effect = effect;
            Offset = offset;
         }
      }
   }
}
