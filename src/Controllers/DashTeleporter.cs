/*
 * Short-lived helpers that place, move or time out spawned effects, and a steering component for
 * homing projectiles. Each component is added to a GameObject and set up through a public call.
 * Its Update then drives the effect frame by frame and, once the work is done, either removes the
 * component or hands the effect to Helper. Torpedo rewrites the velocity of a Projectile on the
 * same GameObject.
 */
namespace NorseDemigods.Controllers;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DashTeleporter : MonoBehaviour
{
    private Vector3 teleportPoint;
    /// <summary>
    /// Does its whole job on its first Update: it snaps the object to the stored point, hands it to
    /// Helper.DestroyFx and removes this component, so StartDashEffect has to be called in the same
    /// frame the component is added.
    /// </summary>
    private void Update()
    {
        gameObject.transform.position = teleportPoint;
        Helper.DestroyFx(gameObject, true, false);
        Destroy(this);
    }

    public void StartDashEffect(Vector3 teleportPoint)
    {
        this.teleportPoint = teleportPoint;
    }
}

public class FxTimedDestroyer : MonoBehaviour
{
    public float TimeOut;

    private float lifeTime;

    private void Update()
    {
        if (!gameObject.activeSelf)
            return;

        lifeTime += Time.deltaTime;
        if (lifeTime >= TimeOut)
            Helper.DestroyGameObject(gameObject);
    }
}

public class FxPointerTrail : MonoBehaviour
{
    private GameObject effect;

    private Vector3 direction;
    private Vector3 spawnPoint;

    private float distanceToTravel;
    private float timeToTravel;
    private float lifeTimer;


    public void CreateEffect(GameObject prefab, Vector3 target, Vector3 origin,
        float distanceToTravel, float timeToTravel)
    {
        this.distanceToTravel = distanceToTravel;
        this.timeToTravel = timeToTravel;
        lifeTimer = timeToTravel;

        direction = (target - origin).normalized;
        // Starts the effect behind origin by 70% of the travel distance, so it passes through
        // origin and ends 30% beyond it. Example: distance 10 and time 0.5 give a start 7 units
        // behind origin, a speed of 20 per second and an end 3 units past origin.
        spawnPoint = origin - direction * distanceToTravel * 0.7f;
        effect = Helper.SpawnGameObject(prefab, spawnPoint, Quaternion.identity);
    }

    private void Update()
    {
        if (effect != null)
        {
            var speed = distanceToTravel / timeToTravel;
            effect.transform.position += direction * speed * Time.deltaTime;

            lifeTimer -= Time.deltaTime;
            if (lifeTimer <= 0f)
                Helper.DestroyFx(effect, true, false);
        }
        else
        {
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        Helper.DestroyFx(effect, true, false);
    }
}

public class Torpedo : MonoBehaviour
{
    private const float LookForTargetsPeriod = 0.1f;

    private Character owner;
    private Character target;
    private Projectile projectile;
    private bool orderByAsc;
    private float targetSeekRadius;
    private float rotationSpeed;

    private float updateTimer;

    public void Setup(Character owner, Vector3 initialDirection, float targetSeekRadius, float rotationSpeed,
        float speed, float delay, bool orderByAsc = false, Character target = null)
    {
        this.owner = owner;
        this.targetSeekRadius = targetSeekRadius;
        this.rotationSpeed = rotationSpeed;
        this.orderByAsc = orderByAsc;
        this.target = target;

        updateTimer = delay;

        projectile = GetComponent<Projectile>();
        projectile.m_vel = initialDirection * speed;
    }

    private void Update()
    {
        if (owner == null)
            return;

        updateTimer -= Time.deltaTime;
        if (updateTimer <= 0f)
        {
            // While no target is held, a search runs every LookForTargetsPeriod seconds after the
            // initial delay; a chosen target is kept until it becomes null.
            if (target == null)
            {
                var characters = new List<Character>();
                Character.GetCharactersInRange(transform.position, targetSeekRadius, characters);
                // With orderByAsc the nearest characters are tried first, otherwise the farthest;
                // the first enemy of owner with no environment hit between it and its centre point
                // wins.
                if (orderByAsc)
                    characters = characters.OrderBy(x => Vector3.Distance(x.transform.position, transform.position))
                        .ToList();
                else
                    characters = characters
                        .OrderByDescending(x => Vector3.Distance(x.transform.position, transform.position)).ToList();

                foreach (var character in characters)
                {
                    if (!Helper.AreCharactersEnemies(owner, character))
                        continue;

                    if (Physics.Raycast(transform.position, (character.GetCenterPoint() - transform.position).normalized,
                            out _, Vector3.Distance(transform.position, character.GetCenterPoint()),
                            Cache.LayerMaskEnvironment))
                        continue;

                    target = character;
                    break;
                }
            }

            updateTimer += LookForTargetsPeriod;
        }

        if (target != null)
        {
            // Turns the velocity toward the target by at most rotationSpeed times the step, in
            // radians, with no change in magnitude, so the speed from Setup is kept.
            projectile.m_vel = Vector3.RotateTowards(projectile.m_vel,
                (target.GetCenterPoint() - transform.position).normalized * projectile.m_vel.magnitude,
                rotationSpeed * Time.deltaTime, 0f);
        }
    }
}
