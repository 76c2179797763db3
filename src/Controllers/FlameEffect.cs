/*
 * Attaches a burning effect to an object and builds the flame prefabs it draws from. CreatePrefabs
 * clones the game's burning effect into four cached variants, strips their sound, light and
 * sparks, and fades the flames. CreateFlameEffect then spawns one of them as a child of the host.
 * A positive duration makes Update call Stop when it elapses; Stop and OnDestroy remove the flare
 * child and hand the flames child to Helper.DestroyFx.
 */
namespace NorseDemigods.Controllers;
using Jotunn.Managers;
using UnityEngine;

public class FlameEffect : MonoBehaviour
{
    public static readonly string[] flamesPossibleNames = { "flames (1)", "flames" };
    public static readonly string[] sparcsPossibleNames = { "sparcs (1)", "sparcs" };
    public static readonly string[] flarePossibleNames = { "flare" };

    private GameObject flameEffect;

    private float elapsedTime = 0;
    private float duration = 0;

    private void Update()
    {
        // A duration of 0, the default, never stops on its own.
        if (duration > 0)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= duration)
            {
                Stop();
            }
        }
    }

    public void CreateFlameEffect(GameObject fxFlamePrefab, float duration = 0)
    {
        // With a null prefab only the cached prefabs are built and nothing is spawned, so the call
        // has to be repeated with one of them.
        if (fxFlamePrefab == null)
        {
            CreatePrefabs();
            return;
        }

        this.duration = duration;
        gameObject.TryGetComponent(out Character character);


        // Spawned at half the character's height when the host is a Character, otherwise at the
        // host's position, and parented so it follows the host.
        flameEffect = Helper.SpawnGameObject(fxFlamePrefab,
            character != null ? character.transform.position + new Vector3(0, character!.GetHeight() / 2f, 0) : gameObject.transform.position, Quaternion.identity);
        flameEffect.transform.SetParent(gameObject.transform);
    }

    public void Stop()
    {
        if (flameEffect != null)
        {
            // Destroyed to erase the light.
            Helper.DestroyGameObject(Helper.FindChild(flameEffect, flarePossibleNames));
            Helper.DestroyFx(Helper.FindChild(flameEffect, flamesPossibleNames), true, true);
        }

        Destroy(this);
    }

    public void OnDestroy()
    {
        if (flameEffect != null)
        {
            // Destroyed to erase the light.
            Helper.DestroyGameObject(Helper.FindChild(flameEffect, flarePossibleNames));
            Helper.DestroyFx(Helper.FindChild(flameEffect, flamesPossibleNames), true, true);
        }
    }


    public static void CreatePrefabs()
    {
        // The source is the scene's vfx_Burning prefab when ZNetScene exists, otherwise the first
        // start-effect prefab of the burning status effect from ObjectDB.
        var burningEffectPrefab = ZNetScene.instance != null
            ? ZNetScene.instance.GetPrefab("vfx_Burning")
            : ObjectDB.instance?.GetStatusEffect(SEMan.s_statusEffectBurning)?.m_startEffects
                ?.m_effectPrefabs?[0]?.m_prefab;

        // Each variant is cloned once and kept in Cache; later calls reuse it.
        if (Cache.FxFlameOnline == null)
        {
            Cache.FxFlameOnline =
                PrefabManager.Instance.CreateClonedPrefab("FxFlameOnline", burningEffectPrefab);
            AlterFlameEffect(Cache.FxFlameOnline, 0.75f, false);
        }

        if (Cache.FxFlameWithSoundOnline == null)
        {
            Cache.FxFlameWithSoundOnline =
                PrefabManager.Instance.CreateClonedPrefab("FxFlameWithSoundOnline", burningEffectPrefab);
            AlterFlameEffect(Cache.FxFlameWithSoundOnline, 0.75f, true);
        }

        if (Cache.FxFlameTransparentOnline == null)
        {
            Cache.FxFlameTransparentOnline =
                PrefabManager.Instance.CreateClonedPrefab("FxFlameTransparentOnline", burningEffectPrefab);
            AlterFlameEffect(Cache.FxFlameTransparentOnline, 0.25f, false);
        }

        if (Cache.FxFlameTransparentOffline == null)
        {
            Cache.FxFlameTransparentOffline =
                PrefabManager.Instance.CreateClonedPrefab("FxFlameTransparentOffline", burningEffectPrefab);
            AlterFlameEffect(Cache.FxFlameTransparentOffline, 0.25f, false);
            // The offline variant loses its ZNetView and ZSyncTransform, and it is the only one
            // not registered with ZNetScene below.
            if (Cache.FxFlameTransparentOffline.TryGetComponent(out ZNetView nview))
            {
                Destroy(nview);
            }

            if (Cache.FxFlameTransparentOffline.TryGetComponent(out ZSyncTransform ztransform))
            {
                Destroy(ztransform);
            }
        }


        PrefabManager.Instance.RegisterToZNetScene(Cache.FxFlameOnline);
        PrefabManager.Instance.RegisterToZNetScene(Cache.FxFlameWithSoundOnline);
        PrefabManager.Instance.RegisterToZNetScene(Cache.FxFlameTransparentOnline);
    }

    private static void AlterFlameEffect(GameObject prefab, float alpha, bool keepSoundEffect)
    {
        if (!keepSoundEffect)
        {
            // Destroys each whole child object that holds an AudioSource, not only the component.
            foreach (var audioSource in prefab.transform.GetComponentsInChildren<AudioSource>())
            {
                Helper.DestroyGameObject(audioSource.gameObject);
            }
        }

        Helper.DestroyGameObject(prefab.transform.GetComponentInChildren<Light>()?.gameObject);
        Helper.DestroyGameObject(Helper.FindChild(prefab, sparcsPossibleNames));

        var flame = Helper.FindChild(prefab, flamesPossibleNames)?.GetComponent<ParticleSystem>();
        if (flame != null)
        {
            var flameMain = flame.main;
            // Sets the flames' start colour to white with the given alpha: 0.75 for the regular
            // variants and 0.25 for the transparent ones.
            flameMain.startColor = new Color(1f, 1f, 1f, alpha);
        }
    }
}
