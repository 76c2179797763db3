/*
 * Base class for passive demigod attributes. Each instance carries its owner, demigod, names and
 * an untyped properties object, and every constructor registers it through
 * Helper.SetupDemigodEntity. It looks up localized text from its ConfigName and exposes empty
 * virtual hooks for updates, combat and player events that subclasses override. Unlike abilities,
 * it has no input, cost or timer logic of its own.
 */
using System;
using UnityEngine;

namespace NorseDemigods {
    [Serializable]
    public abstract class DemigodAttribute : IDemigodEntity {
        #region private variables

        /// <summary>
        /// Every field is marked NonSerialized, so serializing an attribute stores none of them,
        /// and a deserialized instance starts with them all null.
        /// </summary>
        [NonSerialized] private Player owner;
        [NonSerialized] private Demigod demigod;

        [NonSerialized] private string className = null;
        [NonSerialized] private string configName = null;
        [NonSerialized] private string displayName = null;

        [NonSerialized] private object properties;

        #endregion

        #region accessors

        public Player Owner { get => owner; set => owner = value; }
        public Demigod Demigod { get => demigod; set => demigod = value; }
        public string ClassName { get => className; set => className = value; }
        public string ConfigName { get => configName; set => configName = value; }
        public string DisplayName { get => displayName; set => displayName = value; }
        public object Properties { get => properties; set => properties = value; }

        #endregion

        public DemigodAttribute() {
            Helper.SetupDemigodEntity(this);
        }

        public DemigodAttribute(object properties) {
            this.properties = properties;
            Helper.SetupDemigodEntity(this);
        }

        /// <summary>
        /// Fields are assigned before Helper.SetupDemigodEntity, so that call already sees owner,
        /// demigod and properties; the other two constructors leave owner and demigod null.
        /// </summary>
        public DemigodAttribute(Player owner, Demigod demigod, object properties = null) {
            this.owner = owner;
            this.demigod = demigod;
            this.properties = properties;
            Helper.SetupDemigodEntity(this);
        }

        public virtual string GetName() {
            return NorseDemigods.Localization.TryTranslate($"$attribute_{ConfigName}_name");
        }

        public virtual string GetTooltip() {
            return NorseDemigods.Localization.TryTranslate($"$attribute_{ConfigName}_tooltip");
        }

        /// <summary>
        /// A translation wrapped in square brackets is treated as missing and returns null, so
        /// callers can tell when an attribute has no status tooltip.
        /// </summary>
        public virtual string GetStatusTooltip() {
            string translation = NorseDemigods.Localization.TryTranslate($"$attribute_{ConfigName}_status_tooltip");
            return translation.StartsWith("[") && translation.EndsWith("]") ? null : translation;
        }

        public virtual void Awake() {
        }

        /// <summary>
        /// Empty by default; attributes that need per-frame work override it.
        /// </summary>
        public virtual void Update(float dt) {
        }

        public virtual void OnBlocking(HitData hit) {
        }

        public virtual void OnTakingDamage(HitData hit) {
        }

        public virtual void OnVictimDamage(Character victim, HitData hit) {
        }

        public virtual void OnVictimDeath(Vector3 victimPosition) {
        }

        public virtual void OnVictimBackstab(float damage) {
        }

        public virtual void OnCharacterDeath(string characterToken, Vector3 characterLastPosition) {
        }

        public virtual void OnPlayerSpawned() {
        }

        public virtual void OnPlayerDeath() {
        }

        public virtual void OnPlayerTeleporting() {
        }

        public virtual void OnPlayerDisconnecting() {
        }

        public virtual void OnDestroy() {
        }
    }
}
