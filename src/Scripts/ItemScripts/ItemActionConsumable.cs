using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ObjectLogic))]
public class ItemActionConsumable : ItemActionBase
{
    /// <summary>
    /// Stores reference to self script component
    /// </summary>
    private ObjectLogic objectLogic;
    
    /// <summary>
    /// Reference to particles that should be played when consumable is used up.
    /// </summary>
    [SerializeField] ParticleSystem useParticles;

    /// <summary>
    /// How much the health of the user should be increased when used. In case of negative number, it kills the actor.
    /// </summary>
    [SerializeField] int healthChangeAmount;

    /// <summary>
    /// ObjectLogic is always present because of RequireComponent, so this lookup finds a component.
    /// </summary>
    void Awake()
    {
        objectLogic = GetComponent<ObjectLogic>();
    }
    
    /// <summary>
    /// Performs the health increase if the actor is not at max hp already and destroys the object if so, which doesn't disappear if used without actor.
    /// </summary>
    public override void PerformAction(GameObject character)
    {
        // No cooldown is started here. The object is destroyed once it is used, and a failed
        // attempt leaves it usable.
        if (canBeUsed)
        {
            CharacterLogic characterLogic = character.GetComponent<CharacterLogic>();

            // At full health nothing happens and the item stays in hand. With a negative amount,
            // the character must still be below max health.
            if (characterLogic.currentHealth < characterLogic.maxHealth)
            {
                //Drop consumable from hand
                characterLogic.DropItem();
                
                //Increase actors health
                characterLogic.ChangeHealth(healthChangeAmount);

                //Remove all visible parts of item
                objectLogic.SetRendering(false, true, false, true, true);
                
                //Play particles
                objectLogic.PlayPauseParticleSystems(true, true);
                
                //Remove all interaction parts
                objectLogic.SetCollision(false, true, true);
                
                //Destroy object when particles reach end lifetime, which means it's also out of sight and won't reappear when it shouldn't
                StartCoroutine(DestroyAfterDelay());
            }
        }
    }

    /// <summary>
    /// Destroys this gameobject including children after the max duration of particles in the gameobject has elapsed.
    /// </summary>
    IEnumerator DestroyAfterDelay()
    {
        // The wait covers the longest particle lifetime, so the particles finish playing before
        // the object goes. A result of 0 destroys the object after a zero-second wait.
        yield return new WaitForSeconds(GetMaxParticleLifetime());
        
        //Remove child objects from self to not destroy them, ie. when particles are attached to a child
        foreach (ObjectLogic childObjectLogic in objectLogic.childObjectLogics)
        {
            // Destroy removes the whole hierarchy, so child ObjectLogics are unparented first to
            // keep them alive.
            childObjectLogic.SetParentEmpty();
        }
        
        Destroy(gameObject);
    }

    /// <summary>
    /// Goes through all lifetime options of main lifetime setting and other particle systems, including comparing the maximum keyframe values for curve line options
    /// </summary>
    float GetMaxParticleLifetime()
    {
        // Starting at 0 means negative or all-zero lifetimes give a delay of 0. The list always
        // holds at least the three constants, so it is never empty.
        float maxLifetime = 0f;
        
        //Get all three maxima for the different lifetime options of the main particle lifetime setting
        List<float> allMaxValues = new List<float>
        {
            useParticles.main.startLifetime.constant, useParticles.main.startLifetime.constantMin,
            useParticles.main.startLifetime.constantMax
        };

        //Then compare top and bottom keyframes if other options are chosen
        if (useParticles.main.startLifetime.curve != null)
        {
            foreach (Keyframe keyframe in useParticles.main.startLifetime.curve.keys)
            {
                // Curve keys are scaled by curveMultiplier. For example, a key of 2 with a
                // multiplier of 1.5 counts as 3 seconds.
                allMaxValues.Add(keyframe.value * useParticles.main.startLifetime.curveMultiplier);
            }
        }

        if (useParticles.main.startLifetime.curveMin != null)
        {
            foreach (Keyframe keyframe in useParticles.main.startLifetime.curveMin.keys)
            {
                allMaxValues.Add(keyframe.value * useParticles.main.startLifetime.curveMultiplier);
            }
        }
        
        if (useParticles.main.startLifetime.curveMax != null)
        {
            foreach (Keyframe keyframe in useParticles.main.startLifetime.curveMax.keys)
            {
                allMaxValues.Add(keyframe.value * useParticles.main.startLifetime.curveMultiplier);
            }
        }

        //Final max value comparison
        foreach (float maxValue in allMaxValues)
        {
            if (maxValue > maxLifetime)
            {
                maxLifetime = maxValue;
            }
        }

        return maxLifetime;
    }
}
