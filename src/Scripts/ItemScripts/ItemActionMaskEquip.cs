using UnityEngine;

[RequireComponent(typeof(ObjectLogic))]
public class ItemActionMaskEquip : ItemActionBase
{
    /// <summary>
    /// Stores the position of where the head-center of a character would be during default state. Should at least be in the art of the head.
    /// </summary>
    [SerializeField] public Transform headCenterPosition;

    /// <summary>
    /// Stores if there respectively is a version of a mask to take of or put on, which need to to look recognisable on the forehead.
    /// </summary>
    [SerializeField] public bool preferUpperMask;

    /// <summary>
    /// Disables character additions like glasses that would appear above the character mask.
    /// </summary>
    [SerializeField] public bool hideCharacterAdditionsWhenUpper;
    
    /// <summary>
    /// Equips (or Dis-equips itself) that it should be on, relying on the helper methods of the player character component.
    /// </summary>
    public override void PerformAction(GameObject character)
    {
        // The cooldown guard stops a repeated press from toggling the mask straight back.
        if (canBeUsed)
        {
            CharacterLogic characterLogic = character.GetComponent<CharacterLogic>();
            characterLogic.DropItem();
            // preferUpperMask is passed through as the variant choice. The item is dropped first
            // so it is not both held and worn.
            characterLogic.SwitchMask(gameObject, preferUpperMask);

            if (preferUpperMask && hideCharacterAdditionsWhenUpper)
            {
                // Additions are only hidden, and only when both flags are set. Nothing in this
                // method shows them again.
                characterLogic.ToggleCharacterAdditions(false);
            }
            
            StartCoroutine(StartCanBeUsedCooldown());
        }
    }
}
