/*
 * Passes 2D collisions on to characterLogic while doForward is true, but only from objects whose
 * ObjectLogic has positive hitDamage and mayDoDamage set.
 */
using UnityEngine;

public class CharacterForwardCollision : MonoBehaviour {
    public bool doForward { private get; set; } = true;
    /// <summary>
    /// Must be assigned before a qualifying collision arrives, because it is called without a null
    /// check.
    /// </summary>
    public CharacterLogic characterLogic { private get; set; }
    void OnCollisionEnter2D(Collision2D collision) {
        if(doForward) {
            ObjectLogic objectLogic = collision.gameObject.GetComponent<ObjectLogic>();
            if (objectLogic != null && (objectLogic.hitDamage > 0) && objectLogic.mayDoDamage) {
                characterLogic.HandleCollision(collision);
            }
        }
    }
}
