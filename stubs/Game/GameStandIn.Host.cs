// Stand-in for what the game shows and does on a player's input, for the host's commands: the player's
// state as one block of lines, the nearest object of a kind, a creature's (or an unseen) hit, a spawn.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public static partial class GameStandIn
{
    private static string F(float value) => value.ToString("0.#", CultureInfo.InvariantCulture);

    /// <summary>Health, stamina, eitr, position, skills, status effects, inventory and equipment, nearby characters, objects and effects.</summary>
    public static string Describe(Player player)
    {
        var text = new StringBuilder();
        Vector3 p = player.transform.position;
        text.AppendLine($"player {player.GetPlayerName()}: health {F(player.GetHealth())}/{F(player.GetMaxHealth())} stamina {F(player.GetStamina())}/{F(player.GetMaxStamina())} eitr {F(player.GetEitr())}/{F(player.GetMaxEitr())} position ({F(p.x)}, {F(p.y)}, {F(p.z)}){(player.IsDead() ? " dead" : "")}");
        text.AppendLine($"carry weight {F(player.GetMaxCarryWeight())} speed {F(player.GetSpeed())} body armor {F(player.GetBodyArmor())} animation speed {(player.m_animator != null ? player.m_animator.speed : 1f).ToString("0.###", CultureInfo.InvariantCulture)}");
        text.AppendLine("skills: " + string.Join(", ", player.GetSkills().m_skillData.Values.Where(s => s.m_level > 0f || s.m_accumulator > 0f).Select(s => $"{Localization.instance.Localize("$skill_" + s.m_info.m_skill.ToString().ToLower())} {s.m_level.ToString("0.##", CultureInfo.InvariantCulture)}{(s.m_accumulator > 0f ? " +" + s.m_accumulator.ToString("0.####", CultureInfo.InvariantCulture) : "")}")));
        text.AppendLine("status effects: " + string.Join(", ", player.GetSEMan().m_statusEffects.Select(s => s.name + (s.m_ttl > 0f ? $" {F(s.GetRemaningTime())}s" : ""))));
        text.AppendLine("inventory: " + string.Join(", ", player.GetInventory().GetAllItems().Select(i => $"{i.m_dropPrefab?.name ?? i.m_shared.m_name} x{i.m_stack}{(i.m_equipped ? " (equipped)" : "")}")));
        text.AppendLine("nearby: " + string.Join(", ", Character.GetAllCharacters().Where(c => c != player && Vector3.Distance(c.transform.position, p) < 100f).Select(c => $"{c.name} ({c.GetFaction()}{(c.IsTamed() ? ", tamed" : "")}) health {F(c.GetHealth())}/{F(c.GetMaxHealth())} at {F(Vector3.Distance(c.transform.position, p))}m{(c.transform.position.y > 0.1f ? $" height {F(c.transform.position.y)}m" : "")}{((c.GetBaseAI() as MonsterAI)?.GetFollowTarget() == player.gameObject ? " following" : "")}{(c.GetBaseAI() is MonsterAI ai && ai.GetTargetCreature() != null ? " fighting " + ai.GetTargetCreature().name : "")}{(c.IsDead() ? " dead" : "")}{string.Concat(c.GetSEMan().m_statusEffects.Select(s => " " + s.name))}")));
        foreach (Ship ship in Object.FindObjectsOfType<Ship>().Where(s => s.m_players.Contains(player))) text.AppendLine($"aboard {ship.name}: sail {ship.m_speed} force {ship.GetSailForce(ship.GetSailSize(), Time.fixedDeltaTime).magnitude.ToString("0.###", CultureInfo.InvariantCulture)}");
        foreach (Container chest in Object.FindObjectsOfType<Container>().Where(c => Vector3.Distance(c.transform.position, p) < 30f)) text.AppendLine($"{chest.name}: " + string.Join(", ", chest.GetInventory().GetAllItems().Select(i => $"{i.m_dropPrefab?.name ?? i.m_shared.m_name} x{i.m_stack}")));
        text.AppendLine("objects: " + string.Join(", ", Object.FindObjectsOfType<MonoBehaviour>().Where(b => (b is IDestructible || b is ItemDrop) && !(b is Character) && Vector3.Distance(b.transform.position, p) < 30f).Select(b => b.gameObject.name).GroupBy(n => n).Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key)));
        text.AppendLine("effects: " + string.Join(", ", Object.FindObjectsOfType<GameObject>().Where(g => (g.name.StartsWith("vfx_") || g.GetComponent<Projectile>() != null) && Vector3.Distance(g.transform.position, p) < 30f).GroupBy(g => g.name).Select(g => g.Key + (g.Count() > 1 ? " x" + g.Count() : ""))));
        text.AppendLine("sounds: " + string.Join(", ", Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying && Vector3.Distance(a.transform.position, p) < 50f).Select(a => a.gameObject.name + " " + a.clip.name).Distinct()));
        return text.ToString().TrimEnd();
    }

    /// <summary>The last messages the message hud showed.</summary>
    public static IEnumerable<string> LastMessages() => MessageHud.instance != null ? MessageHud.instance.m_lastMessages : Enumerable.Empty<string>();

    /// <summary>The nearest active component of a kind, or null.</summary>
    public static T Nearest<T>(Vector3 point) where T : Component =>
        Object.FindObjectsOfType<T>().OrderBy(c => Vector3.Distance(c.transform.position, point)).FirstOrDefault();

    /// <summary>The nearest creature (not another player), or an unseen attacker when none is near, hits the player.</summary>
    public static void Hit(Player player, float damage, string type)
    {
        Character attacker = Character.GetAllCharacters().Where(c => !c.IsPlayer() && !c.IsDead())
            .OrderBy(c => Vector3.Distance(c.transform.position, player.transform.position)).FirstOrDefault();
        var hit = new HitData { m_point = player.transform.position, m_dir = attacker != null ? (player.transform.position - attacker.transform.position).normalized : -player.transform.forward, m_blockable = true, m_dodgeable = true };
        var field = typeof(HitData.DamageTypes).GetField("m_" + type.ToLowerInvariant());
        if (field == null)
        {
            System.Console.WriteLine("unknown damage type: " + type);
            return;
        }
        object damages = hit.m_damage;
        field.SetValue(damages, damage);
        hit.m_damage = (HitData.DamageTypes)damages;
        if (attacker != null)
        {
            hit.SetAttacker(attacker);
        }
        player.Damage(hit);
    }

    /// <summary>Spawns a prefab of the scene that far in front of the player.</summary>
    public static GameObject Spawn(Player player, string prefabName, float distance)
    {
        GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
        if (prefab == null)
        {
            return null;
        }
        Vector3 position = player.transform.position + player.transform.forward * distance;
        return Object.Instantiate(prefab, position, Quaternion.identity);
    }
}
