using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ensures the GetComponent&lt;ParticleSystem&gt; in Awake finds a component.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class EffectBloodParticleSystem : MonoBehaviour
{
    /// <summary>
    /// The prefab used when instantiating blood objects.
    /// </summary>
    private static GameObject bloodObjectPrefab;
    /// <summary>
    /// Cached reference to the particle system to improve performance of the collision handling.
    /// </summary>
    private ParticleSystem particleSystem;

    /// <summary>
    /// The unadjusted colour that has been applied to the particle system, prior to the saturation value adjustment.
    /// </summary>
    public Color unadjustedColour { private get; set; }
    /// <summary>
    /// The plane index of the bloodpool that is supposed to be spawned on collision.
    /// </summary>
    public int bloodTargetPlaneIndex { private get; set; }
    /// <summary>
    /// The scale factor that has been applied to the particle system and therefore needs to be adjusted for the spawned bloodobjects.
    /// </summary>
    public float bloodObjectScaleFactor { private get; set; }

    /// <summary>
    /// The path to the prefab that the bloodobjects are being spawned from on collision.
    /// </summary>
    private static string bloodObjectPrefabPath = "Prefabs/Effect/Blood/Effect_Blood_Object";

    private void Awake()
    {
        particleSystem = GetComponent<ParticleSystem>();
        // The prefab is static, so it is loaded once and shared by every instance.
        if (bloodObjectPrefab == null)
            bloodObjectPrefab = (GameObject)Resources.Load(bloodObjectPrefabPath);
    }

    /// <summary>
    /// Collision check between the blood particle system and the ground indicating we want to spawn a blood object, leading to the bloodpool within it.
    /// </summary>
    /// <param name="other">Collider gameobject that the particle system is colliding with.</param>
    private void OnParticleCollision(GameObject other)
    {
        List<ParticleCollisionEvent> particles = new List<ParticleCollisionEvent>();

        // Only the first aliveParticlesCount entries of the list are filled for this collider.
        int aliveParticlesCount = particleSystem.GetCollisionEvents(other, particles);

        for (int i = 0; i < aliveParticlesCount; i++)
        {
            GameObject bloodObjectInstance;
            ObjectLogic bloodObjectInstanceLogic;


            // When the pool is at its cap, the oldest blood object is reused and moved. It is
            // enqueued again at the end, so the queue does not grow.
            if (PoolingLogic.instance.bloodObjects.Count >= PoolingLogic.maxBloodObjectAmount)
            {
                bloodObjectInstance = PoolingLogic.instance.bloodObjects.Dequeue();
                bloodObjectInstanceLogic = bloodObjectInstance.GetComponent<ObjectLogic>();
                bloodObjectInstance.transform.position = new Vector3(particles[i].intersection.x, particles[i].intersection.y, 0f);
            }
            else
            {
                bloodObjectInstance = Object.Instantiate(bloodObjectPrefab, new Vector3(particles[i].intersection.x, particles[i].intersection.y, 0f), Quaternion.identity);
                // The count is read before this object is enqueued, so names start at
                // BloodObject0.
                bloodObjectInstance.name = "BloodObject" + PoolingLogic.instance.bloodObjects.Count;
                bloodObjectInstanceLogic = bloodObjectInstance.GetComponent<ObjectLogic>();
                bloodObjectInstanceLogic.SetParentEmpty();
            }


            // sortingOrder cannot exceed 32767, so the orders are compacted before the counter
            // passes it. Each new object gets a higher order and draws above earlier blood.
            if (PoolingLogic.instance.lastBloodObjectSortingLayerOrder >= 32766)
                PoolingLogic.instance.ReorderBloodObjects();
            PoolingLogic.instance.lastBloodObjectSortingLayerOrder++;
            bloodObjectInstance.GetComponent<SpriteRenderer>().sortingOrder = PoolingLogic.instance.lastBloodObjectSortingLayerOrder;


            //Enforce the plane preferences for blood on the bloodpool object, instantiate it and colour it
            bloodObjectInstanceLogic.TryChangePlane(-bloodObjectInstanceLogic.currentPlaneIndex, false);
            bloodObjectInstanceLogic.ColourSkin(this.unadjustedColour, true);
            bloodObjectInstanceLogic.TryChangePlane(bloodTargetPlaneIndex, false);
            //Scale the bloodpool according to how bloody the particle was. 
            ParticleSystem.MainModule particleSystemMain = GetComponent<ParticleSystem>().main;
            // Example: startSize 0.5 and scale factor 2 give scale (1, 1, 1). Z always stays 1.
            bloodObjectInstance.transform.localScale = new Vector3(particleSystemMain.startSize.constant * bloodObjectScaleFactor, particleSystemMain.startSize.constant * bloodObjectScaleFactor, 1);



            PoolingLogic.instance.bloodObjects.Enqueue(bloodObjectInstance);
        }

        //Stop the particle system that collided and disable it, put it up for recycling
        particleSystem.Stop();
        // Each collision callback retires the whole system: after all events are handled, it is
        // stopped, queued for reuse and deactivated.
        PoolingLogic.instance.bloodParticleSystems.Enqueue(this.gameObject);
        this.gameObject.SetActive(false);
    }
}
