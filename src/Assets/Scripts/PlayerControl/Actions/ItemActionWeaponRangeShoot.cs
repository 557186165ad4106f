/*
 * Fires one shot from a ranged weapon. PerformAction takes projectiles of the configured type from
 * PoolingLogic's queue, or instantiates new ones when the queue runs out, then places, aims and
 * launches each one with random spread and speed. Each launched projectile gets the next
 * projectile sorting order, which is recorded in PoolingLogic's array so the slot can be cleared
 * when the projectile is reused. Each is also told to ignore its sibling projectiles and the
 * weapon. Awake must run first, to fetch ObjectLogic and derive the trail fade time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ObjectLogic))]
public class ItemActionWeaponRangeShoot : ItemActionBase
{
    [SerializeField]
    private PoolingLogic.ProjectileTypes projectileType = PoolingLogic.ProjectileTypes.Bullet;
    [SerializeField]
    private int projectileAmount = 1;
    [SerializeField]
    private int projectileDamage = 1;
    [SerializeField]
    private float projectileSpeed = 1;
    [SerializeField]
    private float projectileSpeedVariationFactor = 0.05f;
    [SerializeField]
    private float projectileMaxTravelTime = -1;
    [SerializeField]
    private Transform projectileOriginPosition;
    [SerializeField]
    public CharacterAI.RangeWeaponPreferedDistances preferedAIDistance;
    [SerializeField]
    private float projectileSpreadDegrees;

    private ObjectLogic objectLogic;

    /// <summary>
    /// Speed at which the trail time reaches its minimum; for faster weapons Awake only logs a
    /// warning.
    /// </summary>
    private const float maxProjectileSpeed = 40;
    private const float minTrailDissapearTime = 0.05f;
    private const float maxTrailDissapearTime = 0.3f;
    private float trailDisappearTime = -1;

    private void Awake()
    {
        objectLogic = GetComponent<ObjectLogic>();
        if (projectileSpeed > maxProjectileSpeed)
        {
            Debug.Log("<color=#FFAA00FF>Weapon with higher than allowed projectile speed.</color>");
        }
        // Linear map from speed to trail time: 0.3 - speed / (40 / 0.25), which is 0.3 -
        // speed/160. Speed 1 gives 0.29375 and speed 40 gives 0.05, so faster projectiles leave
        // shorter trails; speeds above 40 continue the line below 0.05.
        trailDisappearTime = maxTrailDissapearTime - projectileSpeed/ (maxProjectileSpeed / (maxTrailDissapearTime - minTrailDissapearTime));

    }
    public override void PerformAction(GameObject character)
    {
        if(!canBeUsed)
        {
            return;
        }

        // Sized to projectileAmount; the loop below fills every slot before the launch pass reads
        // it.
        GameObject[] projectileInstances = new GameObject[projectileAmount];
        Queue<GameObject> projectileTypeQueue = null;
        GameObject projectilePrefab = null;

        switch (projectileType)
        {
            case PoolingLogic.ProjectileTypes.Arrow:
                projectileTypeQueue = PoolingLogic.instance.queueArrow;
                projectilePrefab = PoolingLogic.instance.arrowPrefab;
                break;
            case PoolingLogic.ProjectileTypes.Bullet:
                projectileTypeQueue = PoolingLogic.instance.queueBullet;
                projectilePrefab = PoolingLogic.instance.bulletPrefab;
                break;
            case PoolingLogic.ProjectileTypes.Pellet:
                projectileTypeQueue = PoolingLogic.instance.queuePellet;
                projectilePrefab = PoolingLogic.instance.pelletPrefab;
                break;
            // An unknown type logs and returns before any projectile is taken or the cooldown is
            // started.
            default:
                Debug.Log("<color=#FFAA00FF>Invalid ProjectileType set for a projectile.</color>");
                return;
        }


        for (int i = 0; i < projectileAmount; i++)
        {
            if (projectileTypeQueue.Count > 0)
            {
                // A reused projectile still occupies its old slot in the sorting-order array;
                // clearing that slot first means it no longer points at this object once the
                // object gets a new order below.
                projectileInstances[i] = projectileTypeQueue.Dequeue();
                ProjectileLogic newProjectileLogic = projectileInstances[i].GetComponent<ProjectileLogic>();
                PoolingLogic.instance.allProjectilesBySortingOrder[newProjectileLogic.lastSetSortingOrder - PoolingLogic.instance.arrayFirstOrderInLayerNumber] = null;
                newProjectileLogic.ResetState();
            }
            else
            {
                // The pool is empty, so a new instance is made, named with its type's running
                // counter, detached through SetParentEmpty and given its type's queue.
                projectileInstances[i] = Instantiate(projectilePrefab, Vector3.zero, Quaternion.identity);

                switch (projectileType)
                {
                    case PoolingLogic.ProjectileTypes.Arrow:
                        projectileInstances[i].name = projectileType.ToString() + PoolingLogic.instance.nextArrowIndex;
                        PoolingLogic.instance.nextArrowIndex++;
                        break;
                    case PoolingLogic.ProjectileTypes.Bullet:
                        projectileInstances[i].name = projectileType.ToString() + PoolingLogic.instance.nextBulletIndex;
                        PoolingLogic.instance.nextBulletIndex++;
                        break;
                    case PoolingLogic.ProjectileTypes.Pellet:
                        projectileInstances[i].name = projectileType.ToString() + PoolingLogic.instance.nextPelletIndex;
                        PoolingLogic.instance.nextPelletIndex++;
                        break;
                    default:
                        Debug.Log("<color=#FFAA00FF>Invalid ProjectileType set for a projectile.</color>");
                        return;
                }

                projectileInstances[i].GetComponent<ObjectLogic>().SetParentEmpty();
                projectileInstances[i].GetComponent<ProjectileLogic>().projectileTypeQueue = projectileTypeQueue;
            }
        }

        // This launch pass runs only after all instances exist, so each one can be told to ignore
        // every other projectile of the same shot.
        foreach (GameObject projectileInstance in projectileInstances)
        {
            ObjectLogic projectileObjectLogic = projectileInstance.GetComponent<ObjectLogic>();
            ProjectileLogic projectileLogic = projectileInstance.GetComponent<ProjectileLogic>();

            projectileObjectLogic.hitDamage = projectileDamage;
            projectileObjectLogic.lastHolder = objectLogic.lastHolder;
            projectileInstance.transform.position = projectileOriginPosition.position;

            // Random angle around the z axis, uniform within half the spread on either side; a
            // spread of 10 degrees gives -5 to +5.
            Quaternion spreadRotation = Quaternion.identity * Quaternion.Euler(
                0, 
                0, 
                Random.Range(-projectileSpreadDegrees * 0.5f, projectileSpreadDegrees * 0.5f));
            
            // The weapon's right direction is turned by the spread and scaled by speed and a
            // random factor; speed 1 with variation 0.05 gives 0.95 to 1.05.
            projectileInstance.GetComponent<Rigidbody2D>().velocity = 
                spreadRotation * transform.right * projectileSpeed 
                *(1+ Random.Range(-projectileSpeedVariationFactor, projectileSpeedVariationFactor));
            projectileInstance.transform.rotation = transform.rotation *spreadRotation;

            // At 32766 or above, ReorderProjectiles runs before the increment; without it the
            // orders would pass 32767, the top of the 16-bit range that Unity sorting orders use.
            if(PoolingLogic.instance.lastProjectileSortingLayerOrder >= 32766)
            {
                PoolingLogic.instance.ReorderProjectiles();
            }
            PoolingLogic.instance.lastProjectileSortingLayerOrder++;
            projectileObjectLogic.SetSortingOrder(PoolingLogic.instance.lastProjectileSortingLayerOrder);
            // The array is indexed by sorting order minus arrayFirstOrderInLayerNumber.
            // lastSetSortingOrder keeps the same order, so the reuse branch above can find and
            // clear this slot.
            PoolingLogic.instance.allProjectilesBySortingOrder[PoolingLogic.instance.lastProjectileSortingLayerOrder - PoolingLogic.instance.arrayFirstOrderInLayerNumber] = projectileObjectLogic;
            projectileLogic.lastSetSortingOrder = PoolingLogic.instance.lastProjectileSortingLayerOrder;
            // The argument is a difference (shooter plane minus projectile plane), so the
            // projectile moves onto the weapon's plane from whatever plane it was left on.
            projectileObjectLogic.TryChangePlane(objectLogic.currentPlaneIndex-projectileObjectLogic.currentPlaneIndex, false);
            projectileLogic.ResetTrailRenderer(trailDisappearTime);
            // The loop includes the projectile itself, so every pair within the shot is covered.
            foreach (GameObject projectile in projectileInstances)
            {
                projectileLogic.TempIgnoreCollider(projectile);
            }
            projectileLogic.TempIgnoreCollider(gameObject);
            projectileLogic.emissionObject = gameObject;

            // Only a positive travel time starts the limit coroutine; with the default of -1, the
            // projectile launches without one.
            if(projectileMaxTravelTime > 0)
            {
                projectileLogic.maxTravelTime = projectileMaxTravelTime;
                projectileLogic.maxTravelTimeCoroutine = projectileLogic.StartCoroutine(projectileLogic.StartTravelTimeCooldown());
            }
        }

        // Started on every shot that passes the type check, even when projectileAmount is 0.
        StartCoroutine(StartCanBeUsedCooldown());
    }


}
