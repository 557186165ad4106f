using UnityEngine;


[RequireComponent(typeof(ObjectLogic))]
public class ItemActionHatEquip : ItemActionBase
{
    /// <summary>
    /// Stores the point where the item should extend beyond and above, in this case not directly the top of the head.
    /// </summary>
    [SerializeField] public Transform topEndPosition;

    /// <summary>
    /// Stores the top of the head position foe objects that will fit hats and similar
    /// </summary>
    [SerializeField] public Transform headTopPosition;
    
    /// <summary>
    /// Equips (or Dis-equips itself) that it should be on, relying on the helper methods of the player character component.
    /// </summary>
    /// <param name="character"></param>
    public override void PerformAction(GameObject character)
    {
        // Skipped while the cooldown is active, so a repeated press cannot equip and unequip in
        // the same instant.
        if (canBeUsed)
        {
            CharacterLogic characterLogic = character.GetComponent<CharacterLogic>();
            // The hat is taken out of the hand before SwitchHat places it, so it is never held and
            // worn at once.
            characterLogic.DropItem();
            characterLogic.SwitchHat(gameObject);
            StartCoroutine(StartCanBeUsedCooldown());
        }
    }
}
