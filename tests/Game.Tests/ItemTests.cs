/*
 * Checks items through keyboard play: an apple consumed for health, hats and masks worn on the
 * head, and an apple dropped far from the camera's start. UseItem presses the item action for one
 * frame and waits 15 frames. The constants are the prefab paths that GameRun.GiveItem loads.
 * ParticleHits is added to a particle object to count its collisions.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ParticleHits : MonoBehaviour
{
    public int count;

    /// <summary>
    /// Unity calls this for particle collisions; each call adds one.
    /// </summary>
    void OnParticleCollision(GameObject other) { count++; }
}

public class ItemTests
{
    const string apple = "Prefabs/Item/Consumable/Apple/Apple_00_00";
    const string hat = "Prefabs/Item/Hat/StrawHat/StrawHat_00_00";
    const string lowerMask = "Prefabs/Item/Mask/Bandana/Bandana_00_00";
    const string upperMask = "Prefabs/Item/Mask/EyeMask/EyeMask_00_00";

    static void UseItem(GameRun run)
    {
        run.Hold("Keyboard_ButtonItemAction", 1f, 1);
        run.Frames(15);
    }

    [Fact]
    public void ConsumableHealsAHurtHolderPlaysItsParticlesAndDisappears()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            run.Frames(40);
            GameObject food = GameRun.GiveItem(player, apple);
            // At full health the apple is not eaten: it stays in hand and health is unchanged.
            UseItem(run);
            Assert.Same(food, player.currentHeldItem);
            Assert.Equal(player.maxHealth, player.currentHealth);

            int plane = player.objectLogic.currentPlaneIndex;
            // Holds the vertical axis for two frames to move one plane: down unless on plane 0.
            run.Hold("Keyboard_AxisVertical", plane > 0 ? -1f : 1f, 2);
            run.Frames(30);
            ParticleHits hits = food.transform.Find("UseParticles").gameObject.AddComponent<ParticleHits>();
            player.ChangeHealth(-50);
            UseItem(run);
            // From max health minus 50, one apple leaves the player at 75, out of hand and with
            // every sprite hidden.
            Assert.Equal(75, player.currentHealth);
            Assert.Null(player.currentHeldItem);
            Assert.All(food.GetComponentsInChildren<SpriteRenderer>(), sprite => Assert.False(sprite.enabled));

            run.Frames(100);
            // The use particles collide exactly once within 100 frames. The apple object lives on
            // and is destroyed within another 150 frames.
            Assert.Equal(1, hits.count);
            Assert.True(food != null);
            run.Frames(150);
            Assert.True(food == null, "the consumable is gone after its particles' lifetime");
        }
    }

    [Fact]
    public void HatsAndMasksGoOnTheHeadAndAnUpperMaskHidesAdditions()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            Transform head = player.transform.Find("Head");
            SpriteRenderer glasses = head.Find("Glasses").GetComponent<SpriteRenderer>();

            GameObject firstHat = GameRun.GiveItem(player, hat);
            UseItem(run);
            Assert.Same(head, firstHat.transform.parent);
            Assert.Null(player.currentHeldItem);
            GameObject secondHat = GameRun.GiveItem(player, hat);
            UseItem(run);
            Assert.Same(head, secondHat.transform.parent);
            // A second hat takes the first one's place on the head, and the first becomes free to
            // pick up.
            Assert.NotSame(head, firstHat.transform.parent);
            Assert.True(firstHat.GetComponent<ObjectLogic>().canBePickedUp);

            // Turns on the non-public stacking flag by reflection: the third hat then sits above
            // the second, and both stay on the head.
            typeof(CharacterLogic).GetField("enableHatStacking", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(player, true);
            GameObject thirdHat = GameRun.GiveItem(player, hat);
            UseItem(run);
            Assert.Same(head, secondHat.transform.parent);
            Assert.Same(head, thirdHat.transform.parent);
            Assert.True(thirdHat.transform.position.y > secondHat.transform.position.y);

            GameObject bandana = GameRun.GiveItem(player, lowerMask);
            UseItem(run);
            Assert.Same(head, bandana.transform.parent);
            // The lower mask sorts at -4000 and leaves the glasses shown; the upper mask sorts at
            // -1000 and hides them.
            Assert.Equal(-4000, bandana.GetComponent<SpriteRenderer>().sortingOrder);
            Assert.True(glasses.enabled);

            GameObject eyeMask = GameRun.GiveItem(player, upperMask);
            UseItem(run);
            Assert.Same(head, eyeMask.transform.parent);
            Assert.Equal(-1000, eyeMask.GetComponent<SpriteRenderer>().sortingOrder);
            Assert.False(glasses.enabled);

            // One frame of H takes both masks off the head, and the glasses show again.
            run.Hold("H", 1f, 1);
            Assert.NotSame(head, eyeMask.transform.parent);
            Assert.NotSame(head, bandana.transform.parent);
            Assert.True(glasses.enabled);
        }
    }

    [Fact]
    public void DroppedItemStillLiesOnTheGroundAfterThePlayerWalksAway()
    {
        // A different seed from the default, with three T presses after joining.
        using (GameRun run = new GameRun("987654321987"))
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            for (int theme = 0; theme < 3; theme++)
            {
                run.Hold("T", 1f, 1);
                run.Frames(15);
            }
            // A hold press, then 600 frames walking right; after the apple is given, a second hold
            // press must leave the hand empty.
            run.Hold("Keyboard_ButtonHold", 1f, 1);
            run.Hold("Keyboard_AxisHorizontal", 1f, 600);
            GameObject food = GameRun.GiveItem(player, apple);
            run.Hold("Keyboard_ButtonHold", 1f, 1);
            run.Frames(60);
            Assert.Null(player.currentHeldItem);
            float lying = food.transform.position.y;

            run.Hold("Keyboard_AxisHorizontal", 1f, 600);
            run.Frames(300);

            // After 600 more frames of walking and 300 of waiting, the player must be over 40
            // units past the apple. The apple must still lie within half a unit of its height when
            // dropped.
            Assert.True(player.transform.position.x > food.transform.position.x + 40f, "walked away " + (player.transform.position.x - food.transform.position.x));
            Assert.InRange(food.transform.position.y, lying - 0.5f, lying + 0.5f);
        }
    }
}
