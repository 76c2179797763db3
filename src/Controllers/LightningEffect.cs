/*
 * Spawns several lightning effects on a host and builds the lightning prefabs they come from.
 * CreatePrefabs clones the game's lightning effect into three cached variants, removes their light
 * and narrows their sparks. CreateLightningEffects spawns count copies of the given prefab as
 * children and keeps them in a list. Stop hands each copy to Helper.DestroyFx and then removes the
 * component. A positive duration makes Update call Stop once it elapses.
 */
namespace NorseDemigods.Controllers;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

public class LightningEffect : MonoBehaviour
{
    private GameObject fxLightningPrefab;
    private readonly List<GameObject> lightningEffects = new List<GameObject>();

    private float elapsedTime = 0;
    private float duration = 0;

    private void Update()
    {
        if (duration > 0)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= duration)
            {
                Stop();
            }
        }
    }

    public void CreateLightningEffects(GameObject fxLightningPrefab, int count, float duration = 0)
    {
        // With a null prefab only the cached prefabs are built; nothing is spawned.
        if (fxLightningPrefab == null)
        {
            CreatePrefabs();
            return;
        }

        this.fxLightningPrefab = fxLightningPrefab;
        this.duration = duration;
        gameObject.TryGetComponent(out Player player);

        // A count of 0 or less spawns nothing, leaving Stop with an empty list.
        for (var i = 0; i < count; ++i)
        {
            CreateLightningEffect(player);
        }
    }

    public void Stop()
    {
        foreach (var lightningEffect in lightningEffects)
        {
            Helper.DestroyFx(lightningEffect, true, false);
        }

        Destroy(this);
    }

    private GameObject CreateLightningEffect(Player player = null)
    {
        // Placed at half the player's height when the host has a Player component, otherwise at
        // the host's position; every copy gets the same point.
        var effect = Helper.SpawnGameObject(fxLightningPrefab,
            player != null ? player.transform.position + new Vector3(0, player.GetHeight() / 2f, 0) : gameObject.transform.position, Quaternion.identity);
        effect.transform.SetParent(gameObject.transform);
        lightningEffects.Add(effect);
        return effect;
    }


    public static void CreatePrefabs()
    {
        // The source prefab is fx_Lightning from ZNetScene when the scene exists, otherwise the
        // first start-effect prefab of the lightning status effect.
        var victharShockEffectPrefab = ZNetScene.instance != null
            ? ZNetScene.instance.GetPrefab("fx_Lightning")
            : ObjectDB.instance?.GetStatusEffect(SEMan.s_statusEffectLightning)?.m_startEffects
                ?.m_effectPrefabs?[0]?.m_prefab;

        if (Cache.FxLightningWithSoundOnline == null)
        {
            Cache.FxLightningWithSoundOnline =
                PrefabManager.Instance.CreateClonedPrefab("FxLightningWithSoundOnline", victharShockEffectPrefab);
            AlterLightningEffect(Cache.FxLightningWithSoundOnline, true);
        }

        if (Cache.FxLightningWithoutSoundOnline == null)
        {
            Cache.FxLightningWithoutSoundOnline =
                PrefabManager.Instance.CreateClonedPrefab("FxLightningWithoutSoundOnline", victharShockEffectPrefab);
            AlterLightningEffect(Cache.FxLightningWithoutSoundOnline, false);
        }

        if (Cache.FxLightningWithoutSoundOffline == null)
        {
            Cache.FxLightningWithoutSoundOffline =
                PrefabManager.Instance.CreateClonedPrefab("FxLightningWithoutSoundOffline", victharShockEffectPrefab);
            AlterLightningEffect(Cache.FxLightningWithoutSoundOffline, false);
            // The offline variant drops its ZNetView and ZSyncTransform and is left out of the
            // ZNetScene registration below.
            if (Cache.FxLightningWithoutSoundOffline.TryGetComponent(out ZNetView nview))
            {
                Destroy(nview);
            }

            if (Cache.FxLightningWithoutSoundOffline.TryGetComponent(out ZSyncTransform ztransform))
            {
                Destroy(ztransform);
            }
        }


        PrefabManager.Instance.RegisterToZNetScene(Cache.FxLightningWithSoundOnline);
        PrefabManager.Instance.RegisterToZNetScene(Cache.FxLightningWithoutSoundOnline);
    }

    private static void AlterLightningEffect(GameObject prefab, bool keepSoundEffect)
    {
        // Removes only the first child object with an AudioSource, while the light's object is
        // always removed.
        if (!keepSoundEffect)
            Helper.DestroyGameObject(prefab.transform.GetComponentInChildren<AudioSource>()?.gameObject);
        Helper.DestroyGameObject(prefab.transform.GetComponentInChildren<Light>()?.gameObject);

        var sparcs = prefab.transform.Find("Sparcs")?.GetComponent<ParticleSystem>();
        if (sparcs != null)
        {
            var sparcsShape = sparcs.shape;
            // Halves the Sparcs emitter shape on x and z and leaves y at 1, which narrows the
            // spark spread around the vertical axis.
            sparcsShape.scale = new Vector3(0.5f, 1, 0.5f);
        }
    }
}
