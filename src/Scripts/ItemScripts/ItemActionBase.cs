using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Base for item actions. Subclasses call StartCanBeUsedCooldown themselves when they override
/// PerformAction.
/// </summary>
public class ItemActionBase : MonoBehaviour
{
    /// <summary>
    /// Cooldown for how often the action can be used again.
    /// </summary>
    [SerializeField] protected float activationCooldown = 0.1f;

    /// <summary>
    /// Stores if the action can currently be used.
    /// </summary>
    protected bool canBeUsed = true;

    /// <summary>
    /// Activates the item action if available.
    /// </summary>
    public virtual void PerformAction(GameObject character)
    {
        // A negative activationCooldown never starts the cooldown, so the action never locks.
        if (canBeUsed && activationCooldown >= 0f)
        {
            StartCoroutine(StartCanBeUsedCooldown());
        }
    }
    
    /// <summary>
    /// Starts a cooldown for how often the action can be performed again.
    /// </summary>
    protected IEnumerator StartCanBeUsedCooldown()
    {
        // The lock holds for activationCooldown seconds (0.1 by default). Calls made during that
        // time are ignored.
        canBeUsed = false;
        yield return new WaitForSeconds(activationCooldown);
        canBeUsed = true;
    }
}
