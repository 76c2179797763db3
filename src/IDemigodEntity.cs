/*
 * Declares the contract for demigod-owned entities: identity properties, a per-frame Update, and
 * hooks for blocking, taking and dealing damage, kills, backstabs, other characters' deaths,
 * player spawn, death, teleport and disconnect, and destruction.
 */
using UnityEngine;

namespace NorseDemigods;

public interface IDemigodEntity
{
    Player Owner { get; set; }
    Demigod Demigod { get; set; }
    string ClassName { get; set; }
    string ConfigName { get; set; }
    string DisplayName { get; set; }

    string GetName();

    void Awake();

    void Update(float dt);

    void OnBlocking(HitData hit);
    void OnTakingDamage(HitData hit);

    void OnVictimDamage(Character victim, HitData hit);
    void OnVictimDeath(Vector3 victimPosition);
    void OnVictimBackstab(float damage);

    void OnCharacterDeath(string characterToken, Vector3 characterLastPosition);

    void OnPlayerSpawned();
    void OnPlayerDeath();
    void OnPlayerTeleporting();
    void OnPlayerDisconnecting();

    void OnDestroy();
}
