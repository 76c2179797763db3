/*
 * Loads the mod's embedded Unity asset bundle into public static fields and then builds further
 * prefabs from those assets. LoadResources loads each prefab, texture, material and clip, wires a
 * BeamEmitter onto the energy beam effect, and unloads the bundle. It then reads the embedded wolf
 * name list, fills the language table, and finally calls CreateSoundEffectsGameObjects, which uses
 * reflection over the Sfx fields and an SFX.json beside the mod to build one networked audio
 * prefab per clip. CreateMockedAsset clones vanilla staff and spear attacks into Cache and
 * attaches Projectile components to bundle effects. CreateCustomCreatures registers friendly
 * copies of vanilla creatures. LoadResources must run first because the others read the fields it
 * fills.
 */
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using NorseDemigods.Abilities;
using NorseDemigods.Controllers;
using SimpleJson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace NorseDemigods
{
    /// <summary>
    /// Static holder with no instance state: every field is public and is written by the loader
    /// methods below, so any code in the mod can read an asset directly, as Resources.FxBlast, once
    /// LoadResources has run. Before that every asset field is null.
    /// </summary>
    public static class Resources
    {
        //Prefabs
        public static GameObject RuneStone;
        /// <summary>
        /// Each GameObject field here is a prefab loaded by path in LoadResources; a path the
        /// bundle does not contain leaves its field null without any error at load time, so the
        /// problem only shows when the field is first used.
        /// </summary>
        public static GameObject FenrirClaws;
        public static GameObject FishWithHoney;
        public static GameObject FxAcidBolt;
        public static GameObject FxAcidExplosion;
        public static GameObject FxArcaneBolt;
        public static GameObject FxArcaneExplosion;
        public static GameObject FxArcaneHand;
        public static GameObject FxArcaneMeditation;
        public static GameObject FxArcaneMist;
        public static GameObject FxArcaneShield;
        public static GameObject FxArrowTrailBlue;
        public static GameObject FxBlast;
        public static GameObject FxBlink;
        public static GameObject FxBlinkImpact;
        public static GameObject FxBloodAura;
        public static GameObject FxBloodBlast;
        public static GameObject FxBloodBolt;
        public static GameObject FxBloodExplosion;
        public static GameObject FxBloodHealing;
        public static GameObject FxBloodSlash;
        public static GameObject FxBlueLeaves;
        public static GameObject FxBombExplosion;
        /// <summary>
        /// FxBombProjectile gets its Projectile component in CreateMockedAsset, not at load time,
        /// so spawning it before that method has run gives an object without the projectile setup
        /// from this class.
        /// </summary>
        public static GameObject FxBombProjectile;
        public static GameObject FxBurningGround;
        public static GameObject FxCombustion;
        public static GameObject FxCorpseExplosion;
        public static GameObject FxDarkAura;
        public static GameObject FxDashTrailBlueOffline;
        public static GameObject FxDashTrailBlueSmallOffline;
        public static GameObject FxDashTrailGreenOffline;
        public static GameObject FxDecayAura;
        public static GameObject FxDecayTrail;
        public static GameObject FxDivineBolt;
        public static GameObject FxDivineExplosion;
        public static GameObject FxElementalSpear;
        /// <summary>
        /// FxEnergyBeam is the only prefab changed inside LoadResources itself: a BeamEmitter is
        /// added and wired to its named children right after loading.
        /// </summary>
        public static GameObject FxEnergyBeam;
        public static GameObject FxEnergyWisp;
        public static GameObject FxEnergyWispSpawn;
        public static GameObject FxExplosion;
        public static GameObject FxFeathers;
        public static GameObject FxFireAura;
        public static GameObject FxFireExpansion;
        public static GameObject FxFireExplosion;
        public static GameObject FxFireExplosion2;
        public static GameObject FxFireShield;
        public static GameObject FxFireSlash;
        public static GameObject FxFrostAura;
        public static GameObject FxFrostExplosion;
        public static GameObject FxFrostHand;
        public static GameObject FxFrostHit;
        public static GameObject FxFrostNova;
        public static GameObject FxFrostSlash;
        public static GameObject FxHolyAura;
        public static GameObject FxHolyConjuration;
        public static GameObject FxHolyExplosion;
        public static GameObject FxHolyHealing;
        public static GameObject FxHolyHit;
        public static GameObject FxHolyShield;
        public static GameObject FxHolyStrike;
        public static GameObject FxHolySun;
        public static GameObject FxLightningAura;
        public static GameObject FxLightningBeamOffline;
        public static GameObject FxLightningBolt;
        public static GameObject FxLightningExpansion;
        public static GameObject FxLightningExplosion1;
        public static GameObject FxLightningExplosion2;
        public static GameObject FxLightningHit;
        public static GameObject FxLightningMist;
        public static GameObject FxLightningShield;
        public static GameObject FxLightningSlash;
        /// <summary>
        /// FxLightningTorpedo, like FxBombProjectile, becomes a projectile only through
        /// CreateMockedAsset, which gives it zero gravity.
        /// </summary>
        public static GameObject FxLightningTorpedo;
        public static GameObject FxMistAura;
        public static GameObject FxMistImpact;
        public static GameObject FxMistOrb;
        public static GameObject FxMusicNotes;
        public static GameObject FxNanoCube;
        public static GameObject FxNatureHealing;
        public static GameObject FxNatureMist;
        public static GameObject FxNatureTrail;
        public static GameObject FxNatureWisp;
        public static GameObject FxNightAura;
        public static GameObject FxPoisonAura;
        public static GameObject FxPoisonCapsulle;
        public static GameObject FxPoisonExplosion;
        public static GameObject FxPoisonHit;
        public static GameObject FxShadowAura;
        public static GameObject FxShadowHit;
        public static GameObject FxSnowAura;
        public static GameObject FxStarsPurple;
        public static GameObject FxStarsRed;
        public static GameObject FxStoneHit;
        public static GameObject FxStoneShield;
        public static GameObject FxTeleport1;
        public static GameObject FxTeleport2;
        public static GameObject FxTitanPunchHit;
        public static GameObject FxTornado;
        public static GameObject FxWaterAura;
        public static GameObject FxWaterImpact;
        public static GameObject FxWaterMeditation;
        public static GameObject FxWaterShield1;
        public static GameObject FxWaterShield2;
        public static GameObject FxWaterSphere;
        public static GameObject FxWindAura;
        public static GameObject FxWindBeam;
        public static GameObject FxWindBlast;
        public static GameObject FxWindBuff;
        public static GameObject FxWindCharging;
        public static GameObject FxWindChargingLighter;
        public static GameObject FxWindDirectionalWoosh;
        public static GameObject FxWindExplosion;
        public static GameObject FxWindExplosionBlast;
        public static GameObject FxWindHeal;
        public static GameObject FxWindHit;
        public static GameObject FxWindRadialLoop;
        public static GameObject FxWindShield;
        public static GameObject FxWindSphere;
        public static GameObject FxWindWhirlwind;
        public static GameObject InfusedThunderStone;
        public static GameObject SweetSushi;
        /// <summary>
        /// The Ui*Meter prefabs are loaded as plain GameObjects and are not changed anywhere in
        /// this class.
        /// </summary>
        public static GameObject UiAirMeter;
        public static GameObject UiAirTealMeter;
        public static GameObject UiEnergyMeter;
        public static GameObject UiEnergyPlusAirMeter;
        public static GameObject UiEnergyPlusFlameMeter;
        public static GameObject UiFlameMeter;
        public static GameObject UiFrostMeter;
        public static GameObject UiFrostPlusNatureMeter;
        public static GameObject UiHolyMeter;
        public static GameObject UiNatureMeter;
        public static GameObject UiNaturePlusBloodMeter;
        public static GameObject UiNeckMeter;
        public static GameObject UiSkeletonMeter;
        public static GameObject UiWaterMeter;
        public static GameObject UiWolfMeter;

        // Icons
        public static Texture2D IconAbilityBlast;
        /// <summary>
        /// Icon textures come from the Icons folder of the bundle, one field per file, with field
        /// names following the file names except for IconWaterSphere further down.
        /// </summary>
        public static Texture2D IconAbilityBomb;
        public static Texture2D IconAbilityBurningGround;
        public static Texture2D IconAbilityCharm;
        public static Texture2D IconAbilityCleave;
        public static Texture2D IconAbilityCrushBlue;
        public static Texture2D IconAbilityCrushRed;
        public static Texture2D IconAbilityDarkAura;
        public static Texture2D IconAbilityDashBlue;
        public static Texture2D IconAbilityDashGreen;
        public static Texture2D IconAbilityDashPurple;
        public static Texture2D IconAbilityDashRed;
        public static Texture2D IconAbilityEnergyWisp;
        public static Texture2D IconAbilityFrostNova;
        public static Texture2D IconAbilityHolyConjuration;
        public static Texture2D IconAbilityHolyHeal;
        public static Texture2D IconAbilityHolyShield;
        public static Texture2D IconAbilityHolySun;
        public static Texture2D IconAbilityInfusedArrow;
        public static Texture2D IconAbilityLightningStorm;
        public static Texture2D IconAbilityMeteor;
        public static Texture2D IconAbilityMinions;
        public static Texture2D IconAbilityNanoCube;
        public static Texture2D IconAbilityNatureWisp;
        public static Texture2D IconAbilityNeck;
        public static Texture2D IconAbilityPoisonCloud;
        public static Texture2D IconAbilityRestorationBlue;
        public static Texture2D IconAbilityRestorationPurple;
        public static Texture2D IconAbilitySacrifice;
        public static Texture2D IconAbilitySenseCreatures;
        public static Texture2D IconAbilitySharpMistBlue;
        public static Texture2D IconAbilitySharpMistGreen;
        public static Texture2D IconAbilitySharpMistPurple;
        public static Texture2D IconAbilitySharpSlash;
        public static Texture2D IconAbilitySlashBlue;
        public static Texture2D IconAbilitySlashRed;
        public static Texture2D IconAbilitySoar;
        public static Texture2D IconAbilityStagger;
        public static Texture2D IconAbilityStoneGolem;
        public static Texture2D IconAbilitySurtling;
        public static Texture2D IconAbilityTelekinesis;
        public static Texture2D IconAbilityTeleport;
        public static Texture2D IconAbilityTornado;
        public static Texture2D IconAbilityVortex;
        public static Texture2D IconAbilityWarp;
        public static Texture2D IconAbilityWhirlwind;
        public static Texture2D IconAbilityWindShield;
        public static Texture2D IconAbilityWolf;
        /// <summary>
        /// IconWaterSphere lacks the Ability part of its name, yet LoadResources reads it from
        /// icon_ability_water_sphere.png, so trace it by file name rather than by field name.
        /// </summary>
        public static Texture2D IconWaterSphere;
        public static Texture2D IconInfusedAncientSeed;
        public static Texture2D IconInfusedBloodbag;
        public static Texture2D IconInfusedBones;
        public static Texture2D IconInfusedChitin;
        public static Texture2D IconInfusedClaws;
        public static Texture2D IconInfusedCrystal;
        public static Texture2D IconInfusedDragonTear;
        public static Texture2D IconInfusedEarthbreaker;
        public static Texture2D IconInfusedEarthbreakerGrand;
        public static Texture2D IconInfusedEitr;
        public static Texture2D IconInfusedFeathers;
        public static Texture2D IconInfusedHammer;
        public static Texture2D IconInfusedHardAntlers;
        public static Texture2D IconInfusedHoney;
        public static Texture2D IconInfusedIron;
        public static Texture2D IconInfusedLeatherScraps;
        public static Texture2D IconInfusedLiquidFrost;
        public static Texture2D IconInfusedMegingjord;
        public static Texture2D IconInfusedMorgenHeart;
        public static Texture2D IconInfusedSerpentScale;
        public static Texture2D IconInfusedSurtling;
        public static Texture2D IconSweetFish;
        public static Texture2D IconSweetFishWithCarrot;
        public static Texture2D IconSweetFishWithOnion;
        public static Texture2D IconSweetFishWithTurnip;
        public static Texture2D IconSweetShrimp;
        public static Texture2D IconSweetSushi;
        public static Texture2D IconValkyrie;

        // Wallpapers
        public static Texture2D WallpaperRunestoneMenu;

        //Materials
        public static Material GhostMaterialBlue;
        /// <summary>
        /// The three ghost materials are applied by CreateCustomCreatures when the matching ability
        /// asks for it: green on the friendly Neck, red on every skinned mesh of the friendly
        /// golem, blue on the friendly wolf.
        /// </summary>
        public static Material GhostMaterialGreen;
        public static Material GhostMaterialRed;
        public static Material StealthMaterial;

        //Sounds
        public static AudioClip SfxBirdsFlapping;
        /// <summary>
        /// The Sfx prefix on these names carries meaning: CreateSoundEffectsGameObjects finds clips
        /// by reflecting over public static fields whose names start with Sfx and matches each name
        /// against SFX.json, so renaming a field means renaming its JSON entry too, and a
        /// non-AudioClip field given this prefix would fail the cast there.
        /// </summary>
        public static AudioClip SfxBlast;
        public static AudioClip SfxBlink;
        public static AudioClip SfxBlood1;
        public static AudioClip SfxBlood2;
        public static AudioClip SfxBombExplosion;
        public static AudioClip SfxCharging1;
        public static AudioClip SfxCharging2;
        public static AudioClip SfxCharm;
        public static AudioClip SfxCurse;
        public static AudioClip SfxDash1;
        public static AudioClip SfxDash2;
        public static AudioClip SfxDecay1;
        public static AudioClip SfxDecay2;
        public static AudioClip SfxDeepBlast;
        public static AudioClip SfxDisenchant;
        public static AudioClip SfxDramaticImpact;
        public static AudioClip SfxEagle1;
        public static AudioClip SfxEagle2;
        public static AudioClip SfxElectricity;
        public static AudioClip SfxEnchant;
        public static AudioClip SfxEnergyBeam;
        public static AudioClip SfxEnergyBlast;
        public static AudioClip SfxEnergyChanneling;
        public static AudioClip SfxExplosion;
        public static AudioClip SfxFireballWoosh1;
        public static AudioClip SfxFireballWoosh2;
        public static AudioClip SfxFireBeam;
        public static AudioClip SfxFireBurst;
        public static AudioClip SfxFrostNovaCharge;
        public static AudioClip SfxGlass;
        public static AudioClip SfxHarpLoop;
        public static AudioClip SfxHarpStrike1;
        public static AudioClip SfxHarpStrike2;
        public static AudioClip SfxHealing;
        public static AudioClip SfxHeavyImpact;
        public static AudioClip SfxHolyConjuration;
        public static AudioClip SfxHolyHeal;
        public static AudioClip SfxHolyShield;
        public static AudioClip SfxHolyStrike;
        public static AudioClip SfxHorn;
        public static AudioClip SfxImpact1;
        public static AudioClip SfxImpact2;
        public static AudioClip SfxImpact3;
        public static AudioClip SfxLaser;
        public static AudioClip SfxLightning;
        public static AudioClip SfxLightningStart;
        public static AudioClip SfxMeditation;
        public static AudioClip SfxNotification;
        public static AudioClip SfxPlasmaCharge;
        public static AudioClip SfxPlasmaWoosh;
        public static AudioClip SfxPullForward;
        public static AudioClip SfxPullUpwards;
        public static AudioClip SfxRestoration;
        public static AudioClip SfxRocks;
        public static AudioClip SfxSenseCreatures;
        public static AudioClip SfxSenseCreaturesFailed;
        public static AudioClip SfxSlash;
        public static AudioClip SfxTelekinesisLoop;
        public static AudioClip SfxTeleport;
        public static AudioClip SfxTexturedExplosion;
        public static AudioClip SfxTexturedImpact;
        public static AudioClip SfxThunder;
        public static AudioClip SfxThunderImpact;
        public static AudioClip SfxTornado;
        public static AudioClip SfxTreeEnergy;
        public static AudioClip SfxWater;
        public static AudioClip SfxWaterSplash;
        public static AudioClip SfxWaveExplosion;
        public static AudioClip SfxWhirlwind;
        public static AudioClip SfxWind;
        public static AudioClip SfxWindBreeze;
        public static AudioClip SfxWindMagic;
        public static AudioClip SfxWindMystic;
        public static AudioClip SfxWispAlert;
        public static AudioClip SfxWispSpawn;
        public static AudioClip SfxWoosh1;
        public static AudioClip SfxWoosh2;
        public static AudioClip SfxWoosh3;
        public static AudioClip SfxWoosh4;
        public static AudioClip SfxWoosh5;
        public static AudioClip SfxWooshCharging;
        /// <summary>
        /// Maps each loaded clip to the audio prefab built for it. It is recreated empty each time
        /// CreateSoundEffectsGameObjects runs and only gets keys for clips that have an entry in
        /// SFX.json, so lookups for other clips find nothing.
        /// </summary>
        public static Dictionary<AudioClip, GameObject> AudioClips;

        /// <summary>
        /// Language code to language name table, rebuilt by LoadResources. Codes are upper case and
        /// two-part codes use a hyphen, as in PT-BR; the default string comparer makes lookups
        /// case-sensitive, so pt-br would not match.
        /// </summary>
        public static Dictionary<string, string> Languages;
        /// <summary>
        /// One entry per line of the embedded WolfNames.txt, in file order; blank lines are kept as
        /// empty names because the reader adds every line it returns.
        /// </summary>
        public static List<string> WolfNames;

        /// <summary>
        /// Must run before any other method here. The order inside matters: every asset is loaded
        /// before the bundle is unloaded, and CreateSoundEffectsGameObjects is called last because
        /// it reads the Sfx fields assigned here. A second call reassigns every field and replaces
        /// the wolf name list and language table.
        /// </summary>
        public static void LoadResources()
        {
            // Load asset bundle from embedded resource
            Assembly thisExe = Assembly.GetExecutingAssembly();
            // Single throws if no manifest resource name ends with norsedemigods or if more than
            // one does, so adding a second resource with that suffix would stop loading at
            // startup.
            string resourceName = thisExe.GetManifestResourceNames().Single(str => str.EndsWith("norsedemigods"));
            // Stream over the embedded bundle bytes; the using block below disposes it as soon as
            // LoadFromStream returns.
            System.IO.Stream file = thisExe.GetManifestResourceStream(resourceName);

            AssetBundle assetBundle;
            using (file)
            {
                // LoadFromStream returns null when the data is not a valid bundle, in which case
                // the first LoadAsset call below throws a NullReferenceException.
                assetBundle = AssetBundle.LoadFromStream(file);
            }

            // Load all assets from the bundle
            RuneStone = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/demigod_rune_stone.prefab");
            // Paths are full project paths as stored in the bundle, with folder and extension;
            // moving or renaming an asset in the bundle means changing its string here, or the
            // field silently stays null.
            FenrirClaws = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/fenrir_claws.prefab");
            FishWithHoney = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/fish_with_honey.prefab");
            FxAcidBolt = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_acid_bolt.prefab");
            FxAcidExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_acid_explosion.prefab");
            FxArcaneBolt = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_arcane_bolt.prefab");
            FxArcaneExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_arcane_explosion.prefab");
            FxArcaneHand = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_arcane_hand.prefab");
            FxArcaneMeditation = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_arcane_meditation.prefab");
            FxArcaneMist = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_arcane_mist.prefab");
            FxArcaneShield = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_arcane_shield.prefab");
            FxArrowTrailBlue = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_arrow_trail_blue.prefab");
            FxBlast = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_blast.prefab");
            FxBlink = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_blink.prefab");
            FxBlinkImpact = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_blink_impact.prefab");
            FxBloodAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_blood_aura.prefab");
            FxBloodBlast = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_blood_blast.prefab");
            FxBloodBolt = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_blood_bolt.prefab");
            FxBloodExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_blood_explosion.prefab");
            FxBloodHealing = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_blood_healing.prefab");
            FxBloodSlash = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_blood_slash.prefab");
            FxBlueLeaves = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_blue_leaves.prefab");
            FxBombExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_bomb_explosion.prefab");
            FxBombProjectile = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_bomb_projectile.prefab");
            FxBurningGround = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_burning_ground.prefab");
            FxCombustion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_combustion.prefab");
            FxCorpseExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_corpse_explosion.prefab");
            FxDarkAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_dark_aura.prefab");
            // The three fields ending in Offline load files whose paths have no such suffix, so
            // field and file names differ for these.
            FxDashTrailBlueOffline = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_dash_trail_blue.prefab");
            FxDashTrailBlueSmallOffline = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_dash_trail_blue_small.prefab");
            FxDashTrailGreenOffline = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_dash_trail_green.prefab");
            FxDecayAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_decay_aura.prefab");
            FxDecayTrail = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_decay_trail.prefab");
            FxElementalSpear = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_elemental_spear.prefab");
            FxEnergyBeam = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_energy_beam.prefab");
            FxEnergyWisp = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_energy_wisp.prefab");
            FxEnergyWispSpawn = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_energy_wisp_spawn.prefab");
            FxExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_explosion.prefab");
            FxFeathers = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_feathers.prefab");
            FxFireAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_fire_aura.prefab");
            FxFireExpansion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_fire_expansion.prefab");
            FxFireExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_fire_explosion.prefab");
            FxFireExplosion2 = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_fire_explosion_2.prefab");
            FxFireShield = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_fire_shield.prefab");
            FxFireSlash = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_fire_slash.prefab");
            FxFrostAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_frost_aura.prefab");
            FxFrostExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_frost_explosion.prefab");
            FxFrostHand = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_frost_hand.prefab");
            FxFrostHit = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_frost_hit.prefab");
            FxFrostNova = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_frost_nova.prefab");
            FxFrostSlash = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_frost_slash.prefab");
            FxHolyAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_holy_aura.prefab");
            FxHolyConjuration = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_holy_conjuration.prefab");
            FxHolyExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_holy_explosion.prefab");
            FxHolyHealing = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_holy_healing.prefab");
            FxHolyHit = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_holy_hit.prefab");
            FxHolyShield = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_holy_shield.prefab");
            FxHolyStrike = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_holy_strike.prefab");
            FxHolySun = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_holy_sun.prefab");
            FxLightningAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_aura.prefab");
            FxLightningBeamOffline = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_beam.prefab");
            FxLightningBolt = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_bolt.prefab");
            FxLightningExpansion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_expansion.prefab");
            FxLightningExplosion1 = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_explosion_1.prefab");
            FxLightningExplosion2 = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_explosion_2.prefab");
            FxLightningHit = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_hit.prefab");
            FxLightningMist = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_mist.prefab");
            FxLightningShield = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_shield.prefab");
            FxLightningSlash = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_slash.prefab");
            FxLightningTorpedo = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_lightning_torpedo.prefab");
            FxMistAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_mist_aura.prefab");
            FxMistImpact = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_mist_impact.prefab");
            FxMistOrb = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_mist_orb.prefab");
            FxMusicNotes = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_music_notes.prefab");
            FxNanoCube = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_nano_cube.prefab");
            FxNatureHealing = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_nature_healing.prefab");
            FxNatureMist = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_nature_mist.prefab");
            FxNatureTrail = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_nature_trail.prefab");
            FxNatureWisp = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_nature_wisp.prefab");
            FxNightAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_night_aura.prefab");
            FxPoisonAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_poison_aura.prefab");
            FxPoisonCapsulle = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_poison_capsulle.prefab");
            FxPoisonExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_poison_explosion.prefab");
            FxPoisonHit = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_poison_hit.prefab");
            FxShadowAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_shadow_aura.prefab");
            FxShadowHit = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_shadow_hit.prefab");
            FxSnowAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_snow_aura.prefab");
            FxStarsPurple = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_stars_purple.prefab");
            FxStarsRed = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_stars_red.prefab");
            FxStoneHit = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_stone_hit.prefab");
            FxStoneShield = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_stone_shield.prefab");
            FxTeleport1 = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_teleport_1.prefab");
            FxTeleport2 = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_teleport_2.prefab");
            FxTitanPunchHit = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_titan_punch_hit.prefab");
            FxTornado = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_tornado.prefab");
            FxWaterAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_water_aura.prefab");
            FxWaterImpact = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_water_impact.prefab");
            FxWaterMeditation = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_water_meditation.prefab");
            FxWaterShield1 = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_water_shield_1.prefab");
            FxWaterShield2 = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_water_shield_2.prefab");
            FxWaterSphere = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_water_sphere.prefab");
            FxWindAura = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_aura.prefab");
            FxWindBeam = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_beam.prefab");
            FxWindBlast = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_blast.prefab");
            FxWindBuff = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_buff.prefab");
            FxWindCharging = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_charging.prefab");
            FxWindChargingLighter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_charging_lighter.prefab");
            FxWindDirectionalWoosh = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_directional_woosh.prefab");
            FxWindExplosion = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_explosion.prefab");
            FxWindExplosionBlast = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_explosion_blast.prefab");
            FxWindHeal = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_heal.prefab");
            FxWindHit = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_hit.prefab");
            FxWindRadialLoop = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_radial_loop.prefab");
            FxWindShield = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_shield.prefab");
            FxWindSphere = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_sphere.prefab");
            FxWindWhirlwind = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/vfx_wind_whirlwind.prefab");
            InfusedThunderStone = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/infused_thunder_stone.prefab");
            SweetSushi = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/sweet_sushi.prefab");
            UiAirMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_air_meter.prefab");
            UiAirTealMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_air_teal_meter.prefab");
            UiEnergyMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_energy_meter.prefab");
            UiEnergyPlusAirMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_energy_plus_air_meter.prefab");
            UiEnergyPlusFlameMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_energy_plus_flame_meter.prefab");
            UiFlameMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_flame_meter.prefab");
            UiFrostMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_frost_meter.prefab");
            UiFrostPlusNatureMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_frost_plus_nature_meter.prefab");
            UiHolyMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_holy_meter.prefab");
            UiNatureMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_nature_meter.prefab");
            UiNaturePlusBloodMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_nature_plus_blood_meter.prefab");
            UiNeckMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_neck_meter.prefab");
            UiSkeletonMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_skeleton_meter.prefab");
            UiWaterMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_water_meter.prefab");
            UiWolfMeter = assetBundle.LoadAsset<GameObject>("Assets/CustomAssets/Prefabs/ui_wolf_meter.prefab");
            // Textures start here. The generic argument sets the asset type looked up, so loading
            // a path with the wrong type argument yields null rather than a cast error.
            IconAbilityBlast = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_blast.png");
            IconAbilityBomb = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_bomb.png");
            IconAbilityBurningGround = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_burning_ground.png");
            IconAbilityCharm = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_charm.png");
            IconAbilityCleave = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_cleave.png");
            IconAbilityCrushBlue = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_crush_blue.png");
            IconAbilityCrushRed = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_crush_red.png");
            IconAbilityDarkAura = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_dark_aura.png");
            IconAbilityDashBlue = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_dash_blue.png");
            IconAbilityDashGreen = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_dash_green.png");
            IconAbilityDashPurple = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_dash_purple.png");
            IconAbilityDashRed = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_dash_red.png");
            IconAbilityEnergyWisp = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_energy_wisp.png");
            IconAbilityFrostNova = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_frost_nova.png");
            IconAbilityHolyConjuration = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_holy_conjuration.png");
            IconAbilityHolyHeal = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_holy_heal.png");
            IconAbilityHolyShield = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_holy_shield.png");
            IconAbilityHolySun = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_holy_sun.png");
            IconAbilityInfusedArrow = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_infused_arrow.png");
            IconAbilityLightningStorm = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_lightning_storm.png");
            IconAbilityMeteor = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_meteor.png");
            IconAbilityMinions = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_minions.png");
            IconAbilityNanoCube = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_nano_cube.png");
            IconAbilityNatureWisp = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_nature_wisp.png");
            IconAbilityNeck = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_neck.png");
            IconAbilityPoisonCloud = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_poison_cloud.png");
            IconAbilityRestorationBlue = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_restoration_blue.png");
            IconAbilityRestorationPurple = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_restoration_purple.png");
            IconAbilitySacrifice = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_sacrifice.png");
            IconAbilitySenseCreatures = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_sense_creatures.png");
            IconAbilitySharpMistBlue = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_sharp_mist_blue.png");
            IconAbilitySharpMistGreen = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_sharp_mist_green.png");
            IconAbilitySharpMistPurple = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_sharp_mist_purple.png");
            IconAbilitySharpSlash = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_sharp_slash.png");
            IconAbilitySlashBlue = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_slash_blue.png");
            IconAbilitySlashRed = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_slash_red.png");
            IconAbilitySoar = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_soar.png");
            IconAbilityStagger = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_stagger.png");
            IconAbilityStoneGolem = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_stone_golem.png");
            IconAbilitySurtling = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_surtling.png");
            IconAbilityTelekinesis = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_telekinesis.png");
            IconAbilityTeleport = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_teleport.png");
            IconAbilityTornado = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_tornado.png");
            IconAbilityVortex = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_vortex.png");
            IconAbilityWarp = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_warp.png");
            IconAbilityWhirlwind = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_whirlwind.png");
            IconAbilityWindShield = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_wind_shield.png");
            IconAbilityWolf = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_wolf.png");
            IconWaterSphere = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_ability_water_sphere.png");
            IconInfusedAncientSeed = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_ancient_seed.png");
            IconInfusedBloodbag = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_bloodbag.png");
            IconInfusedBones = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_bones.png");
            IconInfusedChitin = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_chitin.png");
            IconInfusedClaws = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_claws.png");
            IconInfusedCrystal = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_crystal.png");
            IconInfusedDragonTear = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_dragon_tear.png");
            IconInfusedEarthbreaker = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_earthbreaker.png");
            IconInfusedEarthbreakerGrand = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_earthbreaker_grand.png");
            IconInfusedEitr = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_eitr.png");
            IconInfusedFeathers = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_feathers.png");
            IconInfusedHammer = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_hammer.png");
            IconInfusedHardAntlers = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_hard_antlers.png");
            IconInfusedHoney = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_honey.png");
            IconInfusedIron = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_iron.png");
            IconInfusedLeatherScraps = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_leather_scraps.png");
            IconInfusedLiquidFrost = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_liquid_frost.png");
            IconInfusedMegingjord = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_megingjord.png");
            IconInfusedMorgenHeart = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_morgen_heart.png");
            IconInfusedSerpentScale = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_serpent_scale.png");
            IconInfusedSurtling = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_infused_surtling.png");
            IconSweetFish = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_sweet_fish.png");
            IconSweetFishWithCarrot = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_sweet_fish_with_carrot.png");
            IconSweetFishWithOnion = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_sweet_fish_with_onion.png");
            IconSweetFishWithTurnip = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_sweet_fish_with_turnip.png");
            IconSweetShrimp = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_sweet_shrimp.png");
            IconSweetSushi = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_sweet_sushi.png");
            IconValkyrie = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Icons/icon_valkyrie.png");
            // The menu wallpaper is the only texture taken from the Wallpapers folder.
            WallpaperRunestoneMenu = assetBundle.LoadAsset<Texture2D>("Assets/CustomAssets/Wallpapers/wallpaper_runestone_menu.png");
            // Materials are loaded by their .mat path; CreateCustomCreatures later assigns the
            // ghost materials to creature renderers.
            GhostMaterialBlue = assetBundle.LoadAsset<Material>("Assets/CustomAssets/Materials/mat_ghost_blue.mat");
            GhostMaterialGreen = assetBundle.LoadAsset<Material>("Assets/CustomAssets/Materials/mat_ghost_green.mat");
            GhostMaterialRed = assetBundle.LoadAsset<Material>("Assets/CustomAssets/Materials/mat_ghost_red.mat");
            StealthMaterial = assetBundle.LoadAsset<Material>("Assets/CustomAssets/Materials/mat_stealth.mat");
            // Sound clips follow, each from a .wav path. Every one of these assignments feeds the
            // reflection pass in CreateSoundEffectsGameObjects, which treats a null field as a
            // missing clip and logs a warning for it.
            SfxBirdsFlapping = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_birds_flapping.wav");
            SfxBlast = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_blast.wav");
            SfxBlink = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_blink.wav");
            SfxBlood1 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_blood_1.wav");
            SfxBlood2 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_blood_2.wav");
            SfxBombExplosion = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_bomb_explosion.wav");
            SfxCharging1 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_charging_1.wav");
            SfxCharging2 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_charging_2.wav");
            SfxCharm = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_charm.wav");
            SfxCurse = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_curse.wav");
            SfxDash1 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_dash_1.wav");
            SfxDash2 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_dash_2.wav");
            SfxDecay1 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_decay_1.wav");
            SfxDecay2 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_decay_2.wav");
            SfxDeepBlast = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_deep_blast.wav");
            SfxDisenchant = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_disenchant.wav");
            SfxDramaticImpact = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_dramatic_impact.wav");
            SfxEagle1 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_eagle_1.wav");
            SfxEagle2 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_eagle_2.wav");
            SfxElectricity = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_electricity.wav");
            SfxEnchant = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_enchant.wav");
            SfxEnergyBeam = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_energy_beam.wav");
            SfxEnergyBlast = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_energy_blast.wav");
            SfxEnergyChanneling = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_energy_channeling.wav");
            SfxExplosion = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_explosion.wav");
            SfxFireballWoosh1 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_fireball_woosh_1.wav");
            SfxFireballWoosh2 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_fireball_woosh_2.wav");
            SfxFireBeam = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_fire_beam.wav");
            SfxFireBurst = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_fire_burst.wav");
            SfxFrostNovaCharge = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_frost_nova_charge.wav");
            SfxGlass = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_glass.wav");
            SfxHarpLoop = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_harp_loop.wav");
            SfxHarpStrike1 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_harp_strike_1.wav");
            SfxHarpStrike2 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_harp_strike_2.wav");
            SfxHealing = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_healing.wav");
            SfxHeavyImpact = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_heavy_impact.wav");
            SfxHolyConjuration = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_holy_conjuration.wav");
            SfxHolyHeal = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_holy_heal.wav");
            SfxHolyShield = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_holy_shield.wav");
            SfxHolyStrike = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_holy_strike.wav");
            SfxHorn = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_horn.wav");
            SfxImpact1 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_impact_1.wav");
            SfxImpact2 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_impact_2.wav");
            SfxImpact3 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_impact_3.wav");
            SfxLaser = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_laser.wav");
            SfxLightning = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_lightning.wav");
            SfxLightningStart = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_lightning_start.wav");
            SfxMeditation = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_meditation.wav");
            SfxNotification = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_notification.wav");
            SfxPlasmaCharge = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_plasma_charge.wav");
            SfxPlasmaWoosh = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_plasma_woosh.wav");
            SfxPullForward = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_pull_forward.wav");
            SfxPullUpwards = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_pull_upwards.wav");
            SfxRestoration = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_restoration.wav");
            SfxRocks = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_rocks.wav");
            SfxSenseCreatures = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_sense_creatures.wav");
            SfxSenseCreaturesFailed = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_sense_creatures_failed.wav");
            SfxSlash = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_slash.wav");
            SfxTelekinesisLoop = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_telekinesis_loop.wav");
            SfxTeleport = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_teleport.wav");
            SfxTexturedExplosion = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_textured_explosion.wav");
            SfxTexturedImpact = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_textured_impact.wav");
            SfxThunder = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_thunder.wav");
            SfxThunderImpact = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_thunder_impact.wav");
            SfxTornado = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_tornado.wav");
            SfxTreeEnergy = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_tree_energy.wav");
            SfxWater = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_water.wav");
            SfxWaterSplash = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_water_splash.wav");
            SfxWaveExplosion = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_wave_explosion.wav");
            SfxWhirlwind = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_whirlwind.wav");
            SfxWind = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_wind.wav");
            SfxWindBreeze = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_wind_breeze.wav");
            SfxWindMagic = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_wind_magic.wav");
            SfxWindMystic = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_wind_mystic.wav");
            SfxWispAlert = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_wisp_alert.wav");
            SfxWispSpawn = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_wisp_spawn.wav");
            SfxWoosh1 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_woosh_1.wav");
            SfxWoosh2 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_woosh_2.wav");
            SfxWoosh3 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_woosh_3.wav");
            SfxWoosh4 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_woosh_4.wav");
            SfxWoosh5 = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_woosh_5.wav");
            SfxWooshCharging = assetBundle.LoadAsset<AudioClip>("Assets/CustomAssets/Sounds/sfx_woosh_charging.wav");

            // Process assets

            //Energy Beam - Add and set up the BeamEmitter component
            var energyBeamBeamEmitter = FxEnergyBeam.AddComponent<BeamEmitter>();

            //First beam
            energyBeamBeamEmitter.Beams.Add(energyBeamBeamEmitter.transform.Find("holder").GetComponent<LineRenderer>());
            // Transform.Find with a plain name searches only direct children and returns null when
            // absent, so these lines throw a NullReferenceException if the beam prefab lacks the
            // holder, flare_glowdot, target or hit_spikes child.
            energyBeamBeamEmitter.BeamSystems.Add(energyBeamBeamEmitter.transform.Find("flare_glowdot").GetComponent<ParticleSystem>());
            energyBeamBeamEmitter.BeamTarget = energyBeamBeamEmitter.transform.Find("target").transform;
            energyBeamBeamEmitter.BeamTargetHitFX = energyBeamBeamEmitter.transform.Find("hit_spikes").gameObject;
            // These lists grow by append, so the order of the Add calls fixes each value's index:
            // DesiredWidth gets 0.6 at index 0, DefaultDensity gets 60 at index 0 and 30 at index
            // 1.
            energyBeamBeamEmitter.DesiredWidth.Add(0.6f);
            energyBeamBeamEmitter.DefaultDensity.Add(60);
            energyBeamBeamEmitter.DefaultDensity.Add(30);

            // Unload(false) frees the bundle itself but keeps every asset already loaded, so the
            // fields above stay usable; any further LoadAsset call has to come before this line.
            assetBundle.Unload(false);

            // Load list of random wolf names.
            resourceName = thisExe.GetManifestResourceNames().Single(str => str.EndsWith("WolfNames.txt"));
            // Reuses the file variable; the bundle stream it held earlier was already disposed by
            // its using block.
            file = thisExe.GetManifestResourceStream(resourceName);
            // A new list replaces any earlier one, so a repeated LoadResources call does not
            // append duplicate names.
            WolfNames = new List<string>();

            // Disposing the StreamReader at the end of the using block also closes the resource
            // stream it wraps.
            using (StreamReader reader = new StreamReader(file))
            {
                string line;
                // ReadLine returns null only at end of stream, which ends the loop. An empty line
                // comes back as an empty string and is still added, while a final trailing newline
                // does not produce an extra empty entry.
                while ((line = reader.ReadLine()) != null)
                {
                    WolfNames.Add(line);
                }
            }


            // Manual language write in Local.
            Languages = new Dictionary<string, string>
            {
                { "AB", "Abenaki" },
                { "BG", "Bulgarian" },
                { "CS", "Czech" },
                { "DA", "Danish" },
                { "DE", "German" },
                { "EL", "Greek" },
                { "EN", "English" },
                { "ES", "Spanish" },
                { "FI", "Finnish" },
                { "FR", "French" },
                { "HI", "Hindi" },
                { "HR", "Croatian" },
                { "HU", "Hungarian" },
                { "IS", "Icelandic" },
                { "IT", "Italian" },
                { "JA", "Japanese" },
                { "KA", "Georgian" },
                { "KO", "Korean" },
                { "LT", "Lithuanian" },
                { "LV", "Latvian" },
                { "ML", "Macedonian" },
                { "NL", "Dutch" },
                { "NO", "Norwegian" },
                { "PL", "Polish" },
                { "PT-BR", "Portuguese_Brazilian" },
                { "PT-EU", "Portuguese_European" },
                { "RO", "Romanian" },
                { "RU", "Russian" },
                { "SE", "Swedish" },
                { "SK", "Slovak" },
                { "SR", "Serbian" },
                { "TH", "Thai" },
                { "TR", "Turkish" },
                { "UK", "Ukrainian" },
                { "ZH-CN", "Chinese" },
                { "ZH-TW", "Chinese_Trad" },
            };

            // Called last so the Sfx fields read through reflection already hold their clips;
            // called earlier, it would see nulls and log a warning for every clip.
            CreateSoundEffectsGameObjects();
        }

        /// <summary>
        /// Needs the game's live ZNetScene and a prior LoadResources, since it reads Fx and Sfx
        /// fields. Each bolt attack is a clone of the StaffFireball primary attack with its
        /// projectile swapped for a bundle effect, and those effect prefabs gain a configured
        /// Projectile. Two separate guards make repeated calls cheap: the Cache null checks stop
        /// re-cloning, and the Projectile presence checks stop components piling up on the shared
        /// prefabs.
        /// </summary>
        public static void CreateMockedAsset(ZNetScene zNetScene)
        {
            // Clone existing projectiles abd apply custom effects, such as damage 
            // or colliders where needed.

            // avoid re-assigning attacks on every night cycle
            if (Cache.AcidBoltAttack == null)
            {
                // StaffFireball must be registered in the scene and carry an ItemDrop. The clone
                // is the template for the acid bolt and keeps the staff's attack values apart from
                // those overwritten just below.
                Cache.AcidBoltAttack = zNetScene.GetPrefab("StaffFireball").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.Clone();
                Cache.AcidBoltAttack.m_attackProjectile = FxAcidBolt;
                // Range 0.5 and offset 0 are set the same way on every cloned bolt attack in this
                // method.
                Cache.AcidBoltAttack.m_attackRange = 0.5f;
                Cache.AcidBoltAttack.m_attackOffset = 0f;

                // This check is independent of the Cache check above: if Cache.AcidBoltAttack were
                // reset while FxAcidBolt still has its component, the attack would be cloned again
                // but this block skipped, so the prefab keeps the values set the first time.
                if (!Cache.AcidBoltAttack.m_attackProjectile.TryGetComponent(out Projectile _))
                {
                    // AddComponent edits the loaded prefab itself, so every later instance of
                    // FxAcidBolt carries this Projectile and these settings.
                    var projectile = Cache.AcidBoltAttack.m_attackProjectile.AddComponent<Projectile>();
                    projectile.m_doOwnerRaytest = true;
                    projectile.m_blockable = true;
                    projectile.m_dodgeable = true;
                    projectile.m_backstabBonus = 4f;
                    projectile.m_rayRadius = 0.1f;
                    projectile.m_gravity = 4f;
                    projectile.m_ttl = 20f;
                    // The radius is read from the ability once, when the component is added; later
                    // calls skip this block, so a changed radius does not reach the prefab from
                    // here.
                    projectile.m_aoe = AbilityAcidBolt.GetAoeDamageRadius();
                    // The hit effect list is replaced wholesale. Element 0 must stay the visual
                    // explosion, because the call after the array passes index 0 to
                    // Helper.ProcessDestroyFx; the two other entries are vanilla sound prefabs
                    // looked up by name in the current scene.
                    projectile.m_hitEffects.m_effectPrefabs = new EffectList.EffectData[]
                    {
                        new EffectList.EffectData { m_prefab = FxAcidExplosion },
                        new EffectList.EffectData { m_prefab = ZNetScene.instance.GetPrefab("sfx_skeleton_mace_hit") },
                        new EffectList.EffectData { m_prefab = ZNetScene.instance.GetPrefab("sfx_blobtar_attack_spit") },
                    };

                    // Only the visual effect at index 0 goes through ProcessDestroyFx; the sound
                    // prefabs in the same array are left as they are.
                    Helper.ProcessDestroyFx(projectile.m_hitEffects.m_effectPrefabs[0].m_prefab);
                }
            }

            // The arcane bolt repeats the acid bolt recipe with its own projectile, a two-entry
            // hit list and a velocity setting of its own.
            if (Cache.ArcaneBoltAttack == null)
            {
                Cache.ArcaneBoltAttack = zNetScene.GetPrefab("StaffFireball").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.Clone();
                Cache.ArcaneBoltAttack.m_attackProjectile = FxArcaneBolt;
                // Velocity 50 is set only for the arcane bolt; the acid bolt keeps whatever
                // velocity the StaffFireball clone carried.
                Cache.ArcaneBoltAttack.m_projectileVel = 50f;
                Cache.ArcaneBoltAttack.m_attackRange = 0.5f;
                Cache.ArcaneBoltAttack.m_attackOffset = 0f;

                if (!Cache.ArcaneBoltAttack.m_attackProjectile.TryGetComponent(out Projectile _))
                {
                    var projectile = Cache.ArcaneBoltAttack.m_attackProjectile.AddComponent<Projectile>();
                    projectile.m_doOwnerRaytest = true;
                    projectile.m_blockable = true;
                    projectile.m_dodgeable = true;
                    projectile.m_backstabBonus = 4f;
                    projectile.m_rayRadius = 0.1f;
                    projectile.m_gravity = 4f;
                    projectile.m_ttl = 20f;
                    // Radius taken from AbilityArcaneBolt at the moment the component is added,
                    // with the same once-only effect as for the acid bolt.
                    projectile.m_aoe = AbilityArcaneBolt.GetAoeDamageRadius();
                    projectile.m_hitEffects.m_effectPrefabs = new EffectList.EffectData[]
                    {
                        new EffectList.EffectData { m_prefab = FxArcaneExplosion },
                        new EffectList.EffectData { m_prefab = ZNetScene.instance.GetPrefab("sfx_dverger_fireball_rain_shot") }
                    };
                    // FxArcaneExplosion is index 0 here; putting the sound first would send the
                    // sound prefab to ProcessDestroyFx instead.
                    Helper.ProcessDestroyFx(projectile.m_hitEffects.m_effectPrefabs[0].m_prefab);
                }
            }

            // Ice shards take another route: no bundle projectile and no Projectile component are
            // involved, only a StaffFireball clone whose projectile, velocities, speed factors and
            // burst and start effects are copied from the StaffIceShards primary attack.
            if (Cache.IceshardsAttack == null)
            {
                // Reads the scene through ZNetScene.instance rather than the zNetScene argument,
                // so both must refer to a loaded scene when this block runs.
                Cache.IceshardsAttack = ZNetScene.instance.GetPrefab("StaffFireball").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.Clone();
                var staffIceShardsAttack = ZNetScene.instance.GetPrefab("StaffIceShards").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack;
                // The projectile comes from the vanilla staff, so ice shards use the game's own
                // prefab and nothing in this method changes it.
                Cache.IceshardsAttack.m_attackProjectile = staffIceShardsAttack.m_attackProjectile;
                Cache.IceshardsAttack.m_projectileVel = staffIceShardsAttack.m_projectileVel;
                Cache.IceshardsAttack.m_projectileVelMin = staffIceShardsAttack.m_projectileVelMin;
                Cache.IceshardsAttack.m_speedFactor = staffIceShardsAttack.m_speedFactor;
                Cache.IceshardsAttack.m_speedFactorRotation = staffIceShardsAttack.m_speedFactorRotation;
                Cache.IceshardsAttack.m_burstEffect = staffIceShardsAttack.m_burstEffect;
                Cache.IceshardsAttack.m_startEffect = staffIceShardsAttack.m_startEffect;
                // Range and offset are set to the same 0.5 and 0 as every bolt here, replacing the
                // fireball values carried over by the clone.
                Cache.IceshardsAttack.m_attackRange = 0.5f;
                Cache.IceshardsAttack.m_attackOffset = 0f;
            }

            // Lightning bolt: the clone gets FxLightningBolt plus its own accuracy of 0.5,
            // velocity of 80 and launch angle of -2, on top of the shared range and offset.
            if (Cache.LightningBoltAttack == null)
            {
                Cache.LightningBoltAttack = zNetScene.GetPrefab("StaffFireball").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.Clone();
                Cache.LightningBoltAttack.m_attackProjectile = FxLightningBolt;
                Cache.LightningBoltAttack.m_projectileAccuracy = 0.5f;
                Cache.LightningBoltAttack.m_projectileVel = 80;
                Cache.LightningBoltAttack.m_attackRange = 0.5f;
                Cache.LightningBoltAttack.m_attackOffset = 0f;
                Cache.LightningBoltAttack.m_launchAngle = -2f;

                if (!Cache.LightningBoltAttack.m_attackProjectile.TryGetComponent(out Projectile _))
                {
                    var projectile = Cache.LightningBoltAttack.m_attackProjectile.AddComponent<Projectile>();
                    projectile.m_doOwnerRaytest = true;
                    projectile.m_blockable = true;
                    projectile.m_dodgeable = true;
                    projectile.m_backstabBonus = 4f;
                    projectile.m_rayRadius = 0.1f;
                    projectile.m_gravity = 4f;
                    projectile.m_ttl = 20f;
                    // Radius from AbilityLightningBolt, fixed at the moment the component is
                    // added.
                    projectile.m_aoe = AbilityLightningBolt.GetAoeDamageRadius();
                    // Unlike the acid and arcane bolts, the sound entry here comes from
                    // Helper.GetSFXGameObject for this mod's own SfxThunderImpact clip rather than
                    // from a vanilla prefab looked up by name.
                    projectile.m_hitEffects.m_effectPrefabs = new EffectList.EffectData[]
                    {
                        new EffectList.EffectData { m_prefab = FxLightningExplosion1 },
                        new EffectList.EffectData { m_prefab = Helper.GetSFXGameObject(SfxThunderImpact) }
                    };
                    Helper.ProcessDestroyFx(projectile.m_hitEffects.m_effectPrefabs[0].m_prefab);
                }
            }

            // The javelin starts from the secondary attack of SpearFlint rather than from the
            // staff, so it inherits that attack's values and only swaps the projectile for
            // FxElementalSpear before the component check.
            if (Cache.PoisonJavelinAttack == null)
            {
                Cache.PoisonJavelinAttack = zNetScene.GetPrefab("SpearFlint").GetComponent<ItemDrop>().m_itemData.m_shared.m_secondaryAttack.Clone();
                Cache.PoisonJavelinAttack.m_attackProjectile = FxElementalSpear;

                if (!Cache.PoisonJavelinAttack.m_attackProjectile.TryGetComponent(out Projectile _))
                {
                    var projectile = Cache.PoisonJavelinAttack.m_attackProjectile.AddComponent<Projectile>();
                    // These attack tweaks sit inside the component check, so they happen on the
                    // same pass that adds the Projectile. Both velocities are scaled by 1.25 from
                    // the spear's values: a value of 20 becomes 25.
                    Cache.PoisonJavelinAttack.m_projectileVelMin *= 1.25f;
                    Cache.PoisonJavelinAttack.m_projectileVel *= 1.25f;
                    // Damage multiplier 1 and start noise 3 replace whatever the spear's secondary
                    // attack carried.
                    Cache.PoisonJavelinAttack.m_damageMultiplier = 1f;
                    Cache.PoisonJavelinAttack.m_attackStartNoise = 3f;
                    // Zero stamina and m_consumeItem false are set on the cached clone, the object
                    // that is stored in Cache and later used as the javelin attack.
                    Cache.PoisonJavelinAttack.m_attackStamina = 0;
                    Cache.PoisonJavelinAttack.m_consumeItem = false;

                    // No owner raytest, backstab bonus or aoe is set on this projectile, unlike
                    // the bolts; those fields keep the values a newly added Projectile has.
                    projectile.m_blockable = true;
                    projectile.m_dodgeable = true;
                    projectile.m_rayRadius = 0.1f;
                    projectile.m_hitNoise = 3f;
                    // Gravity 6 and ttl 10 differ from the 4 and 20 used for the bolts.
                    projectile.m_gravity = 6f;
                    projectile.m_ttl = 10f;
                    projectile.m_hitEffects.m_effectPrefabs = new EffectList.EffectData[]
                    {
                        new EffectList.EffectData { m_prefab = FxPoisonExplosion },
                        new EffectList.EffectData { m_prefab = ZNetScene.instance.GetPrefab("sfx_greydwarf_shaman_heal") },
                        new EffectList.EffectData { m_prefab = ZNetScene.instance.GetPrefab("sfx_Poison_Start") },
                    };
                    // FxPoisonExplosion is index 0 and is the entry passed to ProcessDestroyFx;
                    // the two vanilla sound prefabs are looked up by name.
                    Helper.ProcessDestroyFx(projectile.m_hitEffects.m_effectPrefabs[0].m_prefab);
                }
            }

            // The bomb has no cached attack. Its only guard is whether FxBombProjectile already
            // has a Projectile, so this block runs once per loaded prefab and later calls leave it
            // alone.
            if (FxBombProjectile.GetComponent<Projectile>() == null)
            {
                var projectile = FxBombProjectile.AddComponent<Projectile>();
                projectile.m_blockable = true;
                projectile.m_dodgeable = true;
                projectile.m_backstabBonus = 4f;
                projectile.m_rayRadius = 0.1f;
                // Gravity 10 is the highest value given to any projectile in this method.
                projectile.m_gravity = 10f;
                projectile.m_ttl = 20f;
                projectile.m_aoe = AbilityBomb.GetAoeDamageRadius();
                // The bomb is the only projectile here given an attack force, read once from
                // AbilityBomb together with its aoe radius.
                projectile.m_attackForce = AbilityBomb.GetPushForce();
                projectile.m_hitEffects.m_effectPrefabs = new EffectList.EffectData[]
                {
                    new EffectList.EffectData { m_prefab = FxBombExplosion },
                    new EffectList.EffectData { m_prefab = Helper.GetSFXGameObject(SfxBombExplosion) }
                };
                Helper.ProcessDestroyFx(projectile.m_hitEffects.m_effectPrefabs[0].m_prefab);
            }

            // Same one-time guard as the bomb, keyed on FxLightningTorpedo already carrying a
            // Projectile.
            if (FxLightningTorpedo.GetComponent<Projectile>() == null)
            {
                var projectile = FxLightningTorpedo.AddComponent<Projectile>();
                projectile.m_blockable = true;
                projectile.m_dodgeable = true;
                projectile.m_backstabBonus = 4f;
                projectile.m_rayRadius = 0.1f;
                // Gravity 0, where every other projectile configured here gets a positive value.
                projectile.m_gravity = 0f;
                projectile.m_ttl = 20f;
                projectile.m_aoe = AbilityLightningTorpedo.GetAoeDamageRadius();
                // Shares the lightning bolt's explosion prefab and thunder impact sound, so
                // FxLightningExplosion1 is the index 0 effect for both projectiles.
                projectile.m_hitEffects.m_effectPrefabs = new EffectList.EffectData[]
                {
                    new EffectList.EffectData { m_prefab = FxLightningExplosion1 },
                    new EffectList.EffectData { m_prefab = Helper.GetSFXGameObject(SfxThunderImpact) }
                };
                Helper.ProcessDestroyFx(projectile.m_hitEffects.m_effectPrefabs[0].m_prefab);
            }

            // These two calls sit outside every guard, so they run on each call of
            // CreateMockedAsset, after the projectile setup above.
            FlameEffect.CreatePrefabs();
            LightningEffect.CreatePrefabs();
        }

        /// <summary>
        /// Builds one audio prefab per Sfx clip listed in SFX.json, which must sit in the folder
        /// reported by Helper.GetModFolder. A missing folder or file is logged as an error and
        /// leaves AudioClips empty; a clip without a JSON entry is logged as a warning and skipped.
        /// Called at the end of LoadResources.
        /// </summary>
        public static void CreateSoundEffectsGameObjects()
        {
            // Load the properties for all the sound effects.
            AudioClips = new Dictionary<AudioClip, GameObject>();
            // A null result selects the final else branch; any other value is combined with
            // SFX.json below.
            var modFolderPath = Helper.GetModFolder();

            if (modFolderPath != null)
            {
                var soundEffectsPropertiesJsonPath = Path.Combine(modFolderPath, "SFX.json");

                // File.Exists is checked first, so a missing file produces the logged error
                // instead of an exception from ReadAllText.
                if (File.Exists(soundEffectsPropertiesJsonPath))
                {
                    // The whole file is deserialized into a list of SoundEffectProperties; a
                    // malformed file throws here and ends the method with AudioClips still empty.
                    var soundEffectsProperties = SimpleJson.SimpleJson.DeserializeObject<List<SoundEffectProperties>>(
                        File.ReadAllText(soundEffectsPropertiesJsonPath)
                    );
                    // Reflection over public static fields returns every asset field, not just
                    // clips, and the name filter below narrows it. GetFields guarantees no order,
                    // which only affects the order of log messages and dictionary insertions.
                    var fieldInfos = typeof(Resources).GetFields(BindingFlags.Static | BindingFlags.Public);

                    for (var i = 0; i < fieldInfos.Length; i++)
                    {
                        var field = fieldInfos[i];

                        // The Sfx prefix selects both the fields and their JSON keys: field
                        // SfxBlast is matched to the entry whose AudioClipName is SfxBlast.
                        if (field.Name.StartsWith("Sfx"))
                        {
                            // A direct cast rather than as: a non-AudioClip field whose name
                            // starts with Sfx throws InvalidCastException here, while a null value
                            // passes the cast and is caught by the check below.
                            var audioClip = (AudioClip)field.GetValue(null);

                            if (audioClip != null)
                            {
                                // List.Find compares names with ordinary case-sensitive equality
                                // and returns the first match or null, so a second entry with the
                                // same name is ignored.
                                var properties = soundEffectsProperties.Find(x => x.AudioClipName == field.Name);

                                if (properties != null)
                                {
                                    // The new prefab is named after the field. Its mesh filter,
                                    // box collider and mesh renderer are destroyed next;
                                    // Object.Destroy acts at the end of the frame, so they are
                                    // still attached while the rest of this loop runs.
                                    var resource = PrefabManager.Instance.CreateEmptyPrefab(field.Name, false);
                                    UnityEngine.Object.Destroy(resource.GetComponent<MeshFilter>());
                                    UnityEngine.Object.Destroy(resource.GetComponent<BoxCollider>());
                                    UnityEngine.Object.Destroy(resource.GetComponent<MeshRenderer>());

                                    // ZNetView, FxWatcher and AudioPlayer are added in that order
                                    // to the same object, and the audio player is configured as
                                    // soon as it is added.
                                    resource.AddComponent<ZNetView>();
                                    resource.AddComponent<FxWatcher>();
                                    
                                    var audioPlayer = resource.AddComponent<AudioPlayer>();
                                    // Enum.Parse with ignoreCase true accepts the JSON type name
                                    // in any casing but throws ArgumentException for an unknown
                                    // name, which ends the loop and leaves later clips without
                                    // prefabs. The six numeric values are passed through unchanged
                                    // from the JSON entry.
                                    audioPlayer.Setup(
                                        (AudioPlayer.AudioTypeEnum)Enum.Parse(typeof(AudioPlayer.AudioTypeEnum), properties.AudioTypeName, true),
                                        audioClip,
                                        properties.MinDistance,
                                        properties.MaxDistance,
                                        properties.MaxVolume,
                                        properties.FadeTime,
                                        properties.StartTime,
                                        properties.EndTime
                                    );

                                    // Add throws if the same AudioClip instance is reached from
                                    // two fields; clips loaded from different paths are different
                                    // objects and so different keys.
                                    AudioClips.Add(audioClip, resource);
                                }
                                else
                                {
                                    // With no JSON entry the clip stays loaded but gets no prefab
                                    // and no key in AudioClips.
                                    Jotunn.Logger.LogWarning($"Properties not found for audio clip '{field.Name}'.");
                                }
                            }
                            else
                            {
                                // Reached when an Sfx field holds null, which the cast allows, for
                                // example when its path was not found in the bundle.
                                Jotunn.Logger.LogWarning($"Field '{field.Name}' in resources is not an audio clip.");
                            }
                        }
                    }
                }
                else
                {
                    // Logged once and nothing is built, so every later lookup in AudioClips finds
                    // no key.
                    Jotunn.Logger.LogError($"Could not find the SFX.json file. Please ensure that it is located in the same folder as NorseDemigods.dll.");
                }
            }
            else
            {
                // Without a mod folder no JSON path can be formed, so AudioClips stays empty here
                // too.
                Jotunn.Logger.LogError("Could not load audio effects properties since the mod directory could not be found.");
            }

            
        }

        /// <summary>
        /// Registers friendly variants of eight vanilla creatures with Jotunn, then edits the
        /// resulting prefabs: localized names, empty drop lists, a worker AI for the Neck and
        /// optional ghost materials. Each edit looks the prefab up again by its _Friendly name, so
        /// a misspelt name in an AddCreature call or a lookup breaks the chained calls on that
        /// line.
        /// </summary>
        public static void CreateCustomCreatures()
        {
            // One config object is shared by all eight creatures: Players faction, with empty
            // spawn and drop arrays, so none of them gets natural spawns or drops through Jotunn's
            // config.
            var creatureConfig = new CreatureConfig
            {
                Faction = Character.Faction.Players,
                SpawnConfigs = new SpawnConfig[0],
                DropConfigs = new DropConfig[0]
            };
            // Each call gives the new prefab name first and the vanilla creature it is based on
            // second; the _Friendly names are what every later lookup uses.
            CreatureManager.Instance.AddCreature(new CustomCreature("Deathsquito_Friendly", "Deathsquito", creatureConfig));
            CreatureManager.Instance.AddCreature(new CustomCreature("Ghost_Friendly", "Ghost", creatureConfig));
            CreatureManager.Instance.AddCreature(new CustomCreature("Neck_Friendly", "Neck", creatureConfig));
            CreatureManager.Instance.AddCreature(new CustomCreature("StoneGolem_Friendly", "StoneGolem", creatureConfig));
            CreatureManager.Instance.AddCreature(new CustomCreature("Surtling_Friendly", "Surtling", creatureConfig));
            CreatureManager.Instance.AddCreature(new CustomCreature("Ulv_Friendly", "Ulv", creatureConfig));
            CreatureManager.Instance.AddCreature(new CustomCreature("Wolf_Friendly", "Wolf", creatureConfig));
            CreatureManager.Instance.AddCreature(new CustomCreature("Wraith_Friendly", "Wraith", creatureConfig));

            // Display names are set to $-prefixed localization tokens, which the game's
            // localization turns into text.
            CreatureManager.Instance.GetCreaturePrefab("Deathsquito_Friendly").GetComponent<Character>().m_name = "$enemy_deathsquito";
            CreatureManager.Instance.GetCreaturePrefab("Ghost_Friendly").GetComponent<Character>().m_name = "$enemy_ghost";
            CreatureManager.Instance.GetCreaturePrefab("Neck_Friendly").GetComponent<Character>().m_name = "$enemy_neck";
            CreatureManager.Instance.GetCreaturePrefab("StoneGolem_Friendly").GetComponent<Character>().m_name = "$enemy_stonegolem";
            CreatureManager.Instance.GetCreaturePrefab("Surtling_Friendly").GetComponent<Character>().m_name = "$enemy_surtling";
            CreatureManager.Instance.GetCreaturePrefab("Ulv_Friendly").GetComponent<Character>().m_name = "$enemy_ulv";
            CreatureManager.Instance.GetCreaturePrefab("Wolf_Friendly").GetComponent<Character>().m_name = "$enemy_wolf";
            CreatureManager.Instance.GetCreaturePrefab("Wraith_Friendly").GetComponent<Character>().m_name = "$enemy_wraith";

            // Clearing m_drops on each prefab's CharacterDrop leaves the friendly creatures with
            // no drops whatever the base creature carried; a prefab without a CharacterDrop throws
            // on its line.
            CreatureManager.Instance.GetCreaturePrefab("Deathsquito_Friendly").GetComponent<CharacterDrop>().m_drops.Clear();
            CreatureManager.Instance.GetCreaturePrefab("Ghost_Friendly").GetComponent<CharacterDrop>().m_drops.Clear();
            CreatureManager.Instance.GetCreaturePrefab("Neck_Friendly").GetComponent<CharacterDrop>().m_drops.Clear();
            CreatureManager.Instance.GetCreaturePrefab("StoneGolem_Friendly").GetComponent<CharacterDrop>().m_drops.Clear();
            CreatureManager.Instance.GetCreaturePrefab("Surtling_Friendly").GetComponent<CharacterDrop>().m_drops.Clear();
            CreatureManager.Instance.GetCreaturePrefab("Ulv_Friendly").GetComponent<CharacterDrop>().m_drops.Clear();
            CreatureManager.Instance.GetCreaturePrefab("Wolf_Friendly").GetComponent<CharacterDrop>().m_drops.Clear();
            CreatureManager.Instance.GetCreaturePrefab("Wraith_Friendly").GetComponent<CharacterDrop>().m_drops.Clear();

            // Object.Destroy acts at the end of the frame, so for the rest of this frame the Neck
            // prefab carries both MonsterAI and the WorkerAI added on the next line.
            UnityEngine.Object.Destroy(CreatureManager.Instance.GetCreaturePrefab("Neck_Friendly").GetComponent<MonsterAI>());
            CreatureManager.Instance.GetCreaturePrefab("Neck_Friendly").AddComponent<WorkerAI>();

            // Each ghost check is made once, when this method runs, and the chosen material stays
            // on the prefab afterwards.
            if (AbilityNeck.ShouldApplyGhostEffect())
            {
                // GetComponentInChildren returns only the first SkinnedMeshRenderer found, so only
                // that one mesh turns green; the golem below shows the loop used when every
                // renderer must change.
                CreatureManager.Instance.GetCreaturePrefab("Neck_Friendly").GetComponentInChildren<SkinnedMeshRenderer>().material = GhostMaterialGreen;
            }

            if (AbilityElementalGolem.ShouldApplyGhostEffect())
            {
                // apply ghost material to stone golem
                // since the golems have 4 skinned meshrenderers as children, we need to iterate them
                foreach (var meshRendererSkin in CreatureManager.Instance.GetCreaturePrefab("StoneGolem_Friendly").GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    // Each renderer in the loop gets the red material, so unlike the Neck and the
                    // wolf no skinned mesh on the golem keeps its original material.
                    meshRendererSkin.material = GhostMaterialRed;
                }
            }

            if (AbilityWolf.ShouldApplyGhostEffect())
            {
                // As with the Neck, only the first SkinnedMeshRenderer found on the wolf gets the
                // blue material.
                CreatureManager.Instance.GetCreaturePrefab("Wolf_Friendly").GetComponentInChildren<SkinnedMeshRenderer>().material = GhostMaterialBlue;
            }
        }

        /// <summary>
        /// Picks one entry of WolfNames at random and needs LoadResources to have filled the list
        /// first.
        /// </summary>
        public static string GetRandomWolfName()
        {
            // Random.Range with int arguments excludes the upper bound, so with 5 names the index
            // runs from 0 to 4. An empty list makes Range(0, 0) return 0 and the indexer throw
            // ArgumentOutOfRangeException; before LoadResources the null list throws
            // NullReferenceException.
            return WolfNames[UnityEngine.Random.Range(0, WolfNames.Count)];
        }
    }
}
