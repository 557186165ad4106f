/*
 * Randomises a generated character's look: a skin colour is drawn between two serialized colours
 * in HSV space, then an optional held item, hat, lower mask and upper mask are each picked by
 * weight, instantiated at the character's position and handed to CharacterLogic. All draws come
 * from the shared WorldGeneration generator in a fixed order: hue, saturation and value, then each
 * slot's choice, model and colour. Reordering these steps changes what the same generator state
 * produces. Awake must cache the sibling components before SetupCharacter runs.
 */
using UnityEngine;
using Random = System.Random;

public class CharacterSetup : MonoBehaviour
{
    private CharacterLogic characterLogic;
    private ObjectLogic objectLogic;

    [SerializeField]
    private Color skinColourMin;
    [SerializeField]
    private Color skinColourMax;

    [SerializeField]
    private WorldGenerationInfoClasses.InfoShort[] HeldItemOptions;
    [SerializeField]
    private WorldGenerationInfoClasses.InfoShort[] HatOptions;
    [SerializeField]
    private WorldGenerationInfoClasses.InfoShort[] MaskLowerOptions;
    [SerializeField]
    private WorldGenerationInfoClasses.InfoShort[] MaskUpperOptions;

    private void Awake()
    {
        characterLogic = this.GetComponent<CharacterLogic>();
        objectLogic = this.GetComponent<ObjectLogic>();
    }

    /// <summary>
    /// Colour, Held Item, Hat and Mask will be randomized based on options of this character
    /// </summary>
    public void SetupCharacter()
    {
        Random random = WorldGeneration.instance.generationRandom;


        //Approach to randomise hue based on the following link: https://stackoverflow.com/questions/20233041/generate-random-color-within-the-selected-range


        Color.RGBToHSV(skinColourMin, out float hMin, out float sMin, out float vMin);
        Color.RGBToHSV(skinColourMax, out float hMax, out float sMax, out float vMax);

        float h;
        float s;
        float v;

        //Calculate random hue
        if (hMin <= hMax)
        {
            h = hMin + (hMax - hMin) * (float)random.NextDouble();
        }
        else
        {
            // When min is above max the range wraps past 1. With hMin 0.9 and hMax 0.1 the span is
            // 0.2, a draw of 0.75 gives 1.05, and subtracting 1 yields 0.05.
            h = hMin + (hMax + 1 - hMin) * (float)random.NextDouble();
            if (h > 1)
            {
                h = h - 1;
            }
        }
        //Calculate random saturation
        if (sMin <= sMax)
        {
            s = sMin + (sMax - sMin) * (float)random.NextDouble();
        }
        else
        {
            // Saturation and value follow the same wrapping rule as hue.
            s = sMin + (sMax + 1 - sMin) * (float)random.NextDouble();
            if (s > 1)
            {
                s = s - 1;
            }
        }
        //Calculate random value
        if (vMin <= vMax)
        {
            v = vMin + (vMax - vMin) * (float)random.NextDouble();
        }
        else
        {
            v = vMin + (vMax + 1 - vMin) * (float)random.NextDouble();
            if (v > 1)
            {
                v = v - 1;
            }
        }

        //Set the colour
        UnityEngine.Color result = Color.HSVToRGB(h, s, v);
        objectLogic.ColourSkin(result, true);


        //Add held item
        if (HeldItemOptions.Length > 0)
        {
            // ChooseObject returns null for an empty-named option or when all weights are zero,
            // and then nothing is picked up.
            GameObject heldItem = ChooseObject(HeldItemOptions);
            if (heldItem != null)
            {
                heldItem.GetComponent<ObjectLogic>().SetupRandomization();
                characterLogic.PickupItem(heldItem.transform);
            }
        }
        //Change hat
        if (HatOptions.Length > 0)
        {
            GameObject hat = ChooseObject(HatOptions);
            if (hat != null)
            {
                hat.GetComponent<ObjectLogic>().SetupRandomization();
                characterLogic.SwitchHat(hat);
            }
        }
        //Change mask lower
        if (MaskLowerOptions.Length > 0)
        {
            GameObject maskLower = ChooseObject(MaskLowerOptions);
            if (maskLower != null)
            {
                maskLower.GetComponent<ObjectLogic>().SetupRandomization();
                // The second argument is false for the lower-mask pick and true for the upper-mask
                // pick below.
                characterLogic.SwitchMask(maskLower, false);
            }
        }
        //Change mask upper
        if (MaskUpperOptions.Length > 0)
        {
            GameObject maskUpper = ChooseObject(MaskUpperOptions);
            if (maskUpper != null)
            {
                maskUpper.GetComponent<ObjectLogic>().SetupRandomization();
                characterLogic.SwitchMask(maskUpper, true);
            }
        }
    }

    /// <summary>
    /// Makes a weighted pick by summing all probabilities, drawing an integer in [0, sum) and
    /// returning the first option whose running total exceeds it. With weights 1 and 3 the sum is
    /// 4, so a draw of 0 picks the first option and 1 to 3 pick the second. An empty-named winner
    /// yields null. Otherwise the prefab is loaded from Resources and instantiated at this
    /// transform with no rotation.
    /// </summary>
    private GameObject ChooseObject(WorldGenerationInfoClasses.InfoShort[] objectPool)
    {
        //Calculate the probability sum
        int probSum = 0;
        int currentProbability = 0;
        foreach (var option in objectPool)
        {
            probSum = probSum + option.probability;
        }
        // If every weight is 0, Next(0) returns 0 and no running total exceeds it, so the method
        // falls through to the log and returns null.
        int randomNumber = WorldGeneration.instance.generationRandom.Next(probSum);

        //Choose the object
        foreach (var option in objectPool)
        {
            currentProbability = currentProbability + option.probability;
            if (currentProbability > randomNumber)
            {
                if (option.name == "")
                {
                    return null;
                }
                else 
                {
                    var path = "";
                    var value = WorldGeneration.instance.objectInfoDictionary[option.name];
                    if (value.specification != "")
                    {
                        // The specification folder is inserted only when one is set, giving
                        // Prefabs/type/specification/name/name or Prefabs/type/name/name.
                        path = "Prefabs/" + value.type + "/" + value.specification + "/" + option.name + "/" + option.name;
                    }
                    else
                    {
                        path = "Prefabs/" + value.type + "/" + option.name + "/" + option.name;
                    }
                    //Set the model
                    int model = WorldGeneration.instance.generationRandom.Next(value.modelAmount);
                    //Set the colour
                    int colour = WorldGeneration.instance.generationRandom.Next(value.colourAmount[model]);
                    // The colour count is read for the chosen model, so the colour range depends
                    // on the model. Both indices are zero-padded to two digits, so model 3 and
                    // colour 12 give the suffix _03_12.
                    string modelString = "";
                    if (model <= 9)
                    {
                        modelString = "0" + model;
                    }
                    else
                    {
                        modelString = "" + model;
                    }
                    string colourString = "";
                    if (colour <= 9)
                    {
                        colourString = "0" + colour;
                    }
                    else
                    {
                        colourString = "" + colour;
                    }
                    path = path + "_" + modelString + "_" + colourString;
                    return Instantiate(Resources.Load(path) as GameObject, transform.position, Quaternion.identity);
                }
            }
        }

        Debug.Log("<color=#FFAA00FF>No object could be choosen.</color>");
        return null;
    }
}
