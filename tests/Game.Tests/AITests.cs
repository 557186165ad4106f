/*
 * Exercises the enemy AI through whole game runs. Each test builds a GameRun, joins a player or
 * waits for generation, and places enemies if it needs them. It then advances frames and asserts
 * on CharacterAI and CharacterLogic state such as attacker lists, fight positions, planes and
 * health. The helpers read the non-public isRunning flag by reflection and measure distance along
 * x only. They find ground points by flattening a biome's sub-biomes into one section list, and
 * they start each placed enemy's AI one frame after placing it. Waiting loops are bounded, so a
 * stuck AI ends in a failed assertion rather than a hang.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class AITests
{
    /// <summary>
    /// Reads the non-public field by reflection, so renaming isRunning in CharacterAI makes this
    /// throw instead of quietly passing.
    /// </summary>
    static bool IsRunning(CharacterAI ai)
    {
        return (bool)typeof(CharacterAI).GetField("isRunning", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ai);
    }

    /// <summary>
    /// Only x counts: two characters at the same x on different planes or heights measure 0 apart.
    /// </summary>
    static float Distance(CharacterLogic a, CharacterLogic b)
    {
        return Mathf.Abs(a.transform.position.x - b.transform.position.x);
    }

    /// <summary>
    /// The ground point some sections after the player's section, on the player's theme.
    /// </summary>
    static Vector3 GroundAhead(CharacterLogic player, int sections)
    {
        // Flattens every sub-biome of the player's current biome into one list, so an offset can
        // run past the end of the current sub-biome into the next; an offset past the biome's last
        // section throws.
        List<WorldGeneration.GroundSectionInfo> subBiome = WorldGeneration.instance.groundSectionInformation[player.objectLogic.currentThemeIndex][player.currentBiomeIndex].SelectMany(s => s).ToList();
        // The player's own section is looked up in the flat list with IndexOf, so the offset below
        // counts from it across sub-biome borders.
        int start = subBiome.IndexOf(WorldGeneration.instance.groundSectionInformation[player.objectLogic.currentThemeIndex][player.currentBiomeIndex][player.currentSubBiomeIndex][player.currentGroundSectionIndex]);
        Vector2 point = subBiome[start + sections].midPoint;
        // Half a unit above the section's mid point, at z 0.
        return new Vector3(point.x, point.y + 0.5f, 0f);
    }

    /// <summary>
    /// Places enemies some sections ahead of the player and starts their AI, as the world generation does.
    /// </summary>
    static CharacterAI[] StartedEnemies(GameRun run, CharacterLogic player, params int[] sectionsAhead)
    {
        // One enemy per offset, in argument order, so the returned array lines up with
        // sectionsAhead.
        CharacterAI[] enemies = sectionsAhead.Select(sections => GameRun.PlaceEnemy(GroundAhead(player, sections), player.objectLogic.currentPlaneIndex).GetComponent<CharacterAI>()).ToArray();
        // One frame passes between placing the enemies and starting their AI.
        run.Frames(1);
        // Every enemy is started in the same frame with the same argument.
        foreach (CharacterAI enemy in enemies) enemy.StartCoroutine(enemy.StartAI(0));
        return enemies;
    }

    /// <summary>
    /// Runs up to six seconds until the player is hurt, then checks that the enemy holds a fight position and hurt it.
    /// </summary>
    static void AssertHurtsFromAFightPosition(GameRun run, CharacterAI ai, CharacterLogic player)
    {
        // At 50 frames per second, 300 frames is the six seconds of the summary; the loop stops
        // early on the first frame the player has lost health.
        for (int i = 0; i < 300 && player.currentHealth == player.maxHealth; i++) run.Frames(1);
        Assert.NotNull(ai.currentPositionInfo);
        Assert.True(player.currentHealth < player.maxHealth, "the enemy did not hurt the player");
    }

    /// <summary>
    /// Checks that the AIs start only after generation finishes and in a staggered order.
    /// </summary>
    [Fact]
    public void EnemiesStartAfterTheGenerationOneFixedUpdateApart()
    {
        using (GameRun run = new GameRun())
        {
            run.Frames(1);
            // Waits up to 200 frames for the first generated enemies to be listed while the
            // progress text still shows; none of them may be running yet.
            for (int i = 0; i < 200 && WorldGeneration.instance.generatedCharactersAIs.Count == 0; i++) run.Frames(1);
            Assert.True(Scenes.progressText.enabled);
            Assert.NotEmpty(WorldGeneration.instance.generatedCharactersAIs);
            Assert.DoesNotContain(WorldGeneration.instance.generatedCharactersAIs, IsRunning);

            run.UntilGenerated();
            List<CharacterAI> enemies = WorldGeneration.instance.generatedCharactersAIs;
            Assert.True(enemies.Count > 3);
            // Two frames after generation ends, exactly the first three run and the fourth does
            // not; one frame later the fourth runs too.
            run.Frames(2);
            Assert.Equal(new[] { true, true, true, false }, enemies.Take(4).Select(IsRunning));
            run.Frames(1);
            Assert.True(IsRunning(enemies[3]));
            // One frame per enemy is enough for every remaining enemy to start.
            run.Frames(enemies.Count);
            Assert.All(enemies, enemy => Assert.True(IsRunning(enemy)));
        }
    }

    [Fact]
    public void EnemyNearAPlayerWalksToItAndAttacksIt()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            // Two presses of T, with 15 and then 5 frames after them, must leave the player on the
            // Forest theme, as the next assertion checks.
            run.Hold("T", 1f, 1);
            run.Frames(15);
            run.Hold("T", 1f, 1);
            run.Frames(5);
            Assert.Equal("Forest", WorldGeneration.instance.themeEmpties[player.objectLogic.currentThemeIndex].name);
            // The generated enemy nearest along x is the one expected to come for the player.
            CharacterLogic enemy = WorldGeneration.instance.generatedCharactersAIs.Select(ai => ai.characterLogic).OrderBy(candidate => Distance(candidate, player)).First();
            float startDistance = Distance(enemy, player);

            // Waits up to 400 frames for the first hit.
            for (int i = 0; i < 400 && player.currentHealth == player.maxHealth; i++) run.Frames(1);

            // The enemy must end more than one unit closer than it began, on the player's plane
            // and in one of its attacker lists.
            Assert.True(Distance(enemy, player) < startDistance - 1f, "the enemy did not close in");
            Assert.Equal(player.objectLogic.currentPlaneIndex, enemy.objectLogic.currentPlaneIndex);
            CharacterAI ai = enemy.GetComponent<CharacterAI>();
            Assert.Contains(ai, player.leftAttackers.Concat(player.rightAttackers));
            Assert.NotNull(ai.currentPositionInfo);
            Assert.True(player.currentHealth < player.maxHealth, "the enemy did not hurt the player");
        }
    }

    /// <summary>
    /// Checks that a shot enemy starts attacking the player who hit it and that its death clears it
    /// from the player's lists.
    /// </summary>
    [Fact]
    public void HitEnemyTurnsOnItsAttackerAndLeavesItsListsWhenDead()
    {
        using (GameRun run = new GameRun())
        {
            run.UntilGenerated();
            CharacterLogic player = run.JoinPadPlayer(0);
            GameRun.GiveItem(player, "Prefabs/Item/WeaponRange/Pistol/Pistol_00_00");
            // Twenty-two sections ahead; after 60 frames the enemy must not yet be attacking.
            CharacterAI ai = StartedEnemies(run, player, 22)[0];
            CharacterLogic enemy = ai.characterLogic;
            run.Frames(60);
            Assert.Empty(player.leftAttackers.Concat(player.rightAttackers));
            float startDistance = Distance(enemy, player);

            // Up to five shots, stopping at the first one that hurts the enemy.
            for (int shot = 0; shot < 5 && enemy.currentHealth == enemy.maxHealth; shot++)
            {
                // A unit vector from the arm to the enemy's aim target; its x and y go to the
                // right stick's two axes.
                Vector2 aim = (enemy.aimTarget.position - player.armOrigin.position).normalized;
                EngineLoop.SetInput("Controller01_DualShock4_AxisStickRightHorizontal", aim.x);
                EngineLoop.SetInput("Controller01_DualShock4_AxisStickRightVertical", aim.y);
                run.Frames(2);
                // A one-frame press of the fire button, then 60 frames for the shot to land.
                run.Hold("Controller01_DualShock4_ButtonBackRight", 1f, 1);
                run.Frames(60);
            }
            Assert.True(enemy.currentHealth < enemy.maxHealth, "the shots missed");
            // The enemy stands to the player's right, so it must join the right list.
            Assert.Contains(ai, player.rightAttackers);
            run.Frames(100);
            // Within 100 frames the enemy must be more than three units closer than where it stood
            // before the shots.
            Assert.True(Distance(enemy, player) < startDistance - 3f, "the enemy did not turn on its attacker");

            // Kills the enemy directly. No attacker list may then hold it, no right-side plane
            // flag may stay set, and its fight position must be cleared.
            enemy.ChangeHealth(-enemy.maxHealth);
            Assert.DoesNotContain(ai, player.rightAttackers.Concat(player.leftAttackers));
            Assert.DoesNotContain(true, player.rightAttackerPlanes);
            Assert.Null(ai.currentPositionInfo);
        }
    }

    [Fact]
    public void FightPositionsGoToTheNearestWhenASideHasMoreAttackersThanPlanes()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            run.Frames(30);
            // Five enemies at 7, 3, 6, 4 and 5 sections ahead, in that order.
            CharacterAI[] enemies = StartedEnemies(run, player, 7, 3, 6, 4, 5);
            run.Frames(2);

            Assert.Equal(5, player.rightAttackers.Count);
            // All five attack from the right, but only the farthest, at 7 sections, is denied a
            // fight position; the four nearest keep one.
            Assert.Equal(new[] { false, true, true, true, true }, enemies.Select(enemy => enemy.mayUseFightPosition));
        }
    }

    [Fact]
    public void EnemyTakesItsFightPositionBesideASectionWithoutWidth()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            var theme = WorldGeneration.instance.groundSectionInformation[player.objectLogic.currentThemeIndex];
            // Skips the theme's first two biomes and takes the first sub-biome whose last section
            // has no width, where start and end x are equal.
            List<WorldGeneration.GroundSectionInfo> subBiome = theme.Skip(2).SelectMany(biome => biome).First(sections => sections.Last().endPoint.x == sections.Last().startPoint.x);
            // The player stands on the section just before that zero-width one, and the enemy
            // starts five sections ahead.
            Vector2 beside = subBiome[subBiome.Count - 2].midPoint;
            player.transform.position = new Vector3(beside.x, beside.y + 0.5f, player.transform.position.z);
            run.Frames(30);
            CharacterAI ai = StartedEnemies(run, player, 5)[0];

            AssertHurtsFromAFightPosition(run, ai, player);
        }
    }

    [Fact]
    public void EnemyWhosePlaneChangeIsRefusedStepsOutChangesPlaneAndAttacks()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            run.Frames(30);
            int plane = player.objectLogic.currentPlaneIndex;
            // The neighbouring plane: one lower unless the player is on plane 0.
            int otherPlane = plane > 0 ? plane - 1 : plane + 1;
            // The enemy starts 0.8 units to the player's right on the other plane; after
            // attacking, it must be on the player's plane.
            CharacterAI ai = GameRun.PlaceEnemy(player.transform.position + new Vector3(0.8f, 0.5f, 0f), otherPlane).GetComponent<CharacterAI>();
            run.Frames(1);
            ai.StartCoroutine(ai.StartAI(0));

            AssertHurtsFromAFightPosition(run, ai, player);
            Assert.Equal(plane, ai.objectLogic.currentPlaneIndex);
        }
    }

    [Fact]
    public void EnemyWithARangedWeaponKeepsItsDistanceAndShoots()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            run.Frames(30);
            CharacterAI ai = StartedEnemies(run, player, 9)[0];
            // The pistol is given after the AI has started.
            GameRun.GiveItem(ai.characterLogic, "Prefabs/Item/WeaponRange/Pistol/Pistol_00_00");

            run.Frames(250);

            // After 250 frames, or five seconds, the enemy must stand 2 to 4.5 units away along x
            // and must have hurt the player.
            Assert.InRange(Distance(ai.characterLogic, player), 2f, 4.5f);
            Assert.True(player.currentHealth < player.maxHealth, "the enemy did not shoot the player");
        }
    }

    [Fact]
    public void DistanceScoreCountsStandableSectionsAcrossSubBiomesAndBiomesAndPlanes()
    {
        using (GameRun run = new GameRun())
        {
            run.UntilGenerated();
            CharacterAI ai = WorldGeneration.instance.generatedCharactersAIs[0];
            var theme = WorldGeneration.instance.groundSectionInformation[ai.objectLogic.currentThemeIndex];
            // Every section of the theme in biome, sub-biome and section order.
            List<WorldGeneration.GroundSectionInfo> sections = theme.SelectMany(biome => biome).SelectMany(subBiome => subBiome).ToList();
            int from = sections.IndexOf(theme[1][0][4]);
            // Counts the sections with positive width from theme[1][0][4] up to, but not
            // including, theme[2][1][2].
            int between = sections.Skip(from).Take(sections.IndexOf(theme[2][1][2]) - from).Count(section => section.endPoint.x > section.startPoint.x);
            // The sum is every section in that range: biome 1 from index 4 to its end, all of
            // theme[2][0], and theme[2][1][0] and [1]. Being strictly less means at least one
            // zero-width section lies between and must not be counted.
            Assert.True(between < theme[1].Sum(subBiome => subBiome.Count) - 4 + theme[2][0].Count + 2, "sections without width lie between");

            int score = ai.GetTargetDistanceScore(new CharacterAI.GroundSectionNodeInfo(2, 1, 2, 3), new CharacterAI.GroundSectionNodeInfo(1, 0, 4, 0));

            // The score is the counted sections plus 3, the gap between the two nodes' last
            // arguments (3 and 0).
            Assert.Equal(between + 3, score);
            // Swapping the two nodes gives the same score.
            Assert.Equal(score, ai.GetTargetDistanceScore(new CharacterAI.GroundSectionNodeInfo(1, 0, 4, 0), new CharacterAI.GroundSectionNodeInfo(2, 1, 2, 3)));
        }
    }
}
