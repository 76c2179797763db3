/*
 * Turns a player into one of a fixed roster of demigods, each described by a template that holds
 * prototype abilities and attributes. SetupDefaults builds the roster once. SetupDemigod then
 * either starts a fresh demigod from a template or rebuilds one from a network package written by
 * SaveData; both paths make separate per-demigod copies of the template's abilities and
 * attributes. Game events that reach the component are forwarded to every ability and attribute
 * through a cached entity list. Persistent state lives in DemigodSaveData, written with
 * BinaryFormatter and read back through a binder that limits which types the data may name.
 */
using NorseDemigods.Abilities;
using NorseDemigods.Attributes;
using NorseDemigods.StatusEffects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace NorseDemigods
{
    /// <summary>
    /// Abstract base for the per-demigod components. SetupDemigod adds a concrete subclass to the
    /// player's GameObject by the Type held in the matching template, then sets the name and owner.
    /// Those two are set nowhere else in this class. The save data is set only by SetupDemigod and
    /// LoadData.
    /// </summary>
    public abstract class Demigod : MonoBehaviour
    {
        /// <summary>
        /// Shared roster filled by SetupDefaults and null until it runs. The package overload of
        /// SetupDemigod searches this list by name, so SetupDefaults has to be called before any
        /// saved demigod is loaded.
        /// </summary>
        public static List<DemigodDefaults> DemigodDefaults
        {
            get; private set;
        }

        /// <summary>
        /// Copied from the template name. It is written into save packages, used to find the
        /// template again on load, and used to derive the status effect class name.
        /// </summary>
        public string DemigodName
        {
            get; private set;
        }

        public Player Owner
        {
            get; private set;
        }

        public DemigodSaveData DemigodSaveData
        {
            get; private set;
        }

        /// <summary>
        /// Runtime abilities keyed by their concrete class, so a demigod holds at most one ability
        /// of each class. GiveDemigodDefaultAbilities replaces the whole dictionary, and
        /// GetEntities detects that replacement to rebuild its list.
        /// </summary>
        public Dictionary<Type, DemigodAbility> Abilities = new Dictionary<Type, DemigodAbility>();

        /// <summary>
        /// Attributes copied from the template, keyed the same way and replaced wholesale by
        /// GiveDemigodDefaultAttributes. They are not part of DemigodSaveData, so they are
        /// recreated from the template on every setup, loading included.
        /// </summary>
        public Dictionary<Type, DemigodAttribute> DefaultAttributes = new Dictionary<Type, DemigodAttribute>();

        /// <summary>
        /// Attributes added at runtime. They live inside DemigodSaveData, so they are written by
        /// SaveData and restored by LoadData. The null-conditional access makes this null whenever
        /// no save data exists yet.
        /// </summary>
        public Dictionary<Type, DemigodAttribute> DynamicAttributes
        {
            get
            {
                return DemigodSaveData?.DynamicAttributes;
            }
        }

        /// <summary>
        /// Typed data properties, also stored inside the save data. This is null until save data
        /// exists, which AddProperty, GetOrAddProperty and both RemoveProperty overloads check for.
        /// </summary>
        public Dictionary<Type, DemigodDataProperty> Properties
        {
            get
            {
                return DemigodSaveData?.Properties;
            }
        }

        public bool LockedMovement
        {
            get; set;
        }

        /// <summary>
        /// Flattened list of abilities and attributes handed out by GetEntities. It is replaced
        /// only when one of the tracked collections changes identity or its cache key is dropped.
        /// </summary>
        private List<IDemigodEntity> entities = new List<IDemigodEntity>();

        /// <summary>
        /// Maps each collection name (Abilities, DefaultAttributes, DynamicAttributes) to that
        /// collection's hash code when the entity list was last built. Dictionary does not override
        /// GetHashCode, so these are reference-identity hashes. Replacing a dictionary changes the
        /// value; adding entries to the same dictionary does not.
        /// </summary>
        private readonly Dictionary<string, int> entitiesHashCodes = new Dictionary<string, int>();

        /// <summary>
        /// Name hash of this demigod's status effect, filled by the DemigodStatusEffect getter.
        /// RevokeDemigod reads its Value to remove the effect, so the getter must have run at least
        /// once before revoking.
        /// </summary>
        public int? DemigodStatusEffectHash;

        /// <summary>
        /// Backing field cached by the getter. Once it is non-null, the getter returns it without
        /// consulting the owner's effect manager again.
        /// </summary>
        private SE_Demigod demigodStatusEffect;

        public SE_Demigod DemigodStatusEffect
        {
            get
            {
                // The lookup runs only while nothing is cached and the owner exists, is alive and
                // has a status-effect manager. In any other case the cached value is returned as
                // it is, which may be null.
                if (demigodStatusEffect == null && Owner != null && !Owner.IsDead() && Owner.GetSEMan() != null)
                {
                    // The effect name is built from DemigodName: "Thor" gives "SE_DemigodThor".
                    // Its stable hash identifies the effect in the owner's manager.
                    string demigodStatusEffectName = "SE_Demigod" + DemigodName;
                    int demigodStatusEffectHash = demigodStatusEffectName.GetStableHashCode();

                    if (Owner.GetSEMan().HaveStatusEffect(demigodStatusEffectHash))
                    {
                        // A hash recorded earlier is kept, and the fetch below uses that recorded
                        // value rather than the one just computed.
                        if (!DemigodStatusEffectHash.HasValue)
                        {
                            DemigodStatusEffectHash = demigodStatusEffectHash;
                        }

                        demigodStatusEffect = (SE_Demigod)Owner.GetSEMan().GetStatusEffect(DemigodStatusEffectHash.Value);
                    }
                    else
                    {
                        // When the owner lacks the effect, its class is found by reflection under
                        // the same name in the NorseDemigods.StatusEffects namespace, created as a
                        // ScriptableObject and added to the owner. Each demigod therefore needs a
                        // matching class there, for example
                        // NorseDemigods.StatusEffects.SE_DemigodThor.
                        demigodStatusEffect = (SE_Demigod)Owner.GetSEMan().AddStatusEffect((StatusEffect)ScriptableObject.CreateInstance(Type.GetType("NorseDemigods.StatusEffects." + demigodStatusEffectName)));
                        // The hash is taken from the added effect itself, so later removal in
                        // RevokeDemigod targets exactly this effect.
                        DemigodStatusEffectHash = demigodStatusEffect.NameHash();
                    }
                }

                return demigodStatusEffect;
            }

            set
            {
                demigodStatusEffect = value;
            }
        }

        // Sets up the default demigods.
        public static void SetupDefaults()
        {
            // Each call starts a new list, so templates from an earlier call are dropped. The
            // ability and attribute objects below are prototypes only: the Give methods read each
            // prototype's runtime type and parameters to build separate instances per demigod.
            // These objects are never awakened or tied to a player.
            DemigodDefaults = new List<DemigodDefaults>();
            // Each entry pairs the name written into save packages with the component class to
            // add. Abilities are tagged with the input they answer to (the special attack
            // variants, slots one to four) and, for special attacks, the weapon skills that
            // trigger them.
            DemigodDefaults.Add(new DemigodDefaults("Brokkr", typeof(Demigods.DemigodBrokkr),
                new List<DemigodAbility>
                {
                    new AbilityLightningTorpedo(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Unarmed })),
                    new AbilityCombustion(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK_AIR)),
                    new AbilityBomb(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1)),
                    new AbilityStoneShield(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2)),
                    new AbilityElementalGolem(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3)),
                    new AbilityNanoCube(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4))
                },
                new List<DemigodAttribute>
                {
                    new AttributeThunderForger(),
                    new AttributeTitanStrength(),
                    new AttributeBlacksmith(),
                    new AttributeGourmand(),
                    new AttributeSturdyLegs()
                }));

            // Eir and Freyja use an identically configured Stagger ability. One ability class can
            // serve several demigods because every prototype carries its own parameters and theme.
            DemigodDefaults.Add(new DemigodDefaults("Eir", typeof(Demigods.DemigodEir),
                new List<DemigodAbility>
                {
                    new AbilityHolyStrike(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Unarmed })),
                    new AbilityStagger(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK_BLOCKING, new Skills.SkillType[] { Skills.SkillType.Spears }, new AbilityStagger.AbilityProperty
                    {
                        AbilityTheme = AbilityStagger.AbilityTheme.BROWN
                    })),
                    new AbilityHolySun(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1)),
                    new AbilityElementalShield(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2, null, new AbilityElementalShield.AbilityProperty
                    {
                        AbilityTheme = AbilityElementalShield.AbilityTheme.HOLY
                    })),
                    new AbilityHolyHeal(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3)),
                    new AbilityHolyConjuration(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4))
                },
                new List<DemigodAttribute>
                {
                    new AttributeHolyBody(),
                    new AttributeEagleStrength(),
                    new AttributeValkyrie(),
                    new AttributePurity(),
                    new AttributeHareLegs(),
                    new AttributeDeerEndurance()
                }));

            // Fenrir and Ullr both use AbilityWolf with the FROST theme. They differ only in the
            // prefab name passed through the property.
            DemigodDefaults.Add(new DemigodDefaults("Fenrir", typeof(Demigods.DemigodFenrir),
                new List<DemigodAbility>
                {
                    new AbilityIceshards(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK_BLOCKING, new Skills.SkillType[] { Skills.SkillType.Unarmed })),
                    new AbilitySlash(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Unarmed }, new AbilitySlash.AbilityProperty
                    {
                        AbilityTheme = AbilitySlash.AbilityTheme.FROST
                    })),
                    new AbilityEnraged(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1)),
                    new AbilityFrostNova(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2)),
                    new AbilityWolf(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3, null, new AbilityWolf.AbilityProperty
                    {
                        AbilityTheme = AbilityWolf.AbilityTheme.FROST,
                        WolfPrefab = "Ulv_Friendly"
                    })),
                    new AbilityHealOverTime(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4, null, new AbilityHealOverTime.AbilityProperty
                    {
                        AbilityTheme = AbilityHealOverTime.AbilityTheme.FROST
                    }))
                },
                new List<DemigodAttribute>
                {
                    new AttributeTitanArms(new AttributeTitanArms.AttributeProperty
                    {
                        AttributeTheme = AttributeTitanArms.AttributeTheme.FROST
                    }),
                    new AttributeFrostBody(),
                    new AttributeBoilingBlood(),
                    new AttributeWolfSpeed(),
                    new AttributeHareLegs(),
                    new AttributeDeerEndurance()
                }));

            DemigodDefaults.Add(new DemigodDefaults("Freyja", typeof(Demigods.DemigodFreyja),
                new List<DemigodAbility>
                {
                    new AbilityPoisonJavelin(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Unarmed })),
                    new AbilityStagger(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK_BLOCKING, new Skills.SkillType[] { Skills.SkillType.Spears }, new AbilityStagger.AbilityProperty
                    {
                        AbilityTheme = AbilityStagger.AbilityTheme.BROWN
                    })),
                    new AbilityDash(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1, null, new AbilityDash.AbilityProperty
                    {
                        AbilityTheme = AbilityDash.AbilityTheme.NATURE
                    })),
                    new AbilityPoisonCloud(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2)),
                    new AbilityNatureWisp(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3)),
                    new AbilityHealOverTime(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4, null, new AbilityHealOverTime.AbilityProperty
                    {
                        AbilityTheme = AbilityHealOverTime.AbilityTheme.NATURE
                    }))
                },
                new List<DemigodAttribute>
                {
                    new AttributeThornBody(),
                    new AttributeEagleStrength(),
                    new AttributeValkyrie(),
                    new AttributeWolfSpeed(),
                    new AttributeHareLegs(),
                    new AttributeDeerEndurance()
                }));

            // Hel has no SPECIAL_ATTACK_BLOCKING or SPECIAL_ATTACK_AIR ability, only one special
            // attack plus the four slots.
            DemigodDefaults.Add(new DemigodDefaults("Hel", typeof(Demigods.DemigodHel),
                new List<DemigodAbility>
                {
                    new AbilityAcidBolt(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Unarmed })),
                    new AbilityMeteor(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1)),
                    new AbilityDecayAura(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2)),
                    new AbilityMinions(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3)),
                    new AbilitySacrifice(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4))
                },
                new List<DemigodAttribute>
                {
                    new AttributeCelestialBody(),
                    new AttributePhantomShroud(),
                    new AttributeCursedHands(),
                    new AttributeSoulReaper(),
                    new AttributeChildOfDarkness(),
                    new AttributeFoxLegs()
                }));

            // The experimental entry exists only if the flag is on at the moment SetupDefaults
            // runs. If a package names Hraesvelgr while the flag is off, no template matches and
            // the package overload of SetupDemigod returns null.
            if (Configs.EnableExperimentalFeatures.Value)
            {
                DemigodDefaults.Add(new DemigodDefaults("Hraesvelgr", typeof(Demigods.DemigodHraesvelgr), 
                    new List<DemigodAbility>
                    { 
                        new AbilityCleave(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Swords, Skills.SkillType.Polearms })),
                        new AbilityWhirlwind(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK_BLOCKING, new Skills.SkillType[] { Skills.SkillType.Swords, Skills.SkillType.Polearms })),
                        new AbilitySoar(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK_AIR)),
                        new AbilityTelekinesis(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1)),
                        new AbilityVortex(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2)),
                        new AbilityEnergyWisp(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3)),
                        new AbilityWindShield(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4)),
                    },
                    new List<DemigodAttribute>
                    {
                        new AttributeEagleStrength(),
                        new AttributeEaglePrecision(),
                        new AttributeEagleAgility(),
                        new AttributeEagleEndurance(),
                        new AttributeEagleSense(),
                        new AttributeWindAura(),
                        new AttributeGlide(),
                        new AttributeHareLegs(),
                    }));
            }

            // Kvasir's special attack lists two skills, Knives and Unarmed, inside a single
            // ability.
            DemigodDefaults.Add(new DemigodDefaults("Kvasir", typeof(Demigods.DemigodKvasir),
                new List<DemigodAbility>
                {
                    new AbilityBloodSlash(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Knives, Skills.SkillType.Unarmed })),
                    new AbilityWarp(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1)),
                    new AbilityDarkAura(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2)),
                    new AbilityCharm(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3)),
                    new AbilityHealOverTime(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4, null, new AbilityHealOverTime.AbilityProperty
                    {
                        AbilityTheme = AbilityHealOverTime.AbilityTheme.BLOOD
                    }))
                },
                new List<DemigodAttribute>
                {
                    new AttributeBloodyArcher(),
                    new AttributePiercingInstincts(),
                    new AttributeRegenerativeFlesh(),
                    new AttributeThirsty(),
                    new AttributeCorruption(),
                    new AttributeHareLegs(),
                    new AttributeDeerEndurance()
                }));

            // Njord and Surtr share AbilityCrush for the air special attack. They are told apart
            // only by its LIGHTNING or FIRE theme.
            DemigodDefaults.Add(new DemigodDefaults("Njord", typeof(Demigods.DemigodNjord),
                new List<DemigodAbility>
                {
                    new AbilityLightningBolt(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Unarmed })),
                    new AbilityCrush(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK_AIR, null, new AbilityCrush.AbilityProperty
                    {
                        AbilityTheme = AbilityCrush.AbilityTheme.LIGHTNING
                    })),
                    new AbilityWaterSphere(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1)),
                    new AbilityTornado(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2)),
                    new AbilityNeck(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3)),
                    new AbilityRestoration(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4, null, new AbilityRestoration.AbilityProperty
                    {
                        AbilityTheme = AbilityRestoration.AbilityTheme.WATER
                    }))
                },
                new List<DemigodAttribute>
                {
                    new AttributeAquaticBody(),
                    new AttributeWaterShield(),
                    new AttributeBearStrength(),
                    new AttributeRaider(),
                    new AttributeTitanLegs(new AttributeTitanLegs.AttributeProperty
                    {
                        AttributeTheme = AttributeTitanLegs.AttributeTheme.BLUE
                    })
                }));

            // Surtr has two SPECIAL_ATTACK abilities, distinguished by their skill lists: Unarmed
            // for Fireball, Axes and Swords for Slash. They can coexist because they are different
            // classes and the ability dictionary is keyed by class.
            DemigodDefaults.Add(new DemigodDefaults("Surtr", typeof(Demigods.DemigodSurtr),
                new List<DemigodAbility>
                {
                    new AbilityFireball(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Unarmed })),
                    new AbilitySlash(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Axes, Skills.SkillType.Swords }, new AbilitySlash.AbilityProperty
                    {
                        AbilityTheme = AbilitySlash.AbilityTheme.FIRE
                    })),
                    new AbilityCrush(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK_AIR, null, new AbilityCrush.AbilityProperty
                    {
                        AbilityTheme = AbilityCrush.AbilityTheme.FIRE
                    })),
                    new AbilityBurningGround(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1)),
                    new AbilityElementalShield(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2, null, new AbilityElementalShield.AbilityProperty
                    {
                        AbilityTheme = AbilityElementalShield.AbilityTheme.FIRE
                    })),
                    new AbilitySurtling(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3)),
                    new AbilityDrainBlood(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4))
                },
                new List<DemigodAttribute>
                {
                    new AttributeFlameBody(),
                    new AttributeColdBlood(),
                    new AttributeBearStrength(),
                    new AttributeTitanLegs(new AttributeTitanLegs.AttributeProperty
                    {
                        AttributeTheme = AttributeTitanLegs.AttributeTheme.BROWN
                    })
                }));

            DemigodDefaults.Add(new DemigodDefaults("Thor", typeof(Demigods.DemigodThor),
                new List<DemigodAbility>
                {
                    new AbilityLightningStrike(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Unarmed })),
                    new AbilityDash(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1, null, new AbilityDash.AbilityProperty
                    {
                        AbilityTheme = AbilityDash.AbilityTheme.LIGHTNING
                    })),
                    new AbilityLightningAura(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2)),
                    new AbilityLightningStorm(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3)),
                    new AbilityRestoration(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4, null, new AbilityRestoration.AbilityProperty
                    {
                        AbilityTheme = AbilityRestoration.AbilityTheme.LIGHTNING
                    }))
                },
                new List<DemigodAttribute>
                {
                    new AttributeStaticBody(),
                    new AttributeBearStrength(),
                    new AttributeTitanLegs(new AttributeTitanLegs.AttributeProperty
                    {
                        AttributeTheme = AttributeTitanLegs.AttributeTheme.BLUE
                    })
                }));

            // Ullr's special attack is the only one in the roster that answers to Bows.
            DemigodDefaults.Add(new DemigodDefaults("Ullr", typeof(Demigods.DemigodUllr),
                new List<DemigodAbility>
                {
                    new AbilityInfusedArrow(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Bows })),
                    new AbilityBlast(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1)),
                    new AbilitySenseCreatures(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2)),
                    new AbilityWolf(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3, null, new AbilityWolf.AbilityProperty
                    {
                        AbilityTheme = AbilityWolf.AbilityTheme.FROST,
                        WolfPrefab = "Wolf_Friendly"
                    })),
                    new AbilityHealOverTime(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4, null, new AbilityHealOverTime.AbilityProperty
                    {
                        AbilityTheme = AbilityHealOverTime.AbilityTheme.FROST
                    }))
                },
                new List<DemigodAttribute>
                {
                    new AttributeHunter(),
                    new AttributeSneaky(),
                    new AttributeLumberjack(),
                    new AttributeWolfFur(),
                    new AttributeWolfSpeed(),
                    new AttributeHareLegs(),
                    new AttributeDeerEndurance()
                }));

            // The only entry that passes a trailing true to the DemigodDefaults constructor.
            DemigodDefaults.Add(new DemigodDefaults("Saiyan", typeof(Demigods.DemigodSaiyan),
                new List<DemigodAbility>
                {
                    new AbilityArcaneBolt(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SPECIAL_ATTACK, new Skills.SkillType[] { Skills.SkillType.Unarmed })),
                    new AbilityBlink(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_1)),
                    new AbilityElementalShield(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_2, null, new AbilityElementalShield.AbilityProperty
                    {
                        AbilityTheme = AbilityElementalShield.AbilityTheme.ARCANE
                    })),
                    new AbilitySharpMist(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_3, null, new AbilitySharpMist.AbilityProperty
                    {
                        AbilityTheme = AbilitySharpMist.AbilityTheme.ARCANE
                    })),
                    new AbilityRestoration(new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.SLOT_4, null, new AbilityRestoration.AbilityProperty
                    {
                        AbilityTheme = AbilityRestoration.AbilityTheme.ARCANE
                    }))
                },
                new List<DemigodAttribute>
                {
                    new AttributeTitanArms(new AttributeTitanArms.AttributeProperty
                    {
                        AttributeTheme = AttributeTitanArms.AttributeTheme.ARCANE
                    }),
                    new AttributeSaiyanBody(),
                    new AttributeSaiyanStrength(),
                    new AttributeWolfSpeed(),
                    new AttributeHareLegs(),
                    new AttributeDeerEndurance()
                },
                true));
        }

        /// <summary>
        /// Attaches the template's component to the player. If a component of that type already
        /// exists, a warning is logged and the existing one is returned with nothing else touched.
        /// With noSaveData true this is a full fresh start: new save data, attributes and
        /// abilities, the spawn hook and the arrival effects. With false only the name, owner and
        /// meters are set, and the caller must supply save data, attributes and abilities, as the
        /// package overload does.
        /// </summary>
        public static Demigod SetupDemigod(Player player, DemigodDefaults demigodDefaults, bool noSaveData = true)
        {
            if (player.TryGetComponent(demigodDefaults.Type, out Component component))
            {
                Jotunn.Logger.LogWarning($"Trying to set up Demigod, but Demigod '{demigodDefaults.Name}' already exists in Player '{player.GetPlayerName()}'.");
                return (Demigod)component;
            }

            // Set up the demigod
            Demigod demigod = (Demigod)player.gameObject.AddComponent(demigodDefaults.Type);

            // AddComponent is cast to Demigod; if that yields null, nothing is configured and null
            // is returned at the end.
            if (demigod != null)
            {
                demigod.DemigodName = demigodDefaults.Name;
                demigod.Owner = player;

                // Construct custom UI elements
                CustomUI.BuildMeters(demigod);

                // On a fresh start, attributes and abilities are built before OnPlayerSpawned.
                // That hook is forwarded through GetEntities, so entities created later would miss
                // it.
                if (noSaveData)
                {
                    demigod.DemigodSaveData = new DemigodSaveData();
                    demigod.DemigodSaveData.Setup(demigod);

                    // Setup Demigod traits and attributes
                    GiveDemigodDefaultAttributes(demigod, demigodDefaults);
                    GiveDemigodDefaultAbilities(demigod, demigodDefaults);

                    // Besides notifying the entities, this reads DemigodStatusEffect, which
                    // creates the demigod's status effect on the owner if it is missing.
                    demigod.OnPlayerSpawned();

                    // The arrival effects and tutorial message are played only on this fresh-start
                    // path, never when loading from a package.
                    SpawnNewBornEffects(demigod);
                }

                return demigod;
            }

            return null;
        }

        /// <summary>
        /// Reads the layout written by SaveData: a ushort format number, the demigod name, then the
        /// serialized save data bytes. It returns null if the number is below 1, the name is empty,
        /// the name matches no template, or the component cannot be made. In those cases the
        /// remaining bytes are left unread.
        /// </summary>
        public static Demigod SetupDemigod(Player player, ZPackage package)
        {
            ushort version = package.ReadUShort();
            if (version >= 1)
            {
                String demigodName = package.ReadString();
                if (!string.IsNullOrEmpty(demigodName))
                {
                    // Matching is an exact, case-sensitive comparison against template names, and
                    // the first match wins.
                    DemigodDefaults demigodDefaults = DemigodDefaults.FirstOrDefault(x => x.Name == demigodName);
                    if (demigodDefaults != null)
                    {
                        // Passing false keeps SetupDemigod from creating save data, building
                        // entities or firing the spawn hook; this method handles the first two
                        // itself and does not call OnPlayerSpawned. If the player already has this
                        // component, the existing one comes back and its save data is replaced by
                        // the package contents.
                        Demigod demigod = SetupDemigod(player, demigodDefaults, false);

                        if (demigod != null)
                        {
                            // LoadData assigns DemigodSaveData only on success. On failure a new
                            // empty instance is used, so dynamic attributes and properties start
                            // empty rather than null.
                            if (!demigod.LoadData(package.ReadByteArray()))
                            {
                                demigod.DemigodSaveData = new DemigodSaveData();
                            }

                            // Setup runs on loaded and fresh data alike.
                            demigod.DemigodSaveData.Setup(demigod);

                            // Load attributes and abilities.
                            GiveDemigodDefaultAttributes(demigod, demigodDefaults);
                            // Attributes and abilities are not stored in the save data, so they
                            // are always rebuilt from the template after loading. Any dynamic
                            // attributes come back with the deserialized data instead.
                            GiveDemigodDefaultAbilities(demigod, demigodDefaults);
                            
                            return demigod;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Strips the player's demigod state: the shield effect, the demigod status effect and
        /// component, the custom data entry, and the demigod skill, then removes the meters. Steps
        /// that don't depend on a demigod being found run regardless.
        /// </summary>
        public static void RevokeDemigod(Player player, bool softReset = false)
        {
            // Demigod.OnDestroy() doesn't clear the shield, so we have to do it here.
            if (SE_ElementalShield.StatusEffectHash.HasValue && player.GetSEMan().HaveStatusEffect(SE_ElementalShield.StatusEffectHash.Value))
            {
                // The shield is removed only if its hash has been recorded and the player
                // currently has that effect.
                player.GetSEMan().RemoveStatusEffect(SE_ElementalShield.StatusEffectHash.Value);
            }

            // The status effect is removed and the component destroyed only when both the
            // component and its effect are found. Removal uses DemigodStatusEffectHash.Value,
            // which the DemigodStatusEffect getter recorded.
            if (Helper.TryGetDemigod(player, out Demigod demigod) && Helper.TryGetDemigodStatusEffect(player, out SE_Demigod statusEffect))
            {
                // Remove the demigod status effect
                player.GetSEMan().RemoveStatusEffect(demigod.DemigodStatusEffectHash.Value);

                // Delete the demigod
                GameObject.Destroy(demigod);
            }

            // Clear the existing custom data.
            if (player.m_customData.ContainsKey("NorseDemigod"))
            {
                // The "NorseDemigod" custom data entry is removed in both reset modes.
                player.m_customData.Remove("NorseDemigod");
            }

            // Soft Reset
            if (softReset)
            {
                // Kept level is the current level minus the configured loss, floored and clamped
                // at zero. For example, 37.6 with 10 lost gives floor(27.6) = 27; 5 with 10 lost
                // gives floor(-5) = -5, which the Max raises to 0.
                float demigodLevel = Mathf.Max(Mathf.Floor(player.GetSkillLevel(NorseDemigods.Instance.SkillDemigod) - Configs.LevelsLostWhenSwitchingDemigod.Value), 0f);

                // The skill is reset first, then its level is set directly to the kept value, and
                // RaiseSkill is called with that same value.
                player.m_skills.ResetSkill(NorseDemigods.Instance.SkillDemigod);
                player.m_skills.GetSkill(NorseDemigods.Instance.SkillDemigod).m_level = demigodLevel;
                player.RaiseSkill(NorseDemigods.Instance.SkillDemigod, demigodLevel);
            }
            else
            {
                // A hard reset leaves the skill at whatever ResetSkill produces, with no levels
                // carried over.
                player.m_skills.ResetSkill(NorseDemigods.Instance.SkillDemigod);
            }
            CustomUI.RemoveMeters();
        }

        /// <summary>
        /// Builds a fresh dictionary instead of clearing the old one. The new reference changes its
        /// hash, which makes GetEntities rebuild its list on the next event.
        /// </summary>
        public static void GiveDemigodDefaultAttributes(Demigod demigod, DemigodDefaults demigodDefaults)
        {
            demigod.DefaultAttributes = new Dictionary<Type, DemigodAttribute>();
            if (demigodDefaults.DefaultAttributes != null)
            {
                foreach (var defaultAttribute in demigodDefaults.DefaultAttributes)
                {
                    // Creates a new object of the prototype's runtime type, passing the owner, the
                    // demigod and the prototype's Properties. Each attribute class needs a
                    // constructor accepting those three arguments, or Activator throws.
                    var attribute = (DemigodAttribute)Activator.CreateInstance(defaultAttribute.GetType(), demigod.Owner, demigod, defaultAttribute.Properties);
                    
                    // Dictionary.Add throws on a duplicate key, so a template may list each
                    // attribute class only once.
                    demigod.DefaultAttributes.Add(attribute.GetType(), attribute);

                    // Awake runs after the attribute is already registered in the dictionary.
                    attribute.Awake();
                }
            }
        }

        /// <summary>
        /// Outside the scene named "main", it returns before touching Abilities, so the existing
        /// dictionary stays as it was; a component's initial value is empty.
        /// </summary>
        public static void GiveDemigodDefaultAbilities(Demigod demigod, DemigodDefaults demigodDefaults)
        {
            // Only give abilities in the main scene.
            if (Jotunn.Managers.GUIManager.CustomGUIBack.scene.name != "main")
            {
                return;
            }

            // Replaced rather than cleared, for the same cache reason as the default attributes.
            demigod.Abilities = new Dictionary<Type, DemigodAbility>();
            if (demigodDefaults.DefaultAbilities != null)
            {
                foreach (var defaultAbility in demigodDefaults.DefaultAbilities)
                {
                    // Same pattern as attributes: the prototype's runtime type is constructed with
                    // the owner, the demigod and its AbilityParameters, then registered and
                    // awakened.
                    var ability = (DemigodAbility)Activator.CreateInstance(defaultAbility.GetType(), demigod.Owner, demigod, defaultAbility.AbilityParameters);

                    demigod.Abilities.Add(ability.GetType(), ability);

                    ability.Awake();
                }
            }

            if (Configs.EnableTeleportAbility.Value)
            {
                // The teleport ability is appended to every demigod while the flag is on. Because
                // it is keyed by AbilityTeleport, a template that also listed that class would
                // make Add throw.
                var ability = (DemigodAbility)Activator.CreateInstance(typeof(AbilityTeleport), demigod.Owner, demigod, new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.TELEPORT));
                
                demigod.Abilities.Add(ability.GetType(), ability);

                ability.Awake();
            }
        }

        /// <summary>
        /// Deserializes the bytes into DemigodSaveData through the restricted binder. Any
        /// exception, including a binder rejection, is logged and reported as false, and the
        /// previous DemigodSaveData is left untouched.
        /// </summary>
        public bool LoadData(byte[] data)
        {
            bool hasLoaded = false;
            MemoryStream memoryStream = new MemoryStream(data);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The binder sees every type name found in the stream and throws for any outside its
            // allowed set, which aborts Deserialize.
            bf.Binder = new SaveDataBinder();
            try
            {
                DemigodSaveData = (DemigodSaveData)bf.Deserialize(memoryStream);
                hasLoaded = true;
            }
            catch(System.Exception ex)
            {
                Jotunn.Logger.LogError("Unable to deserialize the saved data.\n" + ex.ToString());
            }

            memoryStream.Close();
            return hasLoaded;
        }

        /// <summary>
        /// Writes format number 1, the name and the serialized save data, in the order the package
        /// overload of SetupDemigod reads them back. Serialization uses no binder; the type check
        /// applies only when reading.
        /// </summary>
        public ZPackage SaveData()
        {
            ZPackage package = new ZPackage();
            package.Write((ushort)1);
            package.Write(DemigodName);

            MemoryStream memoryStream = new MemoryStream();
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Serialize(memoryStream, DemigodSaveData);
            package.Write(memoryStream.ToArray());
            memoryStream.Close();

            return package;
        }

        /// <summary>
        /// Adds a runtime attribute of the given type. It returns false with a null attribute when
        /// save data is missing, the type is null, or the type does not derive from
        /// DemigodAttribute. The new instance is constructed with null properties and awakened.
        /// </summary>
        public bool AddDynamicAttribute(Type type, out DemigodAttribute attribute)
        {
            if (DynamicAttributes != null && type != null && type.IsSubclassOf(typeof(DemigodAttribute)))
            {
                var dynamicAttribute = (DemigodAttribute) Activator.CreateInstance(type, this.Owner, this, null);
                // Add throws if an attribute of this type is already present; HasAttribute can be
                // used to check first.
                this.DynamicAttributes.Add(type, dynamicAttribute);
                // Adding an entry does not change the dictionary's reference hash, so the cache
                // key is dropped to force GetEntities to rebuild on its next call.
                entitiesHashCodes.Remove(nameof(DynamicAttributes));

                dynamicAttribute.Awake();

                attribute = dynamicAttribute;
                return true;
            }

            attribute = null;
            return false;
        }

        public bool HasAttribute(Type type)
        {
            // Default attributes are checked first and dynamic ones second. A type present in
            // either counts.
            if (DefaultAttributes.ContainsKey(type) || DynamicAttributes.ContainsKey(type))
            {
                return true;
            }

            return false;
        }

        public bool HasAttribute<T>() where T : DemigodAttribute
        {
            return HasAttribute(typeof(T));
        }

        // Adds a new dynamic attribute.
        public T AddDynamicAttribute<T>() where T : DemigodAttribute
        {
            // Uses a two-argument constructor, unlike the Type overload, which passes null
            // properties as a third argument. This overload does not call Awake. If
            // DynamicAttributes is null, the instance is returned without being stored anywhere.
            var dynamicAttribute = (T)Activator.CreateInstance(typeof(T), this.Owner, this);

            DynamicAttributes?.Add(typeof(T), dynamicAttribute);
            // The key is dropped even when nothing was stored; that only costs one extra rebuild.
            entitiesHashCodes.Remove(nameof(DynamicAttributes));

            return dynamicAttribute;
        }

        // Adds a new property.
        public T AddProperty<T>() where T : DemigodDataProperty
        {
            // Returns null when there is no save data to hold the property.
            if (Properties == null)
            {
                return null;
            }

            // Built with a parameterless constructor. Add throws if a property of type T already
            // exists, which GetOrAddProperty avoids by looking first.
            var property = (T)Activator.CreateInstance(typeof(T));
            this.Properties.Add(typeof(T), property);

            return property;
        }

        // Get demigod property
        public T GetOrAddProperty<T>() where T : DemigodDataProperty
        {
            // Returns the stored property cast to T if present, otherwise creates and stores one.
            // The result is still null when there is no save data.
            if (Properties != null && Properties.TryGetValue(typeof(T), out var property))
            {
                return (T)property;
            }

            return this.AddProperty<T>();
        }

        public bool RemoveProperty<T>() where T : DemigodDataProperty
        {
            // Removes by type. The result is false when there is no save data or no property of
            // type T.
            if (Properties != null && Properties.ContainsKey(typeof(T)))
            {
                Properties.Remove(typeof(T));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removal is by runtime type, so whatever property of that type is stored goes, even if it
        /// is a different instance. It returns null after removing and the argument unchanged
        /// otherwise, so a caller can write field = RemoveProperty(field).
        /// </summary>
        public DemigodDataProperty RemoveProperty(DemigodDataProperty property)
        {
            if (property != null && Properties != null && Properties.ContainsKey(property.GetType()))
            {
                Properties.Remove(property.GetType());
                return null;
            }

            return property;
        }

        public virtual void Update()
        {
            // Every ability and attribute gets the frame's delta time, in the order abilities,
            // default attributes, dynamic attributes.
            GetEntities().ForEach(x => x.Update(Time.deltaTime));

            // Meters advance only on the client whose local player owns the custom UI, so a
            // demigod belonging to another player does not drive this client's meters.
            if (null != Player.m_localPlayer && Player.m_localPlayer == CustomUI.Owner)
            {
                CustomUI.UpdateMeters(Time.deltaTime);
            }
        }

        public virtual void OnBlocking(HitData hit)
        {
            // This and the hooks below each forward the event to every entity in the same order.
            // Subclasses that override them must call the base method for the entities to hear
            // about it.
            GetEntities().ForEach(x => x.OnBlocking(hit));
        }

        public virtual void OnTakingDamage(HitData hit)
        {
            GetEntities().ForEach(x => x.OnTakingDamage(hit));
        }

        public virtual void OnVictimDamage(Character victim, HitData hit)
        {
            GetEntities().ForEach(x => x.OnVictimDamage(victim, hit));
        }

        public virtual void OnVictimDeath(Character victim)
        {
            GetEntities().ForEach(x => x.OnVictimDeath(victim));
        }

        public virtual void OnCharacterDeath(string characterToken, Vector3 characterLastPosition)
        {
            GetEntities().ForEach(x => x.OnCharacterDeath(characterToken, characterLastPosition));
        }

        public virtual void OnPlayerSpawned()
        {
            // Reading DemigodStatusEffect here creates the status effect if the owner lacks it,
            // before the entities receive the spawn hook.
            DemigodStatusEffect.Awake();
            GetEntities().ForEach(x => x.OnPlayerSpawned());
        }

        public virtual void OnPlayerDeath()
        {
            GetEntities().ForEach(x => x.OnPlayerDeath());
            // After notifying the entities, the runestone menu is closed.
            CustomUI.RunestoneMenuClose();
        }

        public virtual void OnPlayerTeleporting()
        {
            GetEntities().ForEach(x => x.OnPlayerTeleporting());
        }

        public virtual void OnPlayerDisconnecting()
        {
            GetEntities().ForEach(x => x.OnPlayerDisconnecting());
        }

        public virtual void OnDestroy()
        {
            // Entities get their OnDestroy before the cache is cleared.
            GetEntities().ForEach(x => x.OnDestroy());

            // Clear caches so new caches with new object references can be made.
            if (Owner == Player.m_localPlayer)
            {
                // The cache is cleared only when this demigod belongs to the local player.
                Cache.ClearCache();
            }
        }

        /// <summary>
        /// Returns the cached list unless one of the three collections has a different reference
        /// hash from the one recorded, or its key is missing. A key is missing on first use or
        /// after AddDynamicAttribute drops it. For example, after GiveDemigodDefaultAbilities
        /// installs a new dictionary, its hash differs from the stored value and the list is
        /// rebuilt on the next event.
        /// </summary>
        private List<IDemigodEntity> GetEntities()
        {
            bool hasUpdatedEntities = false;
            
            // A null collection keeps its previously recorded hash and is simply skipped when the
            // list is rebuilt.
            if (Abilities != null)
            {
                if (!entitiesHashCodes.ContainsKey(nameof(Abilities)))
                {
                    entitiesHashCodes.Add(nameof(Abilities), Abilities.GetHashCode());
                    hasUpdatedEntities = true;
                }
                else if (entitiesHashCodes[nameof(Abilities)] != Abilities.GetHashCode())
                {
                    entitiesHashCodes[nameof(Abilities)] = Abilities.GetHashCode();
                    hasUpdatedEntities = true;
                }
            }

            if (DefaultAttributes != null)
            {
                if (!entitiesHashCodes.ContainsKey(nameof(DefaultAttributes)))
                {
                    entitiesHashCodes.Add(nameof(DefaultAttributes), DefaultAttributes.GetHashCode());
                    hasUpdatedEntities = true;
                }
                else if (entitiesHashCodes[nameof(DefaultAttributes)] !=  DefaultAttributes.GetHashCode())
                {
                    entitiesHashCodes[nameof(DefaultAttributes)] = DefaultAttributes.GetHashCode();
                    hasUpdatedEntities = true;
                }
            }

            if (DynamicAttributes != null)
            {
                if (!entitiesHashCodes.ContainsKey(nameof(DynamicAttributes)))
                {
                    entitiesHashCodes.Add(nameof(DynamicAttributes), DynamicAttributes.GetHashCode());
                    hasUpdatedEntities = true;
                }
                else if (entitiesHashCodes[nameof(DynamicAttributes)] != DynamicAttributes.GetHashCode())
                {
                    entitiesHashCodes[nameof(DynamicAttributes)] = DynamicAttributes.GetHashCode();
                    hasUpdatedEntities = true;
                }
            }

            // Rebuild the entities only when one of the collections was replaced or a dynamic attribute was added, and cache the result. The demigod entities are the collection
            // of abilities and attributes, containing both default types as well as potential dynamic types.
            if (hasUpdatedEntities)
            {
                // The rebuild goes into a new list that is then assigned, so a list already handed
                // to a ForEach in progress is never modified during iteration.
                var entities = new List<IDemigodEntity>();
                if (Abilities != null)
                {
                    foreach (IDemigodEntity ability in Abilities.Values)
                    {
                        entities.Add(ability);
                    }
                }

                if (DefaultAttributes != null)
                {
                    foreach (IDemigodEntity defaultAttribute in DefaultAttributes.Values)
                    {
                        entities.Add(defaultAttribute);
                    }
                }

                if (DynamicAttributes != null)
                {
                    foreach (IDemigodEntity dynamicAttribute in DynamicAttributes.Values)
                    {
                        entities.Add(dynamicAttribute);
                    }
                }

                return this.entities = entities;
            }

            return this.entities;
        }

        private static void SpawnNewBornEffects(Demigod demigod)
        {
            // Arrival effects for a fresh start: an explosion effect at the owner's position and a
            // horn sound attached to the owner's transform.
            Helper.SpawnGameObject("vfx_GodExplosion", demigod.Owner.transform.position, Quaternion.identity);
            Helper.PlaySoundEffect(Resources.SfxHorn, demigod.Owner.gameObject.transform);
            // Then the localized tutorial message is shown in the centre of the screen.
            demigod.Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$tutorial_message"));
        }

        /// <summary>
        /// Lets the saved data name only this plug-in's own types and the dictionaries and type
        /// references that hold them; any other type stops the load.
        /// </summary>
        private sealed class SaveDataBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Full names compared by IsAllowed. Generic types are matched by their open
            /// definition, so Dictionary&lt;Type, DemigodAttribute&gt; matches
            /// "System.Collections.Generic.Dictionary`2", and its type arguments are checked
            /// separately.
            /// </summary>
            private static readonly HashSet<string> SystemTypes = new HashSet<string>
            {
                "System.Type",
                "System.UnitySerializationHolder",
                "System.Collections.Generic.Dictionary`2",
                "System.Collections.Generic.KeyValuePair`2",
                "System.Collections.Generic.ObjectEqualityComparer`1",
                "System.Collections.Generic.GenericEqualityComparer`1"
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves with throwOnError true, so an unknown name throws rather than returning
                // null. Either that exception or the rejection below ends Deserialize and is
                // caught in LoadData.
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!IsAllowed(type))
                {
                    throw new System.Runtime.Serialization.SerializationException("The saved data may not hold " + type + ".");
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, so int[] passes because int is
                // primitive.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                // Every generic argument must itself be allowed, and then the type (or its open
                // definition) must come from this plugin's assembly, be primitive or string, or be
                // listed in SystemTypes. For example, List<int> fails: int passes, but List`1 is
                // neither listed nor from this assembly.
                return (!type.IsGenericType || type.GetGenericArguments().All(IsAllowed)) &&
                       (type.Assembly == typeof(Demigod).Assembly || type.IsPrimitive || type == typeof(string) ||
                        SystemTypes.Contains((type.IsGenericType ? type.GetGenericTypeDefinition() : type).FullName));
            }
        }
    }
}
