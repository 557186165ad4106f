/*
 * Checks melee hits, death and blood pooling through whole game runs. Each test joins a keyboard
 * player, places an enemy two units to its right whose AI is not started, and swings with the
 * mouse through GameRun.Swing. The assertions read health, the damage flag, the pooled blood
 * queues and the blood sorting orders. One test lowers the static blood cap and restores it in a
 * finally block, so later runs see the saved value again.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests
{
    /// <summary>
    /// A keyboard player on the spawning ground with an enemy placed two units to its right on its plane.
    /// </summary>
    static CharacterLogic PlayerBeside(GameRun run, out CharacterLogic enemy)
    {
        CharacterLogic player = run.JoinKeyboardPlayer();
        // Forty frames before placing the enemy and forty after it, so both stand settled before a
        // swing.
        run.Frames(40);
        enemy = GameRun.PlaceEnemy(player.transform.position + new Vector3(2f, 0.5f, 0f), player.objectLogic.currentPlaneIndex);
        run.Frames(40);
        return player;
    }

    [Fact]
    public void SwingHurtsAtSpeedWithBloodAndThenCoolsDown()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = PlayerBeside(run, out CharacterLogic enemy);
            // The item the player starts holding.
            ObjectLogic stick = player.currentHeldItemObjectLogic;

            // Side 1 sweeps toward the right, where the enemy stands.
            run.Swing(1f);
            // One swing deals exactly one hitDamage and turns mayDoDamage off.
            Assert.Equal(enemy.maxHealth - stick.hitDamage, enemy.currentHealth);
            Assert.False(stick.mayDoDamage);
            Assert.Single(PoolingLogic.instance.bloodObjects);
            // One blood particle system per four points of damage, by integer division; a
            // hitDamage of 10 would give 2.
            Assert.Equal(stick.hitDamage / 4, WorldGeneration.instance.globalEmpty.transform.Find("BloodParticleSystems").childCount);

            // A second swing straight away deals no damage.
            run.Swing(1f);
            Assert.Equal(enemy.maxHealth - stick.hitDamage, enemy.currentHealth);

            run.Frames(60);
            // After 60 frames, sweeps the mouse around (960, 540) at radius 400, from 60 to -60
            // degrees in 2-degree steps with one step per frame. This 60-frame swing is too slow
            // to deal damage.
            for (float angle = 60f; angle > -60f; angle -= 2f)
            {
                Vector2 slow = Quaternion.Euler(0f, 0f, angle) * Vector3.right;
                EngineLoop.SetMousePosition(new Vector3(960f + slow.x * 400f, 540f + slow.y * 400f, 0f));
                run.Frames(1);
            }
            Assert.Equal(enemy.maxHealth - stick.hitDamage, enemy.currentHealth);

            // Back to the left, then 60 frames, then right again: this second fast swing deals its
            // hit.
            run.Swing(-1f);
            run.Frames(60);
            run.Swing(1f);
            Assert.Equal(enemy.maxHealth - 2 * stick.hitDamage, enemy.currentHealth);
        }
    }

    [Fact]
    public void CharacterAtZeroHealthGoesLimpAndDropsAllButGodModeKeepsOne()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = PlayerBeside(run, out CharacterLogic enemy);
            GameObject enemyItem = enemy.currentHeldItem;
            Transform head = enemy.transform.Find("Head");

            // Ninety damage first, then one swing, must leave the enemy at exactly 0.
            enemy.ChangeHealth(-90);
            run.Swing(1f);
            Assert.Equal(0, enemy.currentHealth);
            // At 0 the enemy is disabled, drops its item so it can be picked up, keeps no item on
            // its head, and has every ConstantForce2D turned off.
            Assert.False(enemy.enabled);
            Assert.Null(enemy.currentHeldItem);
            Assert.True(enemyItem.GetComponent<ObjectLogic>().canBePickedUp);
            Assert.Equal(0, head.Cast<Transform>().Count(child => child.GetComponent<ObjectLogic>() != null));
            Assert.All(enemy.GetComponentsInChildren<ConstantForce2D>(), force => Assert.False(force.enabled));

            // Sets the non-public god-mode flag by reflection: 500 damage then leaves the player
            // at 1 health and still enabled.
            typeof(CharacterLogic).GetField("enableGodMode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(player, true);
            player.ChangeHealth(-500);
            Assert.Equal(1, player.currentHealth);
            Assert.True(player.enabled);
        }
    }

    [Fact]
    public void BloodParticlesLeaveBloodInTheVictimsColourOnItsPlaneAndReuseTheOldestPastTheCap()
    {
        // The static cap is saved here and restored in finally, because the engine's state
        // outlives this run.
        short cap = PoolingLogic.maxBloodObjectAmount;
        PoolingLogic.maxBloodObjectAmount = 4;
        try
        {
            using (GameRun run = new GameRun())
            {
                CharacterLogic player = PlayerBeside(run, out CharacterLogic enemy);
                run.Swing(1f);
                // Peek gives the oldest blood object in the queue.
                GameObject first = PoolingLogic.instance.bloodObjects.Peek();
                Vector3 firstPosition = first.transform.position;
                run.Frames(150);

                // After 150 frames the queue holds exactly the cap of 4. The first object is still
                // in it but has moved, so it was reused rather than replaced.
                Assert.Equal(4, PoolingLogic.instance.bloodObjects.Count);
                Assert.Contains(first, PoolingLogic.instance.bloodObjects);
                Assert.NotEqual(firstPosition, first.transform.position);
                Assert.Equal(5, PoolingLogic.instance.bloodParticleSystems.Count);
                foreach (GameObject blood in PoolingLogic.instance.bloodObjects)
                {
                    Assert.Equal(enemy.objectLogic.skinColour, blood.GetComponent<ObjectLogic>().skinColour);
                    Assert.Equal(enemy.objectLogic.currentPlaneIndex, blood.GetComponent<ObjectLogic>().currentPlaneIndex);
                    Assert.Equal(enemy.gameObject.layer, blood.layer);
                }
                int[] orders = PoolingLogic.instance.bloodObjects.Select(blood => blood.GetComponent<SpriteRenderer>().sortingOrder).ToArray();
                // Sorting orders rise in queue order, oldest first.
                Assert.Equal(orders.OrderBy(order => order), orders);

                // Puts the last order one below short.MaxValue, so the next blood objects must
                // wrap around.
                PoolingLogic.instance.lastBloodObjectSortingLayerOrder = 32766;
                run.Frames(40);
                run.Swing(-1f);
                run.Swing(1f);
                run.Frames(150);
                orders = PoolingLogic.instance.bloodObjects.Select(blood => blood.GetComponent<SpriteRenderer>().sortingOrder).ToArray();
                // After wrapping, the four orders are consecutive. They start between
                // short.MinValue + 1 and + 10, and the newest equals the stored last order.
                Assert.Equal(Enumerable.Range(orders[0], 4), orders);
                Assert.InRange(orders[0], short.MinValue + 1, short.MinValue + 10);
                Assert.Equal(orders[3], PoolingLogic.instance.lastBloodObjectSortingLayerOrder);
            }
        }
        finally
        {
            PoolingLogic.maxBloodObjectAmount = cap;
        }
    }
}
