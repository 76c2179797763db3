/*
 * A Demigod is a Unity component on a player's game object that holds the player's abilities,
 * default attributes, and the dynamic attributes and properties kept inside DemigodSaveData, and
 * passes every game event on to them. SetupDemigod creates the component in one of two ways:
 * fresh, with new save data, defaults and spawn effects, or from a ZPackage written by SaveData.
 * That package holds a ushort version, then the demigod name, then a BinaryFormatter blob of
 * DemigodSaveData. SetupDefaults must have filled DemigodDefaults before the package overload
 * looks a name up in it. RevokeDemigod undoes the setup and resets the demigod skill. Events reach
 * entities through GetEntities, a cached list that is rebuilt when a collection is replaced or the
 * total count changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Jotunn.Managers;
using NorseDemigods.Abilities;
using NorseDemigods.Attributes;
using NorseDemigods.StatusEffects;
using UnityEngine;
using YamlDotNet.Serialization;

namespace NorseDemigods
{
    /// <summary>
    /// Concrete subclasses are the types named by DemigodDefaults.Type. SetupDemigod refuses to add
    /// a second component of the same subclass to one player.
    /// </summary>
    public abstract class Demigod : MonoBehaviour
    {
        public string DemigodName { get; private set; }

        public Player Owner { get; private set; }

        /// <summary>
        /// Keyed by the concrete ability type, so each type can appear once, and Dictionary.Add
        /// throws on a second instance of the same type.
        /// </summary>
        public Dictionary<Type, DemigodAbility> Abilities = new Dictionary<Type, DemigodAbility>();
        public Dictionary<Type, DemigodAttribute> DefaultAttributes = new Dictionary<Type, DemigodAttribute>();
        /// <summary>
        /// Both live inside DemigodSaveData, so they are serialized with it. Both are null until
        /// save data is assigned, which is why most members below check them for null.
        /// </summary>
        public Dictionary<Type, DemigodAttribute> DynamicAttributes => DemigodSaveData?.DynamicAttributes;
        public Dictionary<Type, DemigodDataProperty> Properties => DemigodSaveData?.Properties;

        /// <summary>
        /// Locks player's movement e.g. teleport animation etc.
        /// </summary>
        public bool LockedMovement { get; set; }

        public DemigodSaveData DemigodSaveData { get; private set; }

        /// <summary>
        /// Null until SetupDefaults runs. The package overload of SetupDemigod dereferences it
        /// without a check.
        /// </summary>
        public static List<DemigodDefaults> DemigodDefaults { get; private set; } // set from Demigods.yaml
        
        /// <summary>
        /// Filled lazily by the DemigodStatusEffect getter. RevokeDemigod casts it to int, so it
        /// must have a value by the time a demigod is revoked.
        /// </summary>
        public int? DemigodStatusEffectHash = null;
        private SE_Demigod demigodStatusEffect;

        /// <summary>
        /// Energy that was consumed while changing a demigod.
        /// This value restored to current energy in OnPlayerSpawned.
        /// Reset to 0 when restored.
        /// </summary>
        public int EnergyToRestore { get; set; } = 0;

        public SE_Demigod DemigodStatusEffect
        {
            get
            {
                // The effect is resolved only while the owner exists, is alive and has an SEMan,
                // and only once; after that the cached reference is returned. Until then the
                // getter returns null.
                if (demigodStatusEffect == null && Owner != null && !Owner.IsDead() && Owner.GetSEMan() != null)
                {
                    // For a demigod named Thor this gives "SE_DemigodThor", whose stable hash is
                    // the lookup key.
                    var seName = "SE_Demigod" + DemigodName;
                    var hasSEDemigod = Owner.GetSEMan().HaveStatusEffect(seName.GetStableHashCode());
                    if (hasSEDemigod)
                    {
                        if (!DemigodStatusEffectHash.HasValue)
                        {
                            DemigodStatusEffectHash = seName.GetStableHashCode();
                        }
                        demigodStatusEffect = (SE_Demigod)Owner.GetSEMan().GetStatusEffect(DemigodStatusEffectHash.Value);
                    }
                    else
                    {
                        // The class is found by name, so NorseDemigods.StatusEffects must contain
                        // a class named "SE_Demigod" plus the demigod name; Type.GetType returns
                        // null for any other name and CreateInstance cannot run. The hash is then
                        // taken from the created effect itself.
                        demigodStatusEffect =
                            (SE_Demigod)Owner.GetSEMan().AddStatusEffect(
                                (SE_Demigod)ScriptableObject.CreateInstance(Type.GetType("NorseDemigods.StatusEffects." + seName)));

                        DemigodStatusEffectHash = demigodStatusEffect.NameHash();
                    }
                }
                return demigodStatusEffect;
            }
            set => demigodStatusEffect = value;
        }

        protected Demigod()
        {
        }

        public static void SetupDefaults()
        {
            // Loads the definitions from the mod folder. This must run before any demigod is
            // loaded from a package.
            DemigodDefaults = DemigodDefinitions.Load(Helper.GetModFolder());
        }

        /// <summary>
        /// Simple basic Demigod setup.
        /// Creates a new demigod of specified demigodDefaults to the specified player.
        /// Loads default demigod attributes and abilities.
        /// Also builds User UI.
        /// </summary>
        /// <param name="player">Player</param>
        /// <param name="demigodDefaults">Demigod's defaults</param>
        /// <param name="noSaveData">If demigod has no save data (new demigod not loaded from package)</param>
        /// <returns></returns>
        public static Demigod SetupDemigod(Player player, DemigodDefaults demigodDefaults, bool noSaveData = true)
        {
            // Do not add duplicates
            if (player.TryGetComponent(demigodDefaults.Type, out var demigodComponent))
            {
                Jotunn.Logger.LogWarning(
                    $"Trying to set up Demigod, but Demigod '{demigodDefaults.Name}' already exists in Player '{player.GetPlayerName()}'.");
                return (Demigod)demigodComponent;
            }

            // AddComponent creates the component, so the constructor takes no arguments; name and
            // owner are set right after.
            var demigod = (Demigod)player.gameObject.AddComponent(demigodDefaults.Type);
            if (demigod != null)
            {
                demigod.DemigodName = demigodDefaults.Name;
                demigod.Owner = player;
                
                // Meters are built on every setup, including package loads where save data is
                // still missing at this point.
                CustomUI.BuildMeters(demigod);

                // Package loads pass false. The caller then supplies save data, runs Setup and
                // gives the defaults itself, so on that path this method returns a demigod with no
                // save data.
                if (noSaveData)
                {
                    demigod.DemigodSaveData = new DemigodSaveData();
                    demigod.DemigodSaveData.Setup(demigod);

                    GiveDemigodDefaultAttributes(demigod, demigodDefaults);
                    GiveDemigodDefaultAbilities(demigod, demigodDefaults);

                    // new Demigod Born effects
                    demigod.OnPlayerSpawned();
                    SpawnNewBornEffects(demigod);
                }
                return demigod;
            }

            return null;
        }
        
        public static Demigod SetupDemigod(Player player, ZPackage package)
        {
            // This reads what SaveData writes. A version of 0, an empty name or a name missing
            // from DemigodDefaults returns null and reads nothing more. Versions above 1 are read
            // the same way as 1.
            var version = package.ReadUShort();
            
            if (version >= 1)
            {
                var demigodName = package.ReadString();
                if (!string.IsNullOrEmpty(demigodName))
                {
                    var demigodDefaults = DemigodDefaults.FirstOrDefault(x => x.Name == demigodName);
                    if (demigodDefaults != null)
                    {
                        // If the player already has this component, the existing one comes back
                        // and its save data is replaced below.
                        var demigod = SetupDemigod(player, demigodDefaults, false);
                        if (demigod != null)
                        {
                            // If the blob does not deserialize, for example because SaveDataBinder
                            // rejects a type in it, the demigod starts over with empty save data
                            // and loses its stored attributes and properties.
                            if (!demigod.LoadData(package.ReadByteArray()))
                            {
                                demigod.DemigodSaveData = new DemigodSaveData();
                            }
                            demigod.DemigodSaveData.Setup(demigod);
                            
                            GiveDemigodDefaultAttributes(demigod, demigodDefaults);
                            GiveDemigodDefaultAbilities(demigod, demigodDefaults);
                            
                            return demigod;
                        }
                    }
                }
            }
            
            return null;
        }

        public static void RevokeDemigod(Player player, bool softReset = false)
        {
            // Remove personal shield
            if (SE_ElementalShield.StatusEffectHash != null && player.GetSEMan().HaveStatusEffect((int)SE_ElementalShield.StatusEffectHash))
            {
                // The shield is removed first, whether or not the player still has a demigod.
                player.GetSEMan().RemoveStatusEffect(SE_ElementalShield.StatusEffectHash.Value);
            }
            // The effect is removed and the component destroyed only when both the component and
            // its status effect are present. Unity defers Destroy to the end of the frame, so
            // OnDestroy runs after this method returns.
            if (Helper.TryGetDemigod<Demigod>(player, out var demigod) && Helper.TryGetDemigodStatusEffect<SE_Demigod>(player, out var _))
            {
                player.GetSEMan().RemoveStatusEffect((int)demigod.DemigodStatusEffectHash);
                Destroy(demigod);
            }
            
            if (player.m_customData.ContainsKey("NorseDemigod"))
            {
                player.m_customData.Remove("NorseDemigod");
            }

            if (softReset)
            {
                // Example: a skill of 37.6 and 10 levels lost gives max(floor(27.6), 0) = 27. A
                // skill of 5.2 gives max(floor(-4.8), 0) = 0. The skill is reset and then set
                // straight to endLevel.
                var endLevel = Mathf.Max(Mathf.Floor(player.GetSkillLevel(NorseDemigods.Instance.SkillDemigod) - Configs.LevelsLostWhenSwitchingDemigod.Value), 0);
                player.m_skills.ResetSkill(NorseDemigods.Instance.SkillDemigod);
                player.m_skills.GetSkill(NorseDemigods.Instance.SkillDemigod).m_level = endLevel;
            }
            else
            {
                // A hard reset also deletes the player's saved data, which holds the list of
                // infused demigods that KeepInfusedAbilities reads.
                player.m_skills.ResetSkill(NorseDemigods.Instance.SkillDemigod);
                PlayerSaveData.Delete(player);
            }

            CustomUI.RemoveMeters();
        }

        /// <summary>
        /// Adds the previous demigod's name to the player's infused list, then gives the new
        /// demigod AttributeInfusedAbilities if its own name is on that list and it lacks the
        /// attribute. newDemigod must already have save data, because DynamicAttributes is read
        /// without a null check.
        /// </summary>
        public static void KeepInfusedAbilities(string previousInfusedDemigodName, Demigod newDemigod)
        {
            var player = newDemigod.Owner;
            var playerData = PlayerSaveData.Load(player);

            if (!string.IsNullOrEmpty(previousInfusedDemigodName))
            {
                playerData.InfusedDemigods.Add(previousInfusedDemigodName);
            }

            if (playerData.InfusedDemigods.Contains(newDemigod.DemigodName) &&
                !newDemigod.DynamicAttributes.ContainsKey(typeof(AttributeInfusedAbilities)))
            {
                newDemigod.AddDynamicAttribute(typeof(AttributeInfusedAbilities), out var _);
            }
            
            playerData.Save(player);
        }

        public static void GiveDemigodDefaultAttributes(Demigod demigod, DemigodDefaults demigodDefaults)
        {
            // The dictionary is replaced, so calling this again drops earlier default attributes
            // instead of adding to them.
            demigod.DefaultAttributes = new Dictionary<Type, DemigodAttribute>();
            if (demigodDefaults.DefaultAttributes != null)
            {
                foreach (var attribute in demigodDefaults.DefaultAttributes)
                {
                    // Templates from DemigodDefaults are not shared. Each one is rebuilt by its
                    // concrete type with the owner, this demigod and the template's Properties, so
                    // every attribute class needs a constructor that takes those three arguments.
                    var newAttribute = (DemigodAttribute)Activator.CreateInstance(attribute.GetType(), demigod.Owner, demigod, attribute.Properties);
                    demigod.DefaultAttributes.Add(newAttribute.GetType(), newAttribute);
                    newAttribute.Awake();
                }
            }
        }
        
        public static void GiveDemigodDefaultAbilities(Demigod demigod, DemigodDefaults demigodDefaults)
        {
            // don't give abilities when demigod is loaded from main menu to player character selection screen
            if (GUIManager.CustomGUIBack.scene.name != "main") return;
            
            // When the scene check above returns early, Abilities keeps whatever dictionary it had
            // before.
            demigod.Abilities = new Dictionary<Type, DemigodAbility>();

            // Give Demigod Default Abilities
            if (demigodDefaults.DefaultAbilities != null)
            {
                foreach (var ability in demigodDefaults.DefaultAbilities)
                {
                    // Built like the attributes above, with the template's AbilityParameters as
                    // the third constructor argument.
                    var newAbility = (DemigodAbility)Activator.CreateInstance(ability.GetType(), demigod.Owner, demigod, ability.AbilityParameters);
                    demigod.Abilities.Add(newAbility.GetType(), newAbility);
                    newAbility.Awake();
                }
            }

            // Give Teleporting ability
            if (Configs.EnableTeleportAbility.Value)
            {
                // AbilityTeleport is added after the defaults with Dictionary.Add. While this
                // option is on, Demigods.yaml must not list AbilityTeleport itself, or Add throws.
                var newAbility = (DemigodAbility)Activator.CreateInstance(typeof(AbilityTeleport), demigod.Owner, demigod, new DemigodAbility.AbilityParametersStruct(DemigodAbility.AbilityType.TELEPORT, null, null));
                demigod.Abilities.Add(newAbility.GetType(), newAbility);
                newAbility.Awake();
            }
        }

        public static bool IsDemigodDisabled(DemigodDefaults demigodDefaults)
        {
            // Names are compared ignoring case, and a null list disables no demigod.
            return Configs.DisabledDemigodsListNames != null &&
                   Configs.DisabledDemigodsListNames.Any(x =>
                       string.Equals(x, demigodDefaults.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns true only when deserialization succeeds, and only then replaces DemigodSaveData.
        /// On failure the old value stays and the error is logged.
        /// </summary>
        public bool LoadData(byte[] data)
        {
            var stream = new MemoryStream(data);
            // The binder limits which types the blob may name. A rejected type throws inside
            // Deserialize and ends in the catch below.
            var binaryFormatter = new BinaryFormatter { Binder = new SaveDataBinder() };
            var loaded = false;
            try
            {
                DemigodSaveData = (DemigodSaveData)binaryFormatter.Deserialize(stream);
                loaded = true;
            }
            // Files were changed
            catch (Exception e)
            {
                Jotunn.Logger.LogError("Unable to deserialize the saved data.\n" + e);
            }
            stream.Close();
            return loaded;
        }

        /// <summary>
        /// The version and name are written before the blob, in the order SetupDemigod(Player,
        /// ZPackage) reads them. Serializing has no binder, so every type reachable from
        /// DemigodSaveData must also pass SaveDataBinder or the data will not load again.
        /// </summary>
        public ZPackage SaveData()
        {
            var package = new ZPackage();
            
            package.Write((ushort)1);
            package.Write(DemigodName);
            
            var stream = new MemoryStream();
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(stream, DemigodSaveData);
            package.Write(stream.ToArray());
            stream.Close();
            
            return package;
        }

        public bool AddDynamicAttribute(Type type, out DemigodAttribute attribute)
        {
            // Returns false and changes nothing when there is no save data or the type is not a
            // DemigodAttribute subclass. The constructor gets null properties, and adding a type
            // that is already present throws.
            if (DynamicAttributes != null && type is { } && type.IsSubclassOf(typeof(DemigodAttribute)))
            {
                var a = (DemigodAttribute)Activator.CreateInstance(type, Owner, this, null);
                DynamicAttributes.Add(type, a);
                a.Awake();
                attribute = a;
                return true;
            }
            attribute = null;
            return false;
        }

        public bool HasAttribute(Type type)
        {
            // DynamicAttributes is read only when the type is not among the defaults, and at that
            // point it must not be null.
            if (DefaultAttributes.ContainsKey(type) || DynamicAttributes.ContainsKey(type))
            {
                return true;
            }
            return false;
        }
        public bool HasAttribute<T>() where T : DemigodAttribute => HasAttribute(typeof(T));

        public T AddDynamicAttribute<T>() where T : DemigodAttribute
        {
            // Unlike the Type overload, this uses a two-argument constructor and does not call
            // Awake. Without save data it returns the instance without storing it anywhere.
            var instance = (T)Activator.CreateInstance(typeof(T), Owner, this);
            DynamicAttributes?.Add(typeof(T), instance);
            return instance;
        }
        
        public T AddProperty<T>() where T : DemigodDataProperty
        {
            // Without save data nothing is created. Adding a type that is already stored throws,
            // so GetOrAddProperty is the form to use when the property may already exist.
            if (Properties == null) return null;
            var instance = (T)Activator.CreateInstance(typeof(T));
            Properties.Add(typeof(T), instance);
            return instance;
        }
        
        public T GetOrAddProperty<T>() where T : DemigodDataProperty
        {
            // Returns the stored instance cast to T, or a new one when none exists. It is null
            // only when there is no save data.
            return Properties != null && Properties.TryGetValue(typeof(T), out var property) ? (T)property : AddProperty<T>();
        }

        public bool RemoveProperty<T>() where T : DemigodDataProperty
        {
            if (Properties != null && Properties.ContainsKey(typeof(T)))
            {
                Properties.Remove(typeof(T));
                return true;
            }

            return false;
        }
        
        public DemigodDataProperty RemoveProperty(DemigodDataProperty property)
        {
            // Removal goes by runtime type, so a different instance of the same type that is
            // stored is also removed. Returns null when something was removed and the argument
            // otherwise.
            if (property is { } && Properties != null && Properties.ContainsKey(property.GetType()))
            {
                Properties.Remove(property.GetType());
                return null;
            }

            return property;
        }

        /// <summary>
        /// Cached flat list of abilities, default attributes and dynamic attributes, in that order.
        /// GetEntities keeps it in step with the collections.
        /// </summary>
        private List<IDemigodEntity> entities = new List<IDemigodEntity>();
        /// <summary>
        /// Last seen GetHashCode of each collection, keyed by property name.
        /// </summary>
        private readonly Dictionary<string, int> entitiesHashCodes = new Dictionary<string, int>();

        public virtual void Update()
        {
            // Every entity is ticked each frame. Meters update only on the machine whose local
            // player owns the custom UI.
            GetEntities().ForEach(x => x.Update(Time.deltaTime));
            
            // Update custom UI
            if (Player.m_localPlayer != null && Player.m_localPlayer == CustomUI.Owner)
            {
                CustomUI.UpdateMeters(Time.deltaTime);
            }
        }
        
        public virtual void OnBlocking(HitData hit) => GetEntities().ForEach(x => x.OnBlocking(hit));
        public virtual void OnTakingDamage(HitData hit) => GetEntities().ForEach(x => x.OnTakingDamage(hit));
        public virtual void OnVictimDamage(Character victim, HitData hit) => GetEntities().ForEach(x => x.OnVictimDamage(victim, hit));
        public virtual void OnVictimDeath(Vector3 victimPosition) => GetEntities().ForEach(x => x.OnVictimDeath(victimPosition));
        public virtual void OnVictimBackstab(float damage) => GetEntities().ForEach(x => x.OnVictimBackstab(damage));
        public virtual void OnCharacterDeath(string characterToken, Vector3 characterLastPosition) => GetEntities().ForEach(x => x.OnCharacterDeath(characterToken, characterLastPosition));
        public virtual void OnPlayerSpawned()
        {
            // Create new demigod status effect
            DemigodStatusEffect.Awake();
            if (EnergyToRestore > 0)
            {
                DemigodStatusEffect.AddEnergy(EnergyToRestore);
                EnergyToRestore = 0;
            }
            GetEntities().ForEach(x => x.OnPlayerSpawned());
        }
        public virtual void OnPlayerDeath()
        {
            GetEntities().ForEach(x => x.OnPlayerDeath());
            // The runestone menu is closed after every entity has handled the death.
            CustomUI.RunestoneMenuClose();
        }
        public virtual void OnPlayerTeleporting() => GetEntities().ForEach(x => x.OnPlayerTeleporting());
        public virtual void OnPlayerDisconnecting() => GetEntities().ForEach(x => x.OnPlayerDisconnecting());
        
        public virtual void OnDestroy()
        {
            GetEntities().ForEach(x => x.OnDestroy());
            
            // Item data is restored and the cache cleared only on the owner's own machine.
            if (Owner == Player.m_localPlayer)
            {
                Helper.RestoreOriginalItemSharedData(Owner);
                
                Cache.ClearCache();
            }
        }

        /// <summary>
        /// Dictionary does not override GetHashCode, so a changed hash means the collection was
        /// replaced, as the Give methods do. A changed total count catches items added to or
        /// removed from the same collection. Example: 3 abilities, 2 default and 1 dynamic
        /// attribute make a cached list of 6. Adding a dynamic attribute makes the total 7, so the
        /// list is rebuilt. Adding a property changes nothing here.
        /// </summary>
        private List<IDemigodEntity> GetEntities()
        {
            var changed = false;
            
            if (Abilities != null)
            {
                if (!entitiesHashCodes.ContainsKey(nameof(Abilities)))
                {
                    entitiesHashCodes.Add(nameof(Abilities), Abilities.GetHashCode());
                    changed = true;
                }
                else if (entitiesHashCodes[nameof(Abilities)] != Abilities.GetHashCode())
                {
                    entitiesHashCodes[nameof(Abilities)] = Abilities.GetHashCode();
                    changed = true;
                }
            }
            
            if (DefaultAttributes != null)
            {
                if (!entitiesHashCodes.ContainsKey(nameof(DefaultAttributes)))
                {
                    entitiesHashCodes.Add(nameof(DefaultAttributes), DefaultAttributes.GetHashCode());
                    changed = true;
                }
                else if (entitiesHashCodes[nameof(DefaultAttributes)] != DefaultAttributes.GetHashCode())
                {
                    entitiesHashCodes[nameof(DefaultAttributes)] = DefaultAttributes.GetHashCode();
                    changed = true;
                }
            }
            
            if (DynamicAttributes != null)
            {
                if (!entitiesHashCodes.ContainsKey(nameof(DynamicAttributes)))
                {
                    entitiesHashCodes.Add(nameof(DynamicAttributes), DynamicAttributes.GetHashCode());
                    changed = true;
                }
                else if (entitiesHashCodes[nameof(DynamicAttributes)] != DynamicAttributes.GetHashCode())
                {
                    entitiesHashCodes[nameof(DynamicAttributes)] = DynamicAttributes.GetHashCode();
                    changed = true;
                }
            }
            
            if (changed || entities.Count != (Abilities?.Count ?? 0) + (DefaultAttributes?.Count ?? 0) + (DynamicAttributes?.Count ?? 0))
            {
                var list = new List<IDemigodEntity>();
                if (Abilities != null)
                {
                    foreach (var a in Abilities.Values)
                    {
                        list.Add(a);
                    }
                }
                if (DefaultAttributes != null)
                {
                    foreach (var a in DefaultAttributes.Values)
                    {
                        list.Add(a);
                    }
                }
                
                if (DynamicAttributes != null)
                {
                    foreach (var a in DynamicAttributes.Values)
                    {
                        list.Add(a);
                    }
                }

                return entities = list;
            }
            
            return entities;
        }

        private static void SpawnNewBornEffects(Demigod demigod)
        {
            // Plays the birth visuals and sound at the owner and shows the tutorial message in the
            // middle of the screen.
            Helper.SpawnGameObject("vfx_GodExplosion", demigod.Owner.transform.position, Quaternion.identity);
            Helper.PlaySoundEffect(Resources.SfxHorn, demigod.Owner.gameObject.transform);
            demigod.Owner.Message(MessageHud.MessageType.Center, NorseDemigods.Localization.TryTranslate("$tutorial_message"));
        }

        /// <summary>
        /// Lets the saved data name only this plug-in's own types and the dictionaries and type
        /// references that hold them; any other type stops the load.
        /// </summary>
        private sealed class SaveDataBinder : SerializationBinder
        {
            /// <summary>
            /// Open generic definitions and the few system types the serialized dictionaries and
            /// type references need.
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
                // Passing true makes an unknown name throw. Both that error and the
                // SerializationException below end in LoadData's catch.
                var type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!IsAllowed(type))
                {
                    throw new SerializationException("The saved data may not hold " + type + ".");
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type. A generic type needs all its arguments
                // allowed and its open definition allowed. Example: a dictionary of string to int
                // passes, because Dictionary`2 is listed, string is allowed and int is primitive.
                // A List of int fails, because List`1 is not in the set.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                return (!type.IsGenericType || type.GetGenericArguments().All(IsAllowed)) &&
                       (type.Assembly == typeof(Demigod).Assembly || type.IsPrimitive || type == typeof(string) ||
                        SystemTypes.Contains((type.IsGenericType ? type.GetGenericTypeDefinition() : type).FullName));
            }
        }
    }
}
