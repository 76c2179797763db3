// Stand-in for the game's own classes (global namespace): type skeleton; members are added per caller in src/.

public partial class Character : UnityEngine.MonoBehaviour { public enum Faction { Players } }
public partial class Humanoid : Character { }
public partial class Player : Humanoid { }
public partial class HitData { public partial struct DamageTypes { } public partial struct DamageModifiers { } public enum DamageModifier { Normal } public enum DamageType { Damage } public partial struct DamageModPair { } }
public partial class ItemDrop : UnityEngine.MonoBehaviour { public partial class ItemData { public partial class SharedData { } public enum ItemType { None } } }
public partial class Attack { }
public partial class Skills : UnityEngine.MonoBehaviour { public enum SkillType { None } public partial class Skill { } public partial class SkillDef { } }
public partial class StatusEffect : UnityEngine.ScriptableObject { }
public partial class SE_Stats : StatusEffect { }
public partial class SE_Poison : StatusEffect { }
public partial class SE_Burning : StatusEffect { }
public partial class SE_Rested : SE_Stats { }
public partial class SEMan { }
public partial class MineRock5 : UnityEngine.MonoBehaviour { public partial class HitArea { } }
public partial class ZNetView : UnityEngine.MonoBehaviour { }
public partial struct ZDOID { }
public partial class ZDO { }
public partial class Projectile : UnityEngine.MonoBehaviour { }
public partial class TreeLog : UnityEngine.MonoBehaviour { }
public partial class TreeBase : UnityEngine.MonoBehaviour { }
public partial class ZRpc { }
public partial class ZSyncTransform : UnityEngine.MonoBehaviour { }
public partial class ZNetScene : UnityEngine.MonoBehaviour { }
public partial class ZNet : UnityEngine.MonoBehaviour { }
public partial class ZNetPeer { }
public partial class ZPackage { }
public partial class ZRoutedRpc { }
public partial class VisEquipment : UnityEngine.MonoBehaviour { }
public partial class Ship : UnityEngine.MonoBehaviour { }
public partial class Trader : UnityEngine.MonoBehaviour { public partial class TradeItem { } }
public partial class PlayerProfile { }
public partial class ObjectDB : UnityEngine.MonoBehaviour { }
public partial class Beehive : UnityEngine.MonoBehaviour { }
public partial class Vagon : UnityEngine.MonoBehaviour { }
public partial class Menu : UnityEngine.MonoBehaviour { }
public partial class Aoe : UnityEngine.MonoBehaviour { }
public partial class TextsDialog : UnityEngine.MonoBehaviour { public partial class TextInfo { } }
public partial class SpawnSystem : UnityEngine.MonoBehaviour { }
public partial class SpawnSystemList : UnityEngine.MonoBehaviour { }
public partial class BaseAI : UnityEngine.MonoBehaviour { }
public partial class MonsterAI : BaseAI { }
public partial class FejdStartup : UnityEngine.MonoBehaviour { }
public partial class DropOnDestroyed : UnityEngine.MonoBehaviour { }
public partial class CraftingStation : UnityEngine.MonoBehaviour { }
public partial class CharacterDrop : UnityEngine.MonoBehaviour { }
public partial class Tameable : UnityEngine.MonoBehaviour { }
public partial class Recipe : UnityEngine.ScriptableObject { }
public partial class PrivateArea : UnityEngine.MonoBehaviour { }
public partial class Pickable : UnityEngine.MonoBehaviour { }
public partial class LiquidVolume : UnityEngine.MonoBehaviour { }
public partial class Inventory { }
public partial class Fish : UnityEngine.MonoBehaviour { }
public partial class Container : UnityEngine.MonoBehaviour { }
public partial class CharacterAnimEvent : UnityEngine.MonoBehaviour { }
public partial class WearNTear : UnityEngine.MonoBehaviour { }
public partial struct Vector2i { }
public partial class Plant : UnityEngine.MonoBehaviour { }
public partial class Piece : UnityEngine.MonoBehaviour { public partial class Requirement { } }
public partial class ImpactEffect : UnityEngine.MonoBehaviour { }
public partial class Localization { }
public partial class EffectList { public partial class EffectData { } }
public partial class MessageHud : UnityEngine.MonoBehaviour { }
public partial class Tutorial : UnityEngine.MonoBehaviour { public partial class TutorialText { } }
public partial class Minimap : UnityEngine.MonoBehaviour { }
public partial class GameCamera : UnityEngine.MonoBehaviour { }
public partial class Hud : UnityEngine.MonoBehaviour { }
public partial class Game : UnityEngine.MonoBehaviour { }
public partial class Chat : UnityEngine.MonoBehaviour { }
public partial class Terminal : UnityEngine.MonoBehaviour { }
