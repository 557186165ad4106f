/*
 * Fires ranged weapons as a keyboard player and checks the projectiles through PoolingLogic: how
 * many spawn, their sorting orders, direction and speed, when they return to their pool queues,
 * and how arrows stick and fade. ArmedPlayer and Shoot set up each test: the player joins,
 * receives a weapon by prefab path, aims with the mouse and presses the item action.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ProjectileTests
{
    /// <summary>
    /// Joins, waits 40 frames, then builds the prefab path from the weapon name, so Bow loads
    /// Prefabs/Item/WeaponRange/Bow/Bow_00_00.
    /// </summary>
    static CharacterLogic ArmedPlayer(GameRun run, string weapon)
    {
        CharacterLogic player = run.JoinKeyboardPlayer();
        run.Frames(40);
        GameRun.GiveItem(player, "Prefabs/Item/WeaponRange/" + weapon + "/" + weapon + "_00_00");
        return player;
    }

    /// <summary>
    /// Waits three frames after moving the mouse so the arm turns before firing. It waits one more
    /// frame after the press so the projectiles exist when the caller inspects them.
    /// </summary>
    static void Shoot(GameRun run, Vector3 mouse)
    {
        EngineLoop.SetMousePosition(mouse);
        run.Frames(3);
        run.Hold("Keyboard_ButtonItemAction", 1f, 1);
        run.Frames(1);
    }

    [Fact]
    public void ShotFiresItsAmountWithSpreadAndRisingOrdersAndReusesReturnedProjectiles()
    {
        using (GameRun run = new GameRun())
        {
            ArmedPlayer(run, "Shotgun");
            Shoot(run, new Vector3(1900f, 1000f, 0f));
            // The non-null entries of allProjectilesBySortingOrder are the live pellets in sorting
            // order. The first shot must give them orders -32767 to -32764.
            GameObject[] pellets = PoolingLogic.instance.allProjectilesBySortingOrder.Where(projectile => projectile != null).Select(projectile => projectile.gameObject).ToArray();
            Assert.Equal(new[] { "Pellet0", "Pellet1", "Pellet2", "Pellet3" }, pellets.Select(pellet => pellet.name));
            Assert.Equal(new[] { -32767, -32766, -32765, -32764 }, pellets.Select(pellet => pellet.GetComponent<SpriteRenderer>().sortingOrder));
            Vector2 aim = GameLogic.instance.players[0].transform.Find("Arm").right;
            foreach (GameObject pellet in pellets)
            {
                Vector2 velocity = pellet.GetComponent<Rigidbody2D>().velocity;
                // Each pellet must fly within 10.5 degrees of the arm's right vector, at a speed
                // from 28 to 32: 30 plus or minus 5 percent, widened by 0.5. Not all velocities
                // may be equal.
                Assert.InRange(Vector2.Angle(aim, velocity), 0f, 10.5f);
                Assert.InRange(velocity.magnitude, 30f * 0.95f - 0.5f, 30f * 1.05f + 0.5f);
            }
            Assert.True(pellets.Select(pellet => pellet.GetComponent<Rigidbody2D>().velocity).Distinct().Count() > 1);

            // The pellets are not back in the queue after 80 frames, but all four are after 120.
            run.Frames(80);
            Assert.Empty(PoolingLogic.instance.queuePellet);
            run.Frames(40);
            Assert.Equal(4, PoolingLogic.instance.queuePellet.Count);

            // Setting the counter to 32766 puts the next shot at the top of the order range. The
            // four queued pellets are reused and the queue empties, nextPelletIndex is 4, and
            // their orders restart at -32767.
            PoolingLogic.instance.lastProjectileSortingLayerOrder = 32766;
            Shoot(run, new Vector3(1900f, 1000f, 0f));
            Assert.Empty(PoolingLogic.instance.queuePellet);
            Assert.Equal(4, PoolingLogic.instance.nextPelletIndex);
            Assert.Equal(new[] { -32767, -32766, -32765, -32764 }, pellets.Select(pellet => pellet.GetComponent<SpriteRenderer>().sortingOrder).OrderBy(order => order));
        }
    }

    [Fact]
    public void ArrowHitsAtAnySpeedSticksFadesAndReturnsToItsPool()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = ArmedPlayer(run, "Bow");
            // The enemy stands 2 units right of the player and 0.5 up, on the player's plane. The
            // mouse aims low to the right, and 10 frames after the shot the hit has taken 10
            // health.
            CharacterLogic enemy = GameRun.PlaceEnemy(player.transform.position + new Vector3(2f, 0.5f, 0f), player.objectLogic.currentPlaneIndex);
            run.Frames(40);
            Shoot(run, new Vector3(1900f, 135f, 0f));
            run.Frames(10);

            Assert.Equal(enemy.maxHealth - 10, enemy.currentHealth);
            // The arrow becomes a child of the enemy and keeps its local position for 60 frames,
            // while its alpha lies between 0.5 and 0.95. After 200 more frames it is back in
            // queueArrow with its sprite hidden.
            GameObject arrow = PoolingLogic.instance.allProjectilesBySortingOrder.First(projectile => projectile != null).gameObject;
            Assert.Contains(enemy.transform, arrow.GetComponentsInParent());
            Vector3 stuckAt = arrow.transform.localPosition;
            run.Frames(60);
            Assert.Equal(stuckAt, arrow.transform.localPosition);
            Assert.InRange(arrow.GetComponent<SpriteRenderer>().color.a, 0.5f, 0.95f);
            Assert.Empty(PoolingLogic.instance.queueArrow);
            run.Frames(200);
            Assert.Single(PoolingLogic.instance.queueArrow);
            Assert.False(arrow.GetComponent<SpriteRenderer>().enabled);
        }
    }

    [Fact]
    public void BulletThatHitsTheGroundDisappearsAndReturnsAfterItsTrail()
    {
        using (GameRun run = new GameRun())
        {
            ArmedPlayer(run, "Pistol");
            // Aimed at the bottom right of the screen, the bullet is visible when fired. Forty
            // frames later its sprite is off and it sits in queueBullet.
            Shoot(run, new Vector3(1900f, 0f, 0f));
            GameObject bullet = PoolingLogic.instance.allProjectilesBySortingOrder.First(projectile => projectile != null).gameObject;
            Assert.True(bullet.GetComponent<SpriteRenderer>().enabled);
            run.Frames(40);

            Assert.False(bullet.GetComponent<SpriteRenderer>().enabled);
            Assert.Single(PoolingLogic.instance.queueBullet);
        }
    }
}
