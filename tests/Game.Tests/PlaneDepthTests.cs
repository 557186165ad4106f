/*
 * Checks what a plane change does to a character, its held item, trail and particle gradients and
 * generated ground. It covers sorting layers, colours and physics layers, and the test at the end
 * checks that transparency and rendering toggles reach child objects. Expected colours come from
 * GameLogic.planeBrightnessLossFraction. Brightness is 1 minus that fraction times the plane
 * index, and it scales red, green and blue while leaving alpha as it was.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlaneDepthTests
{
    [Fact]
    public void PlaneChangeMovesSortingLayersDarkensColoursAndSetsLayersWithHeldItems()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            run.Frames(40);
            GameObject stick = player.currentHeldItem;
            Color stickColour = stick.GetComponent<ObjectLogic>().regularSpriteRenderers[0].baseColour;
            int plane = player.objectLogic.currentPlaneIndex;
            // The neighbouring plane: one lower unless on plane 0.
            int target = plane > 0 ? plane - 1 : plane + 1;

            // The axis value, target - plane, is 1 or -1.
            run.Hold("Keyboard_AxisVertical", target - plane, 2);
            run.Frames(2);

            // With a fraction of 0.1 and a target of 1 this is 0.9.
            float brightness = 1f - GameLogic.planeBrightnessLossFraction * target;
            Assert.Equal(target, player.objectLogic.currentPlaneIndex);
            Assert.Equal(target, stick.GetComponent<ObjectLogic>().currentPlaneIndex);
            // Layer names are "Plane0" + plane + "_" + depth: the body takes 4, the glasses 3 and
            // the held item 2.
            Assert.Equal("Plane0" + target + "_4", player.transform.Find("Body").GetComponent<SpriteRenderer>().sortingLayerName);
            Assert.Equal("Plane0" + target + "_3", player.transform.Find("Head/Glasses").GetComponent<SpriteRenderer>().sortingLayerName);
            Assert.Equal("Plane0" + target + "_2", stick.GetComponent<SpriteRenderer>().sortingLayerName);
            Color skin = player.objectLogic.skinColour;
            Assert.Equal(new Color(skin.r * brightness, skin.g * brightness, skin.b * brightness, skin.a), player.transform.Find("Body").GetComponent<SpriteRenderer>().color);
            Assert.Equal(new Color(stickColour.r * brightness, stickColour.g * brightness, stickColour.b * brightness, stickColour.a), stick.GetComponent<SpriteRenderer>().color);
            int layer = LayerMask.NameToLayer("Plane0" + target);
            // The root, each of its direct children and the held item all take the target plane's
            // physics layer.
            Assert.All(player.transform.Cast<Transform>().Append(player.transform).Append(stick.transform), part => Assert.Equal(layer, part.gameObject.layer));
        }
    }

    [Fact]
    public void PlaneChangeDarkensEveryColourKeyOfTrailAndParticleGradients()
    {
        using (GameRun run = new GameRun())
        {
            run.UntilGenerated();
            GameObject effect = new GameObject("Effect");
            Gradient keys = Keys(new Color(1f, 0f, 0f, 1f), new Color(0f, 1f, 0f, 1f), new Color(0f, 0f, 1f, 1f));
            Gradient minKeys = Keys(new Color(1f, 1f, 0f, 1f), new Color(0f, 1f, 1f, 1f), new Color(1f, 0f, 1f, 1f));
            Gradient maxKeys = Keys(new Color(0.5f, 0.5f, 0.5f, 1f), new Color(1f, 1f, 1f, 1f), new Color(0.2f, 0.4f, 0.6f, 1f));
            TrailRenderer trail = effect.AddComponent<TrailRenderer>();
            trail.colorGradient = keys;
            ParticleSystem particles = effect.AddComponent<ParticleSystem>();
            effect.AddComponent<ParticleSystemRenderer>();
            ParticleSystem.MainModule main = particles.main;
            main.startColor = new ParticleSystem.MinMaxGradient { gradient = keys, gradientMin = minKeys, gradientMax = maxKeys };

            // A bare object moved straight to plane 1, so the brightness is 1 minus one fraction.
            effect.AddComponent<ObjectLogic>().ChangePlane(1, false);

            float brightness = 1f - GameLogic.planeBrightnessLossFraction;
            void AssertDarkened(Gradient original, Gradient darkened)
            {
                // Every colour key must be scaled with its alpha and time unchanged, for the trail
                // and for all three start-colour gradients.
                Assert.Equal(original.colorKeys.Select(key => (new Color(key.color.r * brightness, key.color.g * brightness, key.color.b * brightness, key.color.a), key.time)),
                             darkened.colorKeys.Select(key => (key.color, key.time)));
            }
            AssertDarkened(keys, trail.colorGradient);
            AssertDarkened(keys, particles.main.startColor.gradient);
            AssertDarkened(minKeys, particles.main.startColor.gradientMin);
            AssertDarkened(maxKeys, particles.main.startColor.gradientMax);
        }
    }

    [Fact]
    public void GroundOnTheBackgroundPlaneTakesTheBackgroundLayersAndIsDarkest()
    {
        using (GameRun run = new GameRun())
        {
            run.UntilGenerated();
            Transform planes = WorldGeneration.instance.themeEmpties[0].transform.Find("PlaneObjects");
            // Compares the first sprite of the front ground with the first sprite of the
            // background ground.
            SpriteRenderer front = planes.Find("Plane00/Ground").GetComponentsInChildren<SpriteRenderer>()[0];
            SpriteRenderer back = planes.Find("BackgroundPlane/Ground").GetComponentsInChildren<SpriteRenderer>()[0];

            Assert.Equal("Plane00_1", front.sortingLayerName);
            // The background plane sorts as Plane08. It is darkened by planeAmount fractions, more
            // than any numbered plane, and its ground has no colliders.
            Assert.Equal("Plane08_1", back.sortingLayerName);
            float brightness = 1f - GameLogic.planeBrightnessLossFraction * WorldGeneration.instance.planeAmount;
            Assert.Equal(new Color(front.color.r * brightness, front.color.g * brightness, front.color.b * brightness, front.color.a), back.color);
            Assert.Empty(planes.Find("BackgroundPlane/Ground").GetComponentsInChildren<Collider2D>());
        }
    }

    [Fact]
    public void TransparencyAndRenderingReachEveryRendererAndChildObject()
    {
        using (GameRun run = new GameRun())
        {
            CharacterLogic player = run.JoinKeyboardPlayer();
            SpriteRenderer glasses = player.transform.Find("Head/Glasses").GetComponent<SpriteRenderer>();
            SpriteRenderer stick = player.currentHeldItem.GetComponent<SpriteRenderer>();

            // With every flag set, an alpha of 0.4 reaches the glasses, the held item, the body
            // and the hurt colour.
            player.objectLogic.SetTransparency(0.4f, true, true, true, true);
            Assert.Equal(0.4f, glasses.color.a);
            Assert.Equal(0.4f, stick.color.a);
            Assert.Equal(0.4f, player.transform.Find("Body").GetComponent<SpriteRenderer>().color.a);
            Assert.Equal(0.4f, player.objectLogic.depthAdjustedSkinHurtColour.a);

            player.objectLogic.SetRendering(false, true, true, true, true);
            Assert.All(player.GetComponentsInChildren<SpriteRenderer>(), sprite => Assert.False(sprite.enabled));
            Assert.False(stick.enabled);
            // Turning rendering back on with the last flag false shows the glasses but leaves the
            // held item hidden.
            player.objectLogic.SetRendering(true, true, true, true, false);
            Assert.True(glasses.enabled);
            Assert.False(stick.enabled);
        }
    }

    static Gradient Keys(params Color[] colours)
    {
        Gradient gradient = new Gradient();
        // Colour keys at times 0, 0.5 and 1 for three colours. The two alpha keys are default
        // structs, both with alpha 0 at time 0.
        gradient.SetKeys(colours.Select((colour, i) => new GradientColorKey(colour, i * 0.5f)).ToArray(), new GradientAlphaKey[2]);
        return gradient;
    }
}
