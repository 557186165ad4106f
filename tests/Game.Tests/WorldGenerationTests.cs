/*
 * Starts runs from the menu with a given seed text and checks the menu's seed handling, the
 * generated world's structure for every theme, and the default camera. It also checks that
 * generation repeats per seed, that sub-biomes are skipped under another generation info resource,
 * and how generated enemies look. Assertions that a Unity object is gone use == null inside
 * Assert.True, because Unity's overloaded equality reports destroyed objects as null while
 * Assert.Null checks only the reference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class WorldGenerationTests
{
    [Fact]
    public void MenuShowsARandomSeedAndStartsTheGameWithATypedNumber()
    {
        // Built with null, the run waits at the menu, and the shown seed must parse as a
        // non-negative long.
        using (GameRun run = new GameRun(null))
        {
            Assert.True(long.TryParse(Scenes.seedInput.text, out long shownSeed) && shownSeed >= 0);

            // The typed seed reaches GameSetup.worldSeed at once. One frame later, the game
            // scene's singletons exist and GameSetup is destroyed.
            Scenes.TypeSeedAndStart("4242");
            Assert.Equal(4242, GameSetup.instance.worldSeed);
            run.Frames(1);

            Assert.NotNull(GameLogic.instance);
            Assert.NotNull(WorldGeneration.instance);
            Assert.True(GameSetup.instance == null, "the world generation takes the seed and removes the menu's setup");
        }
    }

    [Fact]
    public void TextThatIsNotANumberClearsTheSeedFieldAndTheMenuStays()
    {
        using (GameRun run = new GameRun("abc"))
        {
            // Two frames after the text abc, the field is empty, the menu's GameSetup survives,
            // and no GameLogic exists.
            run.Frames(2);

            Assert.Equal("", Scenes.seedInput.text);
            Assert.True(GameSetup.instance != null);
            Assert.True(GameLogic.instance == null, "the game scene was loaded");
        }
    }

    [Fact]
    public void WorldIsBuiltOnEveryPlaneWithJoinedGroundAndSections()
    {
        using (GameRun run = new GameRun("12345"))
        {
            run.UntilGenerated();
            WorldGeneration world = WorldGeneration.instance;

            // Generation must log its finish and leave the progress text at 100.0%.
            Assert.Contains("Generation finished.", run.Log);
            Assert.Equal("Generating world.\n100.0%", Scenes.progressText.text);
            Assert.Equal(4, world.themeEmpties.Length);
            for (int t = 0; t < 4; t++)
            {
                Transform planes = world.themeEmpties[t].transform.Find("PlaneObjects");
                // Each theme has four numbered planes plus BackgroundPlane, in that child order.
                Assert.Equal(new[] { "Plane00", "Plane01", "Plane02", "Plane03", "BackgroundPlane" }, Children(planes).Select(plane => plane.name));
                foreach (Transform plane in Children(planes))
                {
                    // Sorted by x, the ground pieces must number more than 10. Each piece's start
                    // point must meet the previous piece's end point within 0.001 in x and y,
                    // since the Vector2 cast drops z.
                    GroundObjectLogic[] pieces = plane.Find("Ground").GetComponentsInChildren<GroundObjectLogic>().OrderBy(piece => piece.transform.position.x).ToArray();
                    Assert.True(pieces.Length > 10);
                    for (int i = 1; i < pieces.Length; i++)
                    {
                        Vector3 start = pieces[i].transform.position + pieces[i].groundStartPoint;
                        Vector3 end = pieces[i - 1].transform.position + pieces[i - 1].groundEndPoint;
                        Assert.True(((Vector2)(start - end)).magnitude < 0.001f, "ground pieces are not joined at " + start);
                    }
                }

                // The sections, flattened biome by biome and sub-biome by sub-biome, must chain
                // end to start within 0.01. Each section keeps five plane states, one per plane
                // object, and at least one section is Full on some plane.
                WorldGeneration.GroundSectionInfo[] sections = world.groundSectionInformation[t].SelectMany(biome => biome.SelectMany(subBiome => subBiome)).ToArray();
                for (int i = 1; i < sections.Length; i++)
                {
                    Assert.True((sections[i].startPoint - sections[i - 1].endPoint).magnitude < 0.01f, "ground sections leave a gap at " + sections[i].startPoint);
                }
                Assert.All(sections, section => Assert.Equal(5, section.statePerPlane.Length));
                Assert.Contains(sections, section => section.statePerPlane.Contains(WorldGeneration.GroundSectionStates.Full));

                // Each theme has three boundary objects and four background objects. The theme
                // named Forest expects the first hex colour, and every other theme the second.
                Assert.Equal(3, world.themeEmpties[t].transform.Find("BoundaryObjects").childCount);
                Assert.Equal(4, world.themeEmpties[t].transform.Find("BackgroundObjects").childCount);
                ColorUtility.TryParseHtmlString(world.themeEmpties[t].name == "Forest" ? "#87CEEB" : "#F4C27A", out Color expected);
                Assert.Equal(expected, world.themeBackgroundColours[t]);
            }
            Assert.NotEmpty(world.generatedCharactersAIs);

            // The one camera in globalEmpty without PlayerCameraLogic is the default camera. It
            // sits 4 above and at z -6 from the start of the middle section of theme 0, biome 1,
            // sub-biome 1; with 7 sections, that is index 3.
            Camera defaultCamera = world.globalEmpty.GetComponentsInChildren<Camera>().Single(camera => camera.GetComponent<PlayerCameraLogic>() == null);
            List<WorldGeneration.GroundSectionInfo> spawningGround = world.groundSectionInformation[0][1][1];
            Vector2 spawningPoint = spawningGround[spawningGround.Count / 2].startPoint;
            Assert.Equal(new Vector3(spawningPoint.x, spawningPoint.y + 4f, -6f), defaultCamera.transform.position);
            Assert.Equal(world.themeBackgroundColours[0], defaultCamera.backgroundColor);
        }
    }

    [Fact]
    public void SameSeedGivesTheSameWorldAndAnotherSeedAnother()
    {
        // Each WorldOf call builds and disposes its own run, so three separate generations are
        // compared.
        string first = WorldOf("123456789");
        Assert.Equal(first, WorldOf("123456789"));
        Assert.NotEqual(first, WorldOf("987654321"));
    }

    /// <summary>
    /// Fingerprints a world as every ObjectLogic's name and position across all themes, joined with
    /// semicolons. Any moved, renamed, added or missing object changes the string.
    /// </summary>
    static string WorldOf(string seed)
    {
        using (GameRun run = new GameRun(seed))
        {
            run.UntilGenerated();
            return string.Join(";", WorldGeneration.instance.themeEmpties.SelectMany(theme =>
                theme.GetComponentsInChildren<ObjectLogic>().Select(objectLogic => objectLogic.name + objectLogic.transform.position)));
        }
    }

    [Fact]
    public void SubBiomesBeyondTheBiomeSizeAndExcludedEdgeSubBiomesAreSkipped()
    {
        // Swaps the private static worldGenerationInfoPath to TestWorldGenerationInfo before the
        // run, and restores it in finally so later tests see the original value even if this test
        // fails.
        FieldInfo infoPath = typeof(WorldGeneration).GetField("worldGenerationInfoPath", BindingFlags.Static | BindingFlags.NonPublic);
        object shippedPath = infoPath.GetValue(null);
        infoPath.SetValue(null, "TestWorldGenerationInfo");
        try
        {
            using (GameRun run = new GameRun("12345"))
            {
                run.UntilGenerated();
                List<List<List<WorldGeneration.GroundSectionInfo>>> theme = WorldGeneration.instance.groundSectionInformation[0];
                // With that info, theme 0 has three biomes holding 1, 2 and 1 sub-biomes.
                Assert.Equal(new[] { 1, 2, 1 }, theme.Select(biome => biome.Count));
            }
        }
        finally
        {
            infoPath.SetValue(null, shippedPath);
        }
    }

    [Fact]
    public void EnemiesGetSkinItemHatAndMasksFromTheirOptions()
    {
        using (GameRun run = new GameRun("12345"))
        {
            run.UntilGenerated();

            List<string> masks = new List<string>();
            foreach (CharacterAI enemy in WorldGeneration.instance.generatedCharactersAIs)
            {
                CharacterSetup setup = enemy.GetComponent<CharacterSetup>();
                // Compares the enemy's skin colour with the private skinColourMin and
                // skinColourMax channel by channel in HSV, with 0.001 slack each. Hue, saturation
                // and value must each lie between the two bounds' values.
                Color.RGBToHSV(Field<Color>(setup, "skinColourMin"), out float minHue, out float minSaturation, out float minValue);
                Color.RGBToHSV(Field<Color>(setup, "skinColourMax"), out float maxHue, out float maxSaturation, out float maxValue);
                Color.RGBToHSV(enemy.objectLogic.skinColour, out float hue, out float saturation, out float value);
                Assert.InRange(hue, minHue - 0.001f, maxHue + 0.001f);
                Assert.InRange(saturation, minSaturation - 0.001f, maxSaturation + 0.001f);
                Assert.InRange(value, minValue - 0.001f, maxValue + 0.001f);

                Assert.StartsWith("BeginnersStick", enemy.characterLogic.currentHeldItem.name);
                // Only direct Head children that carry ObjectLogic count as worn items. An
                // EyeMask's first sprite must sort at -1000 and a Bandana's at -4000, and anything
                // else must be a StrawHat.
                foreach (Transform worn in Children(enemy.transform.Find("Head")).Where(child => child.GetComponent<ObjectLogic>() != null))
                {
                    int sortingOrder = worn.GetComponentsInChildren<SpriteRenderer>()[0].sortingOrder;
                    if (worn.name.StartsWith("EyeMask")) Assert.Equal(-1000, sortingOrder);
                    else if (worn.name.StartsWith("Bandana")) Assert.Equal(-4000, sortingOrder);
                    else Assert.StartsWith("StrawHat", worn.name);
                    masks.Add(worn.name);
                }
            }
            // With seed 12345, at least one enemy wears an eye mask.
            Assert.Contains(masks, name => name.StartsWith("EyeMask"));
        }
    }

    /// <summary>
    /// Enumerating a Transform yields only its direct children, in sibling order, which the plane
    /// name order check depends on.
    /// </summary>
    static IEnumerable<Transform> Children(Transform parent)
    {
        return parent.Cast<Transform>();
    }

    /// <summary>
    /// Reads a private instance field by name through reflection, unlike the Field helper in
    /// PlayerTests, which reads public properties.
    /// </summary>
    static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }
}
