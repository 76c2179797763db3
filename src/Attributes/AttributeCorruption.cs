/*
 * Lets a player standing inside an enabled, player-faction ward slowly duplicate certain items
 * kept in the chest nearest that ward, and grants bonus comfort while such a ward is active.
 * Update runs a scan every two seconds. The scan checks or finds the ward, finds the closest
 * container within the configured radius, and picks the first eligible item in it, which starts a
 * countdown set per item category. When the countdown has run out and the chest is not in use, an
 * RPC goes to the chest's ZDO owner, whose RPC_DuplicateContainerItem adds one unit. Dark-aura
 * effects mark the ward and the chest. The static config entries are shared by every instance, and
 * the seed and wood lists are reparsed whenever those settings change.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace NorseDemigods.Attributes
{
    public class AttributeCorruption : DemigodAttribute
    {
        private static ConfigEntry<int> BonusComfortLevel;
        /// <summary>
        /// Countdown lengths per item category, 1–600 seconds; the value is copied into
        /// containerProcessingTimer when an item is picked, so a changed setting only applies from
        /// the next pick.
        /// </summary>
        private static ConfigEntry<int> DuplicateTimeCharcoal;
        private static ConfigEntry<int> DuplicateTimeCoal;
        private static ConfigEntry<int> DuplicateTimeSeed;
        private static ConfigEntry<int> DuplicateTimeTar;
        private static ConfigEntry<int> DuplicateTimeWood;
        /// <summary>
        /// Radius of the OverlapSphere that FindClosestContainer casts around the ward piece.
        /// </summary>
        private static ConfigEntry<int> MaxDistanceBetweenWardAndChest;
        /// <summary>
        /// Comma-separated prefab names; the change handlers parse them into SeedListPrefabs and
        /// WoodListPrefabs, which AssignItemToBeDuplicated matches against.
        /// </summary>
        private static ConfigEntry<string> SeedList;
        private static ConfigEntry<string> WoodList;
        private static List<string> SeedListPrefabs;
        private static List<string> WoodListPrefabs;

        /// <summary>
        /// Chest chosen under ActivePrivateArea; cleared together with the ward when the ward stops
        /// being valid, so a new one is searched for under the next ward.
        /// </summary>
        private Container container;
        /// <summary>
        /// Prefab of the pending item type; null means nothing is pending, which makes the next
        /// scan pick again.
        /// </summary>
        private GameObject itemToBeDuplicated;
        private GameObject vfxAuraWard;
        private GameObject vfxAuraChest;

        /// <summary>
        /// Non-null while the owner stands in a valid ward; GetBonusComfortLevel reads it.
        /// </summary>
        public PrivateArea ActivePrivateArea;
        /// <summary>
        /// Only counts down once AssignItemToBeDuplicated has set it, so the initial -1 never
        /// triggers a duplication by itself.
        /// </summary>
        private float containerProcessingTimer = -1;
        /// <summary>
        /// First scan runs two seconds after creation, then every two seconds.
        /// </summary>
        private float scanUpdateTimer = 2;

        private static void SetupConfigs(ConfigFile config, string category)
        {
            Attributes.AttributeCorruption.BonusComfortLevel = config.Bind(category, Configs.GenerateConfigKey("BonusComfortLevel"), 3, new ConfigDescription("Bonus comfort level when in a corrupted area.", new AcceptableValueRange<int>(0, 20), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeCorruption.DuplicateTimeCharcoal = config.Bind(category, Configs.GenerateConfigKey("DuplicateTimeCharcoal", "seconds"), 10, new ConfigDescription("Time, in seconds, required to duplicate charcoal resin located in the chest.", new AcceptableValueRange<int>(1, 600), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeCorruption.DuplicateTimeCoal = config.Bind(category, Configs.GenerateConfigKey("DuplicateTimeCoal", "seconds"), 3, new ConfigDescription("Time, in seconds, required to duplicate coal located in the chest.", new AcceptableValueRange<int>(1, 600), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeCorruption.DuplicateTimeSeed = config.Bind(category, Configs.GenerateConfigKey("DuplicateTimeSeed", "seconds"), 15, new ConfigDescription("Time, in seconds, required to duplicate a seed located in the chest.", new AcceptableValueRange<int>(1, 600), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeCorruption.DuplicateTimeTar = config.Bind(category, Configs.GenerateConfigKey("DuplicateTimeTar", "seconds"), 10, new ConfigDescription("Time, in seconds, required to duplicate tar located in the chest.", new AcceptableValueRange<int>(1, 600), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeCorruption.DuplicateTimeWood = config.Bind(category, Configs.GenerateConfigKey("DuplicateTimeWood", "seconds"), 5, new ConfigDescription("Time, in seconds, required to duplicate wood located in the chest.", new AcceptableValueRange<int>(1, 600), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeCorruption.MaxDistanceBetweenWardAndChest = config.Bind(category, Configs.GenerateConfigKey("MaxDistanceBetweenWardAndChest"), 3, new ConfigDescription("Maximum allowed distance between the active ward and a chest.", new AcceptableValueRange<int>(1, 50), Configs.IsAdminOnlyAndAdvanced));
            Attributes.AttributeCorruption.SeedList = config.Bind(category, Configs.GenerateConfigKey("SeedList"), "CarrotSeeds,TurnipSeeds,OnionSeeds,VineberrySeeds,VineGreenSeeds,BeechSeeds,BirchSeeds,PineCone", new ConfigDescription("Names of the prefabs separated by commas.", null, new ConfigurationManagerAttributes { IsAdminOnly = true, IsAdvanced = true, CustomDrawer = Configs.TextAreaDrawer }));
            Attributes.AttributeCorruption.WoodList = config.Bind(category, Configs.GenerateConfigKey("WoodList"), "Wood,RoundLog,FineWood,ElderBark,YggdrasilWood,Blackwood", new ConfigDescription("Names of the prefabs separated by commas.", null, new ConfigurationManagerAttributes { IsAdminOnly = true, IsAdvanced = true, CustomDrawer = Configs.TextAreaDrawer }));

            Attributes.AttributeCorruption.SeedList.SettingChanged += Attributes.AttributeCorruption.SeedListSettingChanged;
            Attributes.AttributeCorruption.WoodList.SettingChanged += Attributes.AttributeCorruption.WoodListSettingChanged;

            // The handlers ignore their arguments, so calling them once with nulls fills the
            // prefab lists at startup instead of waiting for a change event.
            Attributes.AttributeCorruption.SeedListSettingChanged(null, null);
            Attributes.AttributeCorruption.WoodListSettingChanged(null, null);
        }

        /// <summary>
        /// Reparses SeedList into SeedListPrefabs and logs success or failure according to
        /// StringToList's return value.
        /// </summary>
        private static void SeedListSettingChanged(object sender, System.EventArgs e)
        {
            if (Helper.StringToList(Attributes.AttributeCorruption.SeedList.Value, ref Attributes.AttributeCorruption.SeedListPrefabs))
                Jotunn.Logger.LogInfo($"Config entry '{"SeedList"}' for entity '{nameof(Attributes.AttributeCorruption)}' parsed successfully.");
            else
                Jotunn.Logger.LogError($"Could not parse config entry '{"SeedList"}' for entity '{nameof(Attributes.AttributeCorruption)}'.");
        }

        private static void WoodListSettingChanged(object sender, System.EventArgs e)
        {
            if (Helper.StringToList(Attributes.AttributeCorruption.WoodList.Value, ref Attributes.AttributeCorruption.WoodListPrefabs))
                Jotunn.Logger.LogInfo($"Config entry '{"WoodList"}' for entity '{nameof(Attributes.AttributeCorruption)}' parsed successfully.");
            else
                Jotunn.Logger.LogError($"Could not parse config entry '{"WoodList"}' for entity '{nameof(Attributes.AttributeCorruption)}'.");
        }

        public AttributeCorruption() : base() { }
        public AttributeCorruption(object properties) : base(properties) { }
        public AttributeCorruption(Player owner, Demigod demigod, object properties) : base(owner, demigod, properties) { }

        public override string GetTooltip()
        {
            // Positional arguments, so their order (distance, wood time, seed time, comfort) must
            // match the format slots in the base tooltip text.
            return Helper.SafeFormat(
                base.GetTooltip(),
                Attributes.AttributeCorruption.MaxDistanceBetweenWardAndChest.Value,
                Attributes.AttributeCorruption.DuplicateTimeWood.Value,
                Attributes.AttributeCorruption.DuplicateTimeSeed.Value,
                Attributes.AttributeCorruption.BonusComfortLevel.Value
            );
        }

        public override void Update(float dt)
        {
            scanUpdateTimer -= dt;
            if (scanUpdateTimer <= 0)
            {
                // A chest that has been destroyed compares equal to null in Unity, so its aura is
                // removed while the ward aura stays.
                if (this.container == null)
                    this.DestroyEffects(true);

                // Check distance to active private area.
                if (!this.IsActivePrivateAreaStillValid())
                {
                    // Everything hangs off the ward, so all state is dropped together and the
                    // effects are removed.
                    this.itemToBeDuplicated = null;
                    this.container = null;
                    this.ActivePrivateArea = null;
                    this.DestroyEffects();
                }

                // Look for a new private area.
                if (this.ActivePrivateArea == null)
                {
                    // CreateEffects here adds only the ward aura, because the container was
                    // cleared above or has not been found yet.
                    this.ActivePrivateArea = this.FindClosestPrivateArea();
                    if (this.ActivePrivateArea != null)
                        this.CreateEffects();
                }

                if (this.ActivePrivateArea != null)
                {
                    // Look for a new container.
                    if (this.container == null)
                    {
                        // Retried on every scan until a chest turns up; calling CreateEffects
                        // again adds the chest aura without duplicating the ward aura, since each
                        // aura is spawned only when its field is null.
                        this.container = this.FindClosestContainer();
                        this.itemToBeDuplicated = null;
                        this.CreateEffects();
                    }

                    // An item is picked only when none is pending, so later scans don't reset a
                    // running countdown.
                    if (this.container != null && this.itemToBeDuplicated == null)
                        this.AssignItemToBeDuplicated();
                }

                // Adding rather than assigning keeps the two-second cadence when a frame
                // overshoots: a timer at -0.3 becomes 1.7.
                scanUpdateTimer += 2;
            }

            // Runs every frame, not only on scan frames.
            if (this.ActivePrivateArea != null
                && this.container != null
                && this.container.gameObject != null
                && this.itemToBeDuplicated != null)
            {
                // Duplicate item.
                containerProcessingTimer -= dt;
                // The timer keeps falling below zero while the chest is open, so duplication fires
                // on the first frame it is closed.
                if (containerProcessingTimer <= 0 && !this.container.IsInUse())
                {
                    // DuplicateAssignedItem clears itemToBeDuplicated. The forced Update(0)
                    // rescans at once and usually sets a new countdown of at least 1, so the
                    // recursive call cannot duplicate again and the recursion stops after one
                    // level. base.Update runs an extra time with dt 0.
                    this.DuplicateAssignedItem();
                    // Rescan upon any change inside the chest to reflect the change as soon as possible.
                    scanUpdateTimer = 0;
                    this.Update(0);
                }
            }

            base.Update(dt);
        }

        /// <summary>
        /// Replaces the ward's build cost with 5 Wood and 1 Honey, marked non-recoverable. It
        /// writes to the Piece referenced by Cache.PieceWard, so the change applies wherever that
        /// object is used.
        /// </summary>
        public override void OnPlayerSpawned()
        {
            // Change construction price of ward.
            Piece cw = Cache.PieceWard;
            if (cw != null)
            {
                List<Piece.Requirement> reqs = new()
                {
                    new()
                    {
                        m_resItem = ObjectDB.instance.GetItemPrefab("Wood").GetComponent<ItemDrop>(),
                        m_amount = 5,
                        m_recover = false
                    },
                    new()
                    {
                        m_resItem = ObjectDB.instance.GetItemPrefab("Honey").GetComponent<ItemDrop>(),
                        m_amount = 1,
                        m_recover = false
                    }
                };

                cw.m_resources = reqs.ToArray();
            }
            else Jotunn.Logger.LogError($"Could not find cached piece for '{"Ward"}'.");

            base.OnPlayerSpawned();
        }

        /// <summary>
        /// Both auras are removed, not only the chest aura.
        /// </summary>
        public override void OnDestroy()
        {
            this.DestroyEffects();
            base.OnDestroy();
        }

        /// <summary>
        /// Each aura is spawned only when its field is null, so repeated calls add only what is
        /// missing. The caller must have set ActivePrivateArea. The chest aura sits at the centre
        /// of the chest's first child MeshCollider, laid flat by 90° on X and turned 90° past the
        /// chest's yaw; it is skipped when there is no such collider.
        /// </summary>
        private void CreateEffects()
        {
            // Ward effect
            if (this.vfxAuraWard == null)
                this.vfxAuraWard = Helper.SpawnGameObject(
                    Resources.FxDarkAura,
                    this.ActivePrivateArea.m_piece.GetCenter(),
                    Quaternion.identity
                );

            if (this.vfxAuraChest == null
                && this.container != null
                && this.container.gameObject != null)
            {
                // Container effect
                MeshCollider collider = this.container.gameObject.GetComponentInChildren<MeshCollider>();
                if (collider != null)
                    this.vfxAuraChest = Helper.SpawnGameObject(
                        Resources.FxDarkAura,
                        collider.bounds.center,
                        Quaternion.Euler(90, this.container.gameObject.transform.rotation.eulerAngles.y + 90, 0)
                    );
            }
        }

        /// <summary>
        /// Passing true keeps the ward aura and removes only the chest aura.
        /// </summary>
        private void DestroyEffects(bool onlyFromChest = false)
        {
            Helper.DestroyGameObject(this.vfxAuraChest);

            if (!onlyFromChest)
                Helper.DestroyGameObject(this.vfxAuraWard);
        }

        /// <summary>
        /// Walks the items in GetAllItems order and stops at the first match. For each item the
        /// checks run seed list, wood list, Coal, Tar, CharcoalResin, so a name in both lists
        /// counts as a seed. For example, a chest holding [Stone, Wood, Coal] gets Wood with the
        /// default 5 s timer. Items without a drop prefab are skipped. If nothing matches, the
        /// field stays null and the next scan tries again.
        /// </summary>
        private void AssignItemToBeDuplicated()
        {
            if (this.container != null)
            {
                List<ItemDrop.ItemData> itemsInChest = this.container.GetInventory().GetAllItems();
                foreach (ItemDrop.ItemData item in itemsInChest)
                {
                    if (item.m_dropPrefab != null)
                    {
                        string name = item.m_dropPrefab.name;
                        if (Attributes.AttributeCorruption.SeedListPrefabs.Contains(name))
                        {
                            this.itemToBeDuplicated = item.m_dropPrefab;
                            this.containerProcessingTimer = Attributes.AttributeCorruption.DuplicateTimeSeed.Value;
                            break;
                        }
                        if (Attributes.AttributeCorruption.WoodListPrefabs.Contains(name))
                        {
                            this.itemToBeDuplicated = item.m_dropPrefab;
                            this.containerProcessingTimer = Attributes.AttributeCorruption.DuplicateTimeWood.Value;
                            break;
                        }
                        if (name == "Coal")
                        {
                            this.itemToBeDuplicated = item.m_dropPrefab;
                            this.containerProcessingTimer = Attributes.AttributeCorruption.DuplicateTimeCoal.Value;
                            break;
                        }
                        if (name == "Tar")
                        {
                            this.itemToBeDuplicated = item.m_dropPrefab;
                            this.containerProcessingTimer = Attributes.AttributeCorruption.DuplicateTimeTar.Value;
                            break;
                        }
                        if (name == "CharcoalResin")
                        {
                            this.itemToBeDuplicated = item.m_dropPrefab;
                            this.containerProcessingTimer = Attributes.AttributeCorruption.DuplicateTimeCharcoal.Value;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends only the prefab name to the peer that owns the chest's ZDO. Clearing the field
        /// makes the next scan pick again and restart the countdown, whether or not the owner
        /// actually adds anything.
        /// </summary>
        private void DuplicateAssignedItem()
        {
            if (this.itemToBeDuplicated != null)
            {
                // The chest's owner adds the new item (RPC_DuplicateContainerItem), if there's already an item of the same type, and there's space for a new one.
                ZDO containerZdo = this.container.m_nview.GetZDO();
                Owner.m_nview.InvokeRPC(containerZdo.GetOwner(), "NorseDemigods-DuplicateContainerItem", containerZdo.m_uid, this.itemToBeDuplicated.name);

                this.itemToBeDuplicated = null;
            }
        }

        /// <summary>
        /// Runs on the peer that receives the RPC. Nothing happens when that peer has no loaded
        /// instance for containerId, when the name has no item prefab, or when the object has no
        /// Container; otherwise it adds one unit under the checks below.
        /// </summary>
        public static void RPC_DuplicateContainerItem(long sender, ZDOID containerId, string itemName)
        {
            GameObject containerObj = ZNetScene.instance.FindInstance(containerId);
            GameObject itemPrefab = ObjectDB.instance.GetItemPrefab(itemName);

            if (containerObj != null && itemPrefab != null && containerObj.TryGetComponent(out Container container))
            {
                // Only an item already in the chest, and only if there's space for a new one.
                Inventory inventory = container.GetInventory();
                if (inventory.GetItem(itemName) != null && inventory.CanAddItem(itemPrefab))
                    inventory.AddItem(itemPrefab, 1);
            }
        }

        private Container FindClosestContainer()
        {
            List<Container> validContainers = new();
            // The sphere is centred on the ward piece and limited to the pieces layer; a chest
            // with several colliders may be added more than once, which does not affect picking
            // the nearest one.
            Collider[] colliders = Physics.OverlapSphere(this.ActivePrivateArea.m_piece.transform.position, Attributes.AttributeCorruption.MaxDistanceBetweenWardAndChest.Value, Cache.LayerMaskPieces);
            foreach (Collider collider in colliders)
            {
                GameObject colliderObject = collider.gameObject;
                if (colliderObject != null)
                {
                    Container c = colliderObject.GetComponentInParent<Container>();
                    if (c != null)
                        validContainers.Add(c);
                }
            }

            if (validContainers.Count > 0)
            {
                // Sorted by the distance from each container's transform to the ward piece; for
                // chests 1.5 and 2.8 m away, the 1.5 m one is returned.
                if (validContainers.Count > 1)
                    validContainers.Sort((a, b) => Vector3.Distance(a.transform.position, this.ActivePrivateArea.m_piece.transform.position).CompareTo(Vector3.Distance(b.transform.position, this.ActivePrivateArea.m_piece.transform.position)));

                return validContainers[0];
            }
            return null;
        }

        /// <summary>
        /// Applies the same conditions as IsActivePrivateAreaStillValid, so a freshly found ward
        /// stays valid until something changes. Of several overlapping wards, the one whose
        /// transform is nearest the owner wins; the result is null when the owner is inside none.
        /// </summary>
        private PrivateArea FindClosestPrivateArea()
        {
            List<PrivateArea> validPrivateAreas = new();

            // Find the private areas the owner is inside (disabled ones don't count).
            foreach (PrivateArea p in PrivateArea.m_allAreas)
            {
                if (p.m_piece != null
                    && p.IsEnabled()
                    && p.m_ownerFaction == Character.Faction.Players
                    && p.IsInside(this.Owner.transform.position, 0)
                )
                    validPrivateAreas.Add(p);
            }

            if (validPrivateAreas.Count > 0)
            {
                if (validPrivateAreas.Count > 1)
                    validPrivateAreas.Sort((a, b) => Vector3.Distance(a.transform.position, this.Owner.transform.position).CompareTo(Vector3.Distance(b.transform.position, this.Owner.transform.position)));

                return validPrivateAreas[0];
            }
            return null;
        }

        /// <summary>
        /// Returns false when no ward is set, so Update's reset path also runs harmlessly before
        /// the first ward is found.
        /// </summary>
        private bool IsActivePrivateAreaStillValid()
        {
            if (this.ActivePrivateArea != null
                && this.ActivePrivateArea.m_piece != null
                && this.ActivePrivateArea.IsEnabled()
                && this.ActivePrivateArea.m_ownerFaction == Character.Faction.Players
                && this.ActivePrivateArea.IsInside(this.Owner.transform.position, 0)
            )
                return true;

            return false;
        }

        /// <summary>
        /// ActivePrivateArea only changes during scans, so the bonus can lag the owner's movement
        /// by up to two seconds.
        /// </summary>
        public int GetBonusComfortLevel()
        {
            return this.ActivePrivateArea != null ? Attributes.AttributeCorruption.BonusComfortLevel.Value : 0;
        }
    }
}
