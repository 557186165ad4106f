/*
 * Runs whole game sessions frame by frame and checks what players see and do: joining and
 * split-screen camera rects, walking, jumping, changing plane, aiming, dropping and picking up
 * items, camera following, death and respawn, and the debug keys. Each test owns one GameRun in a
 * using block, so the run is disposed when the test ends. Each test first waits for generation or
 * joins a player before sending input. Input goes through EngineLoop: SetInput and
 * SetMousePosition set a value, Hold presses an input with a value for a count of frames, and
 * Frames advances the run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// Joins five inputs in turn and checks the camera viewports after each one: one player fills
    /// the screen, two split it into top and bottom halves, and three and four use quarters. The
    /// fifth press is refused.
    /// </summary>
    [Fact]
    public void KeyboardAndKnownPadsJoinWithCamerasInSplitScreenUpToFourPlayers()
    {
        using (GameRun run = new GameRun())
        {
            run.UntilGenerated();
            // Sets the joystick names in slot order. The second name is paired below with the
            // Xbox360 input names and the others with the DualShock4 names, so pad slots 1 to 4
            // all have a name the game accepts.
            EngineLoop.SetJoystickNames("Wireless Controller", "Controller (XBOX 360 For Windows)", "Wireless Controller", "Wireless Controller");
            run.Hold("Keyboard_ButtonJump", 1f, 1);
            run.Frames(30);
            // With one player, the camera rect is the full viewport: x 0, y 0, width 1, height 1.
            Assert.Equal(new Rect(0f, 0f, 1f, 1f), CameraRect(0));

            run.Hold("Controller01_DualShock4_ButtonFrontDown", 1f, 1);
            run.Frames(30);
            // With two players, player 0 moves to the top half (y 0.5, height 0.5) and player 1
            // takes the bottom half.
            Assert.Equal(new Rect(0f, 0.5f, 1f, 0.5f), CameraRect(0));
            Assert.Equal(new Rect(0f, 0f, 1f, 0.5f), CameraRect(1));

            run.Hold("Controller02_Xbox360_ButtonFrontDown", 1f, 1);
            run.Frames(30);
            // Three players switch the layout to quarters, with player 1 bottom left and player 2
            // bottom right at x 0.5.
            Assert.Equal(new Rect(0f, 0f, 0.5f, 0.5f), CameraRect(1));
            Assert.Equal(new Rect(0.5f, 0f, 0.5f, 0.5f), CameraRect(2));

            run.Hold("Controller03_DualShock4_ButtonFrontDown", 1f, 1);
            run.Frames(30);
            // Four players fill the top row as well, with player 0 top left and player 3 top
            // right.
            Assert.Equal(new Rect(0f, 0.5f, 0.5f, 0.5f), CameraRect(0));
            Assert.Equal(new Rect(0.5f, 0.5f, 0.5f, 0.5f), CameraRect(3));

            // The keyboard plus three pads already make four players. This press from the fourth
            // pad must therefore add neither a fifth player slot nor a fifth camera under
            // PlayerCameras.
            run.Hold("Controller04_DualShock4_ButtonFrontDown", 1f, 1);
            run.Frames(30);
            Assert.Equal(4, GameLogic.instance.players.Count(player => player != null));
            Assert.Equal(4, WorldGeneration.instance.globalEmpty.transform.Find("PlayerCameras").childCount);

            for (int p = 0; p < 4; p++)
            {
                CharacterLogic player = run.Player(p);
                Assert.StartsWith("BeginnersStick", player.currentHeldItem.name);
                // The indices run theme, biome, sub-biome, ground section, as the lookup in the
                // walking test shows, so this is section 4 of sub-biome 0 in biome 1 of theme 0.
                // Each player must spawn on a plane where that section is not Full, and within 2
                // units of the section's x span.
                WorldGeneration.GroundSectionInfo spawnSection = WorldGeneration.instance.groundSectionInformation[0][1][0][4];
                Assert.NotEqual(WorldGeneration.GroundSectionStates.Full, spawnSection.statePerPlane[player.objectLogic.currentPlaneIndex]);
                Assert.InRange(player.transform.position.x, spawnSection.startPoint.x - 2f, spawnSection.endPoint.x + 2f);
            }

            // Player 2 joined through the Xbox360 slot. Holding that pad's left stick right for 30
            // frames must therefore move player 2 more than one unit.
            Vector3 start = run.Player(2).transform.position;
            run.Hold("Controller02_Xbox360_AxisStickLeftHorizontal", 1f, 30);
            Assert.True(run.Player(2).transform.position.x > start.x + 1f, "the Xbox pad walks its own player");
        }
    }

    /// <summary>
    /// A joystick name outside the recognised ones must not create a player. Five frames after the
    /// press, only the log message has appeared.
    /// </summary>
    [Fact]
    public void UnknownPadIsLoggedAndAddsNobody()
    {
        using (GameRun run = new GameRun())
        {
            run.UntilGenerated();
            EngineLoop.SetJoystickNames("Generic USB Gamepad");
            run.Hold("Controller01_DualShock4_ButtonFrontDown", 1f, 1);
            run.Frames(5);

            Assert.Contains("Unrecognized Controller.", run.Log);
            Assert.True(GameLogic.instance.players.All(player => player == null));
        }
    }

    [Fact]
    public void HorizontalAxisWalksAlongTheGroundWithTheLegsCycling()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            Vector3 start = player.transform.position;
            int startSection = player.currentGroundSectionIndex;

            // The axis is set before the 20-frame wait and then held for 20 more frames. The left
            // leg angle sampled between the two spans must therefore differ from the one at the
            // end if the legs animate while walking.
            EngineLoop.SetInput("Keyboard_AxisHorizontal", 1f);
            run.Frames(20);
            float legAngle = player.transform.Find("LegLeft").localRotation.eulerAngles.z;
            run.Hold("Keyboard_AxisHorizontal", 1f, 20);

            // Over about 40 frames of walking, the player must cover more than 3 units.
            Assert.True(player.transform.position.x > start.x + 3f, "walked " + (player.transform.position.x - start.x));
            // Passes if the player has reached another ground section, or if it is in a sub-biome
            // past 0.
            Assert.True(player.currentGroundSectionIndex != startSection || player.currentSubBiomeIndex != 0);
            Assert.NotEqual(legAngle, player.transform.Find("LegLeft").localRotation.eulerAngles.z);
            // Looks up the section the player reports being in and checks that its position
            // agrees. The player must lie within the section's x span and no more than 0.5 above
            // or below the section's y range.
            WorldGeneration.GroundSectionInfo section = WorldGeneration.instance.groundSectionInformation[0][player.currentBiomeIndex][player.currentSubBiomeIndex][player.currentGroundSectionIndex];
            Assert.InRange(player.transform.position.x, section.startPoint.x, section.endPoint.x);
            Assert.InRange(player.transform.position.y, Mathf.Min(section.startPoint.y, section.endPoint.y) - 0.5f, Mathf.Max(section.startPoint.y, section.endPoint.y) + 0.5f);
        }
    }

    [Fact]
    public void JumpLiftsTheCharacterAndThenCoolsDown()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            // Sixty frames let the player come to rest, so the sampled height serves as the ground
            // level for the checks below.
            run.Frames(60);
            float ground = player.transform.position.y;

            run.Hold("Keyboard_ButtonJump", 1f, 1);
            run.Frames(20);
            Assert.True(player.transform.position.y > ground + 1f);

            // Counting from the first press: about 91 frames later the player is back within 0.3
            // of the ground, yet a press there gives no lift. A press about 132 frames after the
            // first one lifts the player again, so the cooldown ends between those two presses.
            run.Frames(70);
            Assert.InRange(player.transform.position.y, ground - 0.3f, ground + 0.3f);
            run.Hold("Keyboard_ButtonJump", 1f, 1);
            run.Frames(20);
            Assert.InRange(player.transform.position.y, ground - 0.3f, ground + 0.3f);

            run.Frames(20);
            run.Hold("Keyboard_ButtonJump", 1f, 1);
            run.Frames(20);
            Assert.True(player.transform.position.y > ground + 1f, "the jump cooled down after two seconds");
        }
    }

    [Fact]
    public void VerticalAxisChangesThePlaneUnlessSomethingStandsOnTheTarget()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            run.Frames(60);
            int plane = player.objectLogic.currentPlaneIndex;
            // The target plane is one step away, downward unless the player is on plane 0, so the
            // target index is never negative.
            int direction = plane > 0 ? -1 : 1;

            // A crate 1.4 units above the player is moved to the target plane with gravity off, so
            // it stays in place. With the crate over the target spot, two frames of vertical input
            // must leave the player on its own plane.
            GameObject crate = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Moveable/Crate/Crate_00_00"), player.transform.position + Vector3.up * 1.4f, Quaternion.identity);
            ObjectLogic crateLogic = crate.GetComponent<ObjectLogic>();
            crateLogic.TryChangePlane(plane + direction, false);
            crate.GetComponent<Rigidbody2D>().gravityScale = 0f;
            run.Hold("Keyboard_AxisVertical", direction, 2);
            run.Frames(30);
            Assert.Equal(plane, player.objectLogic.currentPlaneIndex);

            // Lifting the crate 20 units clears the target, so the same input now moves the
            // player. The player's z then becomes planeDistance times the new plane index,
            // compared to 3 decimal places.
            crate.transform.position += Vector3.up * 20f;
            run.Hold("Keyboard_AxisVertical", direction, 2);
            run.Frames(30);
            Assert.Equal(plane + direction, player.objectLogic.currentPlaneIndex);
            Assert.Equal(WorldGeneration.planeDistance * (plane + direction), player.transform.position.z, 3);
        }
    }

    [Fact]
    public void MouseAndRightStickAimTheArm()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            Transform arm = player.transform.Find("Arm");
            // The mouse at x 1900, then at x 20, both at the same height, must turn the arm first
            // to within 45 degrees of pointing right, then into the 135 to 225 degree band. Each
            // time, three frames are given for the aim to update.
            EngineLoop.SetMousePosition(new Vector3(1900f, 540f, 0f));
            run.Frames(3);
            Assert.True(arm.eulerAngles.z < 45f || arm.eulerAngles.z > 315f, "aims right: " + arm.eulerAngles.z);
            EngineLoop.SetMousePosition(new Vector3(20f, 540f, 0f));
            run.Frames(3);
            Assert.InRange(arm.eulerAngles.z, 135f, 225f);

            Transform padArm = run.JoinPadPlayer(1).transform.Find("Arm");
            // For the pad player, the right stick's vertical axis at 1 must set the arm to 90
            // degrees, to one decimal place.
            EngineLoop.SetInput("Controller01_DualShock4_AxisStickRightVertical", 1f);
            run.Frames(3);
            Assert.Equal(90f, padArm.eulerAngles.z, 1);
        }
    }

    [Fact]
    public void HoldButtonDropsTheHeldItemAndPicksUpTheNearestInReach()
    {
        using (GameRun run = new GameRun())
        {
            run.UntilGenerated();
            CharacterLogic player = run.JoinPadPlayer(0);
            GameObject stick = player.currentHeldItem;

            // With an item held, the back-left button drops it. The player then holds nothing, the
            // stick becomes pickable again, and the player's transform is no longer among the
            // stick's parents.
            run.Hold("Controller01_DualShock4_ButtonBackLeft", 1f, 1);
            run.Frames(60);
            Assert.Null(player.currentHeldItem);
            Assert.True(stick.GetComponent<ObjectLogic>().canBePickedUp);
            Assert.DoesNotContain(player.transform, stick.GetComponentsInParent());

            // Aims the right stick at the unit vector (0.6, -0.8), down and to the right, before
            // pressing the same button again. That press picks the stick back up and marks it not
            // pickable.
            EngineLoop.SetInput("Controller01_DualShock4_AxisStickRightHorizontal", 0.6f);
            EngineLoop.SetInput("Controller01_DualShock4_AxisStickRightVertical", -0.8f);
            run.Frames(3);
            run.Hold("Controller01_DualShock4_ButtonBackLeft", 1f, 1);
            run.Frames(3);
            Assert.Same(stick, player.currentHeldItem);
            Assert.False(stick.GetComponent<ObjectLogic>().canBePickedUp);

            // H sets the player's health to zero. The checks follow with no extra frame, so the
            // item must be released within the single held frame.
            run.Hold("H", 1f, 1);
            Assert.Null(player.currentHeldItem);
            Assert.True(stick.GetComponent<ObjectLogic>().canBePickedUp, "death right after a pickup drops the item");
        }
    }

    [Fact]
    public void CameraFollowsItsPlayerWithTheSplitScreenOffsetAndTheThemeColour()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            PlayerCameraLogic camera = GameLogic.instance.playerCameras[0];
            run.Frames(60);
            // With one player, after 60 frames the camera sits at offset (0, 4, -6) from the
            // player within 0.2, and uses the theme 0 background colour.
            AssertNear(player.transform.position + new Vector3(0f, 4f, -6f), camera.transform.position, 0.2f);
            Assert.Equal(WorldGeneration.instance.themeBackgroundColours[0], camera.GetComponent<Camera>().backgroundColor);

            // Walking for 30 frames must leave the camera more than 0.2 behind in x. Then 150 idle
            // frames let it return to the offset.
            run.Hold("Keyboard_AxisHorizontal", 1f, 30);
            Assert.True(camera.transform.position.x < player.transform.position.x - 0.2f, "the camera follows behind");
            run.Frames(150);
            AssertNear(player.transform.position + new Vector3(0f, 4f, -6f), camera.transform.position, 0.2f);

            // Once a second player joins, the first camera's offset shrinks to (0, 2.5, -4.5).
            run.JoinPadPlayer(1);
            run.Frames(30);
            AssertNear(player.transform.position + new Vector3(0f, 2.5f, -4.5f), camera.transform.position, 0.2f);

            // Right after a T press, with no frame in between, the camera is still within 0.01 of
            // the offset and already has theme 1's background colour.
            run.Hold("T", 1f, 1);
            AssertNear(player.transform.position + new Vector3(0f, 2.5f, -4.5f), camera.transform.position, 0.01f);
            Assert.Equal(WorldGeneration.instance.themeBackgroundColours[1], camera.GetComponent<Camera>().backgroundColor);
        }
    }

    [Fact]
    public void DeadPlayerDropsAllAndRespawnsAtItsCheckpointAfterTheDelay()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            GameObject stick = player.currentHeldItem;
            // T moves the player to theme 1. The player is then placed 1 unit before and 1 unit
            // above the start of the last section of the last sub-biome in that theme's biome 1.
            // Walking for 30 frames carries it into biome 2.
            run.Hold("T", 1f, 1);
            run.Frames(60);
            Assert.Equal(1, player.objectLogic.currentThemeIndex);
            WorldGeneration.GroundSectionInfo endOfBiome = WorldGeneration.instance.groundSectionInformation[1][1].Last().Last();
            player.transform.position = new Vector3(endOfBiome.startPoint.x - 1f, endOfBiome.startPoint.y + 1f, player.transform.position.z);
            run.Hold("Keyboard_AxisHorizontal", 1f, 30);
            Assert.Equal(2, player.currentBiomeIndex);

            // H kills the player: health drops to 0, and the stick is dropped and is no longer
            // under its transform.
            run.Hold("H", 1f, 1);
            Assert.Equal(0, player.currentHealth);
            Assert.Null(player.currentHeldItem);
            Assert.DoesNotContain(player.transform, stick.GetComponentsInParent());

            // A jump 150 frames after death must not respawn the player, since the same object
            // still fills slot 0. A jump about 60 frames later must respawn it.
            run.Frames(150);
            run.Hold("Keyboard_ButtonJump", 1f, 1);
            Assert.Same(player.gameObject, GameLogic.instance.players[0]);
            run.Frames(60);
            run.Hold("Keyboard_ButtonJump", 1f, 1);
            // The respawned character is a new object with full health, at theme 1, biome 2,
            // sub-biome 0. The first camera's public player property must point to the new
            // character's transform.
            CharacterLogic respawned = run.Player(0);
            Assert.NotSame(player, respawned);
            Assert.Equal(respawned.maxHealth, respawned.currentHealth);
            Assert.Equal(1, respawned.objectLogic.currentThemeIndex);
            Assert.Equal(2, respawned.currentBiomeIndex);
            Assert.Equal(0, respawned.currentSubBiomeIndex);
            Assert.Same(respawned.transform, Field<Transform>(GameLogic.instance.playerCameras[0], "player"));
        }
    }

    [Fact]
    public void DebugKeysChangeThemeKillAndQuit()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            // Four T presses cycle the theme through 1, 2, 3 and 0 (theme % 4), while the biome
            // index stays 1.
            for (int theme = 1; theme <= 4; theme++)
            {
                run.Hold("T", 1f, 1);
                run.Frames(15);
                Assert.Equal(theme % 4, player.objectLogic.currentThemeIndex);
                Assert.Equal(1, player.currentBiomeIndex);
            }

            // A 90-frame Escape hold followed by one frame of release must not quit. A further
            // 110-frame hold then sets quitRequested and logs the message.
            run.Hold("Escape", 1f, 90);
            run.Frames(1);
            Assert.False(EngineLoop.quitRequested);
            run.Hold("Escape", 1f, 110);
            Assert.True(EngineLoop.quitRequested);
            Assert.Contains("Quitting game.", run.Log);

            // After the quit request, the H key still takes the player to 0 health.
            run.Hold("H", 1f, 1);
            Assert.Equal(0, player.currentHealth);
        }
    }

    /// <summary>
    /// Compares the vectors by distance rather than per component, so the tolerance bounds the
    /// total 3D error.
    /// </summary>
    static void AssertNear(Vector3 expected, Vector3 actual, float tolerance)
    {
        Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected + ", was " + actual);
    }

    /// <summary>
    /// Reads a public instance property by name through reflection. GetProperty returns null for a
    /// missing name, so the call then throws instead of failing an assertion.
    /// </summary>
    static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).GetValue(target);
    }

    /// <summary>
    /// Returns the normalised viewport rect of the camera at the given player slot.
    /// </summary>
    static Rect CameraRect(int player)
    {
        return GameLogic.instance.playerCameras[player].GetComponent<Camera>().rect;
    }
}
