/*
 * Builds a layered 2D world from one 64-bit seed and from JSON info files loaded through
 * Resources. Awake derives the seeded generator and the noise offsets. Generate starts
 * GenerateWorld, which runs GenerateTheme for each theme; that runs GenerateEdgeBiome or
 * GenerateBiome, and each of those ends in GenerateSubBiome. GenerateSubBiome lays ground pieces
 * along a Perlin path, copies them onto every depth plane, cuts the ground into sections via
 * CreateSubBiomeMesh and places objects on free sections via FillSubBiome. All steps share the
 * current indices, the ground position and one generator, so their call order decides what a seed
 * produces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;
using TMPro;

/// <summary>
/// Runs as a single scene instance reachable through instance. Other code reads the generated theme
/// containers, colours, section grid and seeded generator through its public getters.
/// </summary>
public class WorldGeneration : MonoBehaviour
{
    // Singleton.
    public static WorldGeneration instance { get; private set; }
    /// <summary>
    /// Prepares everything Generate relies on: seed-derived values, the object catalogue, arrays
    /// sized by planeAmount and themeAmount, and the structural prefabs. The inspector values for
    /// planeAmount and themeAmount must be final when this runs, because the arrays created here
    /// are never resized afterwards.
    /// </summary>
    private void Awake()
    {
        // Creating singleton instance.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.Log("<color=#FFAA00FF>Singleton \"WorldGeneration\" was instantiated multiple times.</color>");
            Destroy(gameObject);
        }

        // Setting plane amount.
        if (planeAmount > maxPlaneAmount || planeAmount < 1)
        {
            // Out-of-range values fall back to the maximum instead of being clamped, so both 0 and
            // 12 become 8.
            planeAmount = maxPlaneAmount;
            Debug.Log("<color=#FFAA00FF>Invalid plane amount!.</color>");
        }
        
        // Initializing with safe values.
        GameSetup setup = GameSetup.instance;
        // A seed handed over by GameSetup wins over both random generation and the inspector
        // value. Its GameObject is destroyed after reading, so the handed-over seed is consumed
        // once. With no GameSetup and random generation off, the inspector seed is used unchanged.
        if (setup != null)
        {
            seed = setup.worldSeed;
            Destroy(setup.gameObject);
        }
        else if (doGenerateRandomSeed)
        {
            // NextDouble lies in [0, 1), so the scaled and cast seed is never negative; negative
            // seeds can only come from GameSetup or the inspector.
            Random random = new Random();
            seed = (long)(random.NextDouble() * Int64.MaxValue);
        }
        // The eight seed bytes feed three overlapping 32-bit reads: Perlin X uses bytes 0 to 3,
        // the generation seed uses bytes 2 to 5 and Perlin Y uses bytes 4 to 7. Every byte of the
        // seed therefore affects at least one derived value, and neighbouring values share two
        // bytes.
        byte[] seedBytes = BitConverter.GetBytes(seed);
        generationSeed = BitConverter.ToInt32(seedBytes, generationSeedOffset);
        int perlinSeedXInt = BitConverter.ToInt32(seedBytes, perlinSeedXOffset);
        int perlinSeedYInt = BitConverter.ToInt32(seedBytes, perlinSeedYOffset);
        // Each 32-bit value is negated and divided by this constant, so the full int range maps to
        // about -100000 to +100000 in noise space. GenerateSubBiome adds its per-piece and
        // per-theme offsets to these bases.
        float perlinSeedDivisor = 21474f;
        perlinSeedX = -perlinSeedXInt / perlinSeedDivisor;
        perlinSeedY = -perlinSeedYInt / perlinSeedDivisor;
        
        // All layout randomness goes through this one generator. Reordering or adding calls to it
        // anywhere in the generation coroutines changes the world a given seed produces.
        generationRandom = new Random(generationSeed);
        
        // With slopeGroundPieceAmount 4 this gives nine slots: four downhill pieces, one flat
        // piece and four uphill pieces. GetGroundPiecePrefabs refills them for each ground type.
        groundPiecePrefabs = new GameObject[slopeGroundPieceAmount * 2 + 1];
        
        // Generating dictionary.
        WorldGenerationObjectsInfo jsonObjectInstance = JsonUtility.FromJson<WorldGenerationObjectsInfo>(Resources.Load<TextAsset>(worldGenerationInfoPath + "/" + "ObjectsInfo").text);
        // Maps each catalogue entry name to its details, and GetNewObject looks objects up here by
        // the names in the sub-biome lists. Dictionary.Add throws on a repeated key, so entry
        // names in ObjectsInfo must be unique.
        objectInfoDictionary = new Dictionary<string, WorldGenerationObjectsInfo.details>();
        foreach (WorldGenerationObjectsInfo.Entry entry in jsonObjectInstance.entries)
        {
            objectInfoDictionary.Add(entry.name, entry.details);
        }
        
        // With a section length of 1.0 this is one section per world unit. FillSubBiome and
        // CreateSubBiomeMesh use it to turn widths into section counts.
        groundSectionsPerDistanceUnit = 1 / groundSectionLength;
        // Holds one counter per regular plane for reservations that ran past the end of a
        // sub-biome. Index 0 is set explicitly, and the rest start at the array default of 0.
        lastBiomeReservedSections = new int[planeAmount];
        lastBiomeReservedSections[0] = 0;
        // Filled per theme from the theme's hex colour. An entry stays at the Color default when
        // its string fails to parse.
        themeBackgroundColours = new Color[themeAmount];
        
        // Loads the structural prefabs during Awake, so they are available before Generate
        // instantiates anything.
        GetPrefabs();
    }
    
    // Adjustable general values.
    [SerializeField]
    private bool doGenerateRandomSeed = true;
    /// <summary>
    /// Used only when no GameSetup exists and random generation is off; otherwise Awake overwrites
    /// it.
    /// </summary>
    [SerializeField] 
    private long seed;
    /// <summary>
    /// Number of regular depth planes. Awake forces it into the range 1 to maxPlaneAmount.
    /// </summary>
    [SerializeField]
    public int planeAmount = 4;
    /// <summary>
    /// Number of themes, stacked vertically. Each theme also gets an equal share of the overall
    /// progress.
    /// </summary>
    [SerializeField]
    public int themeAmount = 4;
    /// <summary>
    /// When on, an extra plane with index planeAmount is built. It receives collider-free copies of
    /// the ground and may hold background objects.
    /// </summary>
    [SerializeField]
    private bool doGenerateBackgroundPlane = true;
    
    // Adjustable debug values.
    [SerializeField]
    private bool doSpawnObjectsAndCharacters = true;
    [SerializeField]
    private bool doRandomizeThemeOrder = true;
    [SerializeField]
    private bool doRandomizeBiomeOrder = true;
    [SerializeField]
    private bool doRandomizeSubBiomeOrder = true;
    /// <summary>
    /// When on, themes are taken once each from the shuffled catalogue before random repeats fill
    /// any remaining slots.
    /// </summary>
    [SerializeField]
    private bool doGuaranteeUniqueThemes = true;
    /// <summary>
    /// When on, each biome with a non-negative probability is placed once before the weighted draw
    /// fills the rest, as long as slots remain.
    /// </summary>
    [SerializeField]
    private bool doGuaranteeAllBiomes = true;
    /// <summary>
    /// Same guarantee as for biomes, applied to each biome's queue of sub-biomes.
    /// </summary>
    [SerializeField]
    private bool doGuaranteeAllSubBiomes = true;
    /// <summary>
    /// Read on every refresh by DebugDrawNavMesh, so it can be toggled while the game runs.
    /// </summary>
    [SerializeField]
    private bool debugDrawNavMesh;
    /// <summary>
    /// Receives percentage updates during generation and is disabled when generation finishes.
    /// </summary>
    [SerializeField]
    private TMP_Text tempProgressText;
    
    // Private general values.
    private int generationSeed;
    // Offsets of the little endian encoded int32 in the int64 seed.
    private static int generationSeedOffset = 2;
    /// <summary>
    /// Byte offsets into the seed for the Perlin X and Y bases. Together with the generation seed
    /// offset they overlap as described in Awake.
    /// </summary>
    private static int perlinSeedXOffset = 0;
    private static int perlinSeedYOffset = 4;
    /// <summary>
    /// Base noise coordinates. GenerateSubBiome advances X per ground piece and offsets Y per
    /// theme.
    /// </summary>
    private float perlinSeedX;
    private float perlinSeedY;
    
    /// <summary>
    /// Name of the theme being generated. It is used in the resource paths for sub-biomes and
    /// characters.
    /// </summary>
    private string currentGeneratedThemeName = "";
    /// <summary>
    /// Index of the theme being generated. It selects the theme's empty, its section grid, its
    /// vertical offset and its noise row.
    /// </summary>
    private int currentGeneratedThemeIndex;
    /// <summary>
    /// Name of the biome being generated. GenerateEdgeBiome uses it in the resource path of the
    /// chosen edge sub-biome.
    /// </summary>
    private string currentGeneratedBiomeName = "";
    /// <summary>
    /// Index into the theme's biome lists: 0 is the opening edge biome, 1 up to the biome count are
    /// the regular biomes, and the last index is the closing edge biome.
    /// </summary>
    private int currentGeneratedBiomeIndex;
    /// <summary>
    /// Position of the sub-biome within its biome. CreateSubBiomeMesh and FillSubBiome use it to
    /// address that sub-biome's section list.
    /// </summary>
    private int currentGeneratedSubBiomeIndex;
    
    /// <summary>
    /// Start point of the next ground piece. Each placed piece moves it to its own end point, so
    /// the ground stays continuous across the sub-biomes and biomes of one theme.
    /// </summary>
    private Vector3 currentGroundPosition = Vector3.zero;
    
    // Private progress variables.
    private float generationProgress = 0;
    private float currentThemeGenerationProgress = 0;
    private float currentBiomeGenerationProgress = 0;
    /// <summary>
    /// Share of one theme in the whole world, 1 / themeAmount.
    /// </summary>
    private float currentThemeProgressWorth = 0;
    /// <summary>
    /// Share of one biome in its theme, 1 / (regular biomes + 2 edge biomes).
    /// </summary>
    private float currentBiomeProgressWorth = 0;
    /// <summary>
    /// Share of one sub-biome, or one filler, in its biome.
    /// </summary>
    private float currentSubBiomeProgressWorth = 0;
    
    /// <summary>
    /// Structural prefabs loaded by GetPrefabs, used for plane objects, theme roots, global objects
    /// and boundaries.
    /// </summary>
    private GameObject planePrefab;
    private GameObject themePrefab;
    private GameObject globalObjectsPrefab;
    private GameObject boundaryPrefab;
    /// <summary>
    /// Ground prefabs of the current ground type, ordered Ground_Down03 to Ground_Down00 in slots 0
    /// to 3, Ground_Flat in slot 4 and Ground_Up00 to Ground_Up03 in slots 5 to 8.
    /// </summary>
    private GameObject[] groundPiecePrefabs;
    
    /// <summary>
    /// Count of ground pieces laid so far across all themes. It moves the noise sample point, so
    /// each piece samples a new point.
    /// </summary>
    private int overallGroundPieceAmount;
    
    private int[] lastBiomeReservedSections;
    
    /// <summary>
    /// Start point of every theme's ground. Themes differ only in Y, by verticalThemDistance per
    /// theme index.
    /// </summary>
    public static float generationStartPointX { get; private set; } = -8000;
    public static float generationStartPointY { get; private set; } = -8000;

    /// <summary>
    /// World length of one ground section. It is also the step used to split ground lines in
    /// CreateSubBiomeMesh.
    /// </summary>
    private static float groundSectionLength = 1.0f;
    private float groundSectionsPerDistanceUnit;

    /// <summary>
    /// Free sections reserved on the same plane after each placed scenery object, so that sceneries
    /// on one plane never touch.
    /// </summary>
    private static int reservedSectionsAfterScenery = 1;
    
    // Background value.
    private static int backgroundAmount = 4;
    private static float backgroundPieceWidth = 32;
    /// <summary>
    /// Layer j sits at depth (j + 1) times this distance and is scaled by backgroundScaleFactor
    /// times that depth.
    /// </summary>
    private static float backgroundDistance = 128;
    private static float backgroundScaleFactor = 0.125f;
    private static float backgroundYOffset = -32;
    /// <summary>
    /// Extra width tiled beyond both ends of a theme's ground, so the background stays covered past
    /// the playable span.
    /// </summary>
    private static float backgroundSpaceBuffer = 2048;
    
    // Boundary values.
    private static float boundaryHeightOrDepth = 400;
    /// <summary>
    /// Thickness of each boundary collider. Boundaries are offset by half of it, so their inner
    /// faces meet the ends of the ground.
    /// </summary>
    private static float boundaryThickness = 64;

    /// <summary>
    /// Count of downhill variants and also of uphill variants; a sub-biome's maxIncline must lie
    /// between 0 and this value.
    /// </summary>
    private static int slopeGroundPieceAmount = 4;
    
    /// <summary>
    /// Upper limit for planeAmount, also used in the scenery chance check in FillSubBiome.
    /// </summary>
    public static int maxPlaneAmount { get; private set; } = 8;
    /// <summary>
    /// Z spacing between regular planes: plane p sits at p * planeDistance.
    /// </summary>
    public static float planeDistance = 1.5f;
    /// <summary>
    /// Extra depth from the last regular plane to the background plane.
    /// </summary>
    private static float backgroundPlaneDistance = 4.5f;
    /// <summary>
    /// Y spacing between theme roots and between their ground start points.
    /// </summary>
    private static float verticalThemDistance = 2000;
    
    // Persistent between coroutines because of nullcheck delay.
    private GroundSectionInfo previousSubBiomeLastGroundSectionInfo = null;
    
    /// <summary>
    /// Ground pieces in each edge sub-biome; fillers get fillerBiomeSize pieces.
    /// </summary>
    private static int edgeBiomeSize = 4;
    private static int fillerBiomeSize = 1;

    /// <summary>
    /// The AI start offsets handed out in GenerateWorld cycle from 0 to one below this value.
    /// </summary>
    private static int maxFixedUpdateAIOffset = 50;
    
    // Returns an empty for each theme which is the immediate parent of various groups and lists the objects for each theme.
    public GameObject[] themeEmpties { get; private set; }
    
    // Returns an empty which is the immediate parent of various groups and objects that persist across all themes.
    public GameObject globalEmpty { get; private set; }

    /// <summary>
    /// Recreated at the start of GenerateWorld. FillSubBiome adds only characters that pass their
    /// spawn roll, and GenerateWorld starts them all once every theme is done.
    /// </summary>
    public List<CharacterAI> generatedCharactersAIs;

    // Random number generator containing the world's generation seed.
    public System.Random generationRandom { get; private set; }
    
    // Stores the information of every world generation object required for instantiation at specific events.
    // Inner dictionary: A certain object's name, intended to be its resources file location, followed by the number of available sprites.
    public Dictionary<string, WorldGenerationObjectsInfo.details> objectInfoDictionary { get; private set; }
    
    /// <summary>
    /// Indexed as [theme][biome][sub-biome][section]. In each theme, biome 0 and the last biome are
    /// the edge biomes.
    /// </summary>
    public List<List<List<WorldGeneration.GroundSectionInfo>>>[] groundSectionInformation {get; private set;}

    /// <summary>
    /// One colour per theme, filled from the theme info once the theme is generated.
    /// </summary>
    public Color[] themeBackgroundColours { get; private set; }

    /// <summary>
    /// Resources folder holding ObjectsInfo, Themes and the per-theme biome and sub-biome files.
    /// </summary>
    private static string worldGenerationInfoPath = "WorldGenerationInfo";
    
    // Determines the distance between each noise sample for the ground's pseudo-random generation.
    private static float noiseSampleDistance = 0.2f;

    /// <summary>
    /// One fixed-length part of a walkable ground line, with its state on each plane. The
    /// statePerPlane length equals the number of planes whose ground was built: the regular planes
    /// plus the background plane when it is enabled.
    /// </summary>
    public class GroundSectionInfo
    {
        public Vector2 startPoint;
        public Vector2 midPoint;
        public Vector2 endPoint;
        public GroundSectionStates[] statePerPlane;
    }

    /// <summary>
    /// A chosen biome with its loaded info and the number of non-filler sub-biomes it will get.
    /// </summary>
    private class BiomeInfoNameLength
    {
        public WorldGenerationInfoClasses.BiomeInfo info { get; private set; }
        public string name { get; private set; }
        public int length { get; private set; }

        public BiomeInfoNameLength(WorldGenerationInfoClasses.BiomeInfo newInfo, string newName, int newLength)
        {
            info = newInfo;
            name = newName;
            length = newLength;
        }
    }

    /// <summary>
    /// A chosen sub-biome paired with its biome's filler, which GenerateTheme places directly
    /// before it.
    /// </summary>
    private class SubBiomeAndFillerSubBiomeInfo
    {
        public WorldGenerationInfoClasses.SubBiomeInfo info { get; private set; }
        public WorldGenerationInfoClasses.SubBiomeInfo fillerInfo { get; private set; }

        public SubBiomeAndFillerSubBiomeInfo(WorldGenerationInfoClasses.SubBiomeInfo newInfo, WorldGenerationInfoClasses.SubBiomeInfo newFillerInfo)
        {
            info = newInfo;
            fillerInfo = newFillerInfo;
        }
    }

    /// <summary>
    /// Per-plane section state, written and read by FillSubBiome. Only Free sections accept new
    /// objects; scenery turns its sections Full and the ones after it Reserved, and
    /// CreateSubBiomeMesh marks line ends Unusable.
    /// </summary>
    public enum GroundSectionStates
    {
        // Free, not required when in free plane space.
        Free,
        
        // Is full and can be reserved, therefore requires scenery.
        Full,
        
        // Reserved, therefore requires scenery.
        Reserved,
        
        // Empty and permanently unfillable.
        Unusable
    }

    /// <summary>
    /// Entry point for other code. Awake must have run first, because generation depends on the
    /// generator, arrays and prefabs it prepares.
    /// </summary>
    public void Generate()
    {
        StartCoroutine(GenerateWorld());
    }

    /// <summary>
    /// Loads each prefab only if the field is still empty, so repeated calls do not load it again.
    /// </summary>
    void GetPrefabs()
    {
        if (planePrefab == null)
        {
            planePrefab = (GameObject)Resources.Load(planePrefabPath);
        }
        if (themePrefab == null)
        {
            themePrefab = (GameObject)Resources.Load(themePrefabPath);
        }
        if (globalObjectsPrefab == null)
        {
            globalObjectsPrefab = (GameObject)Resources.Load(globalObjectsPrefabPath);
        }
        if (boundaryPrefab == null)
        {
            boundaryPrefab = (GameObject)Resources.Load(boundaryPrefabPath);
        }
    }

    private static string planePrefabPath = "Prefabs/SceneStructure/Plane";
    private static string themePrefabPath = "Prefabs/SceneStructure/Theme";
    private static string globalObjectsPrefabPath = "Prefabs/SceneStructure/GlobalObjects";
    private static string boundaryPrefabPath = "Prefabs/Boundary";
    
    // Stores the prefabs of all ground pieces for the entire used slopeGroundPieceAmount.
    void GetGroundPiecePrefabs(string groundType)
    {
        // Overwrites the shared groundPiecePrefabs array in place, so the previous ground type's
        // prefabs are replaced for every sub-biome. Resource names pad indices below 10 with a
        // zero; for example, i = 3 loads Ground_Down03 of the given type.
        int counter = 0;

        // Downhill pieces are loaded in reverse order, so Ground_Down00 lands in slot 3, right
        // next to the flat piece in slot 4.
        for (var i = slopeGroundPieceAmount - 1; i >= 0; i--)
        {
            if (i <= 9)
            {
                groundPiecePrefabs[counter] = (GameObject)Resources.Load("Prefabs/Ground/" + groundType + "/" + "Ground_Down" + "0" + i + "_" + groundType);
            }
            else
            {
                groundPiecePrefabs[counter] = (GameObject)Resources.Load("Prefabs/Ground/" + groundType + "/" + "Ground_Down" + i + "_" + groundType);
            }

            counter++;
        }
        
        // The flat piece takes the middle slot, slopeGroundPieceAmount, which is what
        // GenerateSubBiome centres its incline range on.
        groundPiecePrefabs[counter] = (GameObject)Resources.Load("Prefabs/Ground/" + groundType + "/" + "Ground_Flat_" + groundType);
        
        counter++;
        
        // Uphill pieces are loaded in forward order, so Ground_Up00 follows the flat piece
        // directly.
        for (var i = 0; i < slopeGroundPieceAmount; i++)
        {
            if (i <= 9)
            {
                groundPiecePrefabs[counter] = (GameObject)Resources.Load("Prefabs/Ground/" + groundType + "/" + "Ground_Up" + "0" + i + "_" + groundType);
            }
            else
            {
                groundPiecePrefabs[counter] = (GameObject)Resources.Load("Prefabs/Ground/" + groundType + "/" + "Ground_Up" + i + "_" + groundType);
            }

            counter++;
        }
    }
    
    /// <summary>
    /// Prepares per-theme storage and the global parent, selects the themes, and waits for each
    /// theme to finish before starting the next, so themes never overlap. It then hides the
    /// progress text, notifies GameLogic and starts the collected character AIs.
    /// </summary>
    private IEnumerator GenerateWorld()
    {
        groundSectionInformation = new List<List<List<GroundSectionInfo>>>[themeAmount];
        
        currentThemeProgressWorth = 1.0F / themeAmount;
        
        themeEmpties = new GameObject[themeAmount];
        // Parent for objects that persist across all themes, placed at the origin.
        globalEmpty = Instantiate(globalObjectsPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        globalEmpty.name = "GlobalObjects";
        
        generatedCharactersAIs = new List<CharacterAI>();

        // Get themes from the theme info file.
        WorldGenerationInfoClasses.WorldInfo worldInfo = JsonUtility.FromJson<WorldGenerationInfoClasses.WorldInfo>(Resources.Load<TextAsset>(worldGenerationInfoPath + "/" + "Themes").text);
        
        if (doRandomizeThemeOrder)
        {
            // Shuffles the catalogue itself, so the unique-theme branch below takes a random
            // subset instead of the first themes listed.
            HelperMethods.ShuffleArray(generationRandom, worldInfo.themes);
        }
        
        // Get a temporary themes-array that contains the themes to be generated.
        WorldGenerationInfoClasses.ThemeInfo[] themesToGenerate = new WorldGenerationInfoClasses.ThemeInfo[themeAmount];

        int themesToGenerateIndex = 0;

        // Filling the themes-array with themes to be generated.
        if (doGuaranteeUniqueThemes)
        {
            // Copies themes in shuffled order until the catalogue or the slots run out, and the
            // increment after the loop leaves the index at the next empty slot. With 3 themes and
            // themeAmount 4, the loop ends at 2, the index becomes 3 and one random theme fills
            // slot 3. With 6 themes it ends at 4, becomes 5 and nothing more is drawn.
            for (int n = themesToGenerateIndex; n < worldInfo.themes.Length; n++)
            {
                themesToGenerateIndex = n;
            
                if (themesToGenerateIndex >= themeAmount)
                {
                    break;
                }
            
                themesToGenerate[themesToGenerateIndex] = worldInfo.themes[themesToGenerateIndex];
            }
            
            themesToGenerateIndex++;
        }
        
        // Remaining slots get themes drawn uniformly, with repeats allowed. With uniqueness off,
        // this fills every slot.
        for (; themesToGenerateIndex < themeAmount; themesToGenerateIndex++)
        {
            themesToGenerate[themesToGenerateIndex] =
                worldInfo.themes[generationRandom.Next(0, worldInfo.themes.Length)];
        }

        if (doRandomizeThemeOrder)
        {
            // A second shuffle, so randomly drawn repeats do not always sit at the end of the
            // order.
            HelperMethods.ShuffleArray(generationRandom, themesToGenerate);
        }

        currentGeneratedThemeIndex = 0;
        
        // Generating themes.
        while (currentGeneratedThemeIndex < themesToGenerate.Length)
        {
            currentGeneratedThemeName = themesToGenerate[currentGeneratedThemeIndex].name;
            
            // Waits for the whole theme. Progress is then set to the finished share; after the
            // second of four themes, 2 * 0.25 = 0.5.
            yield return StartCoroutine(GenerateTheme(themesToGenerate[currentGeneratedThemeIndex]));
            generationProgress = (currentGeneratedThemeIndex + 1) * currentThemeProgressWorth;
            
            currentGeneratedThemeIndex++;
        }
        
        generationProgress = 1;
        Debug.Log("Generation finished.");
        ToggleGenerationProgress(false);

        // Called after the progress text is hidden and before any character AI is started.
        GameLogic.instance.OnWorldGenerationFinish();

        int fixedUpdateOffsetCounter = 0;
        // Offsets are handed to StartAI in spawn order and wrap at maxFixedUpdateAIOffset. With
        // 120 characters they receive 0 to 49, 0 to 49, then 0 to 19.
        foreach (CharacterAI characterAI in generatedCharactersAIs)
        {
            characterAI.StartCoroutine(characterAI.StartAI(fixedUpdateOffsetCounter));

            fixedUpdateOffsetCounter++;

            if (fixedUpdateOffsetCounter >= maxFixedUpdateAIOffset)
            {
                fixedUpdateOffsetCounter = 0;
            }
        }

        // The debug drawer keeps running from here on and only draws while debugDrawNavMesh is
        // set.
        StartCoroutine(DebugDrawNavMesh());
    }

    /// <summary>
    /// Builds one theme in a fixed order: planes, opening edge biome, regular biomes, closing edge
    /// biome, boundaries, background and colour. All biome and sub-biome picks are made before any
    /// regular biome is built, so each biome's queue can be shuffled as a whole first.
    /// </summary>
    private IEnumerator GenerateTheme(WorldGenerationInfoClasses.ThemeInfo themeInfo)
    {
        // Clearing the carried end section makes this theme's first line start fresh, instead of
        // stretching the previous theme's last section across the vertical gap between themes.
        previousSubBiomeLastGroundSectionInfo = null;
        
        // Validating theme data.
        if (themeInfo.biomeAmountMin > themeInfo.biomeAmountMax)
        {
            // Validation only logs a message, and generation continues with the values as given.
            Debug.Log("<color=#FFAA00FF>Current theme's biomeAmountMin is larger than its biomeAmountMax.</color>");
        }

        // Only a warning: when there are fewer slots than biomes, the guarantee loop stops early
        // and later biomes are left out.
        if (themeInfo.biomeAmountMin < themeInfo.biomes.Length)
        {
            Debug.Log("<color=#FFAA00FF>Current theme features more biomes than its minimum biome amount. Not all biomes may be generated.</color>");
        }
        
        currentThemeGenerationProgress = 0;
        
        // Calculate and prepare the distribution of biomes.
        int targetThemeSize = generationRandom.Next(themeInfo.biomeAmountMin, themeInfo.biomeAmountMax + 1);
        // The two extra shares stand for the opening and closing edge biomes; 3 regular biomes
        // give 1 / 5 = 0.2 each.
        currentBiomeProgressWorth = 1.0F / (targetThemeSize + 2);
        
        // Create new empty and set name and generation offset.
        themeEmpties[currentGeneratedThemeIndex] = Instantiate(themePrefab, new Vector3(0, currentGeneratedThemeIndex * verticalThemDistance, 0), Quaternion.identity);
        themeEmpties[currentGeneratedThemeIndex].name = themeInfo.name;



        // Structuring the planes.
        GameObject planeObjectsEmpty = themeEmpties[currentGeneratedThemeIndex].transform.Find("PlaneObjects").gameObject;
        int currentPlaneAmount = planeAmount;

        if (!doGenerateBackgroundPlane)
        {
            currentPlaneAmount = planeAmount - 1;
        }
        
        // With the background plane on, the loop runs from 0 to planeAmount inclusive and its last
        // pass builds the background plane. With it off, the bound is planeAmount - 1, so only
        // regular planes are made. With 4 planes, the regular ones sit at z 0, 1.5, 3 and 4.5, and
        // the background plane at 4.5 + 4.5 = 9.
        for (int p = 0; p <= currentPlaneAmount; p++)
        {
            if (p < planeAmount)
            {
                GameObject newPlane = Instantiate(planePrefab, new Vector3(0f, 0f, planeDistance * p), Quaternion.identity);
                newPlane.transform.parent = planeObjectsEmpty.transform;
                // Pads plane numbers below 10 to two digits, giving Plane03 for plane 3.
                if (p <= 9)
                {
                    newPlane.name = "Plane0" + p;
                }
                else
                {
                    newPlane.name = "Plane" + p;
                }
            }
            else
            {
                GameObject newPlane = Instantiate(planePrefab, new Vector3(0f, 0f, planeDistance * (planeAmount - 1) + backgroundPlaneDistance), Quaternion.identity);
                newPlane.transform.parent = planeObjectsEmpty.transform;
                newPlane.name = "BackgroundPlane";
            }
        }
        
        // Create spawn parent.
        currentGroundPosition = new Vector3(generationStartPointX, generationStartPointY + currentGeneratedThemeIndex * verticalThemDistance, 0);
        // Kept so the background can span from the theme's first ground point to its last.
        Vector3 themeStartPoint = currentGroundPosition;

        // Biome lists are appended in generation order, so a list's index matches
        // currentGeneratedBiomeIndex.
        groundSectionInformation[currentGeneratedThemeIndex] = new List<List<List<GroundSectionInfo>>>();
        
        currentGeneratedBiomeIndex = 0;
        
        // Generate edge biomes.
        WorldGenerationInfoClasses.LimitedBiomeInfo limitedInitialBiomeInfo = JsonUtility.FromJson<WorldGenerationInfoClasses.LimitedBiomeInfo>(Resources.Load<TextAsset>(worldGenerationInfoPath + "/" + themeInfo.name + "/" + themeInfo.edgeBiomeName).text);
        
        // The edge file holds only sub-biomes. Wrapping them in a full BiomeInfo with a min and
        // max of 1 makes GenerateEdgeBiome pick exactly one. The same object serves both edges,
        // but each edge draws its own sub-biome.
        WorldGenerationInfoClasses.BiomeInfo edgeBiomeFullInfo = new WorldGenerationInfoClasses.BiomeInfo();
        edgeBiomeFullInfo.subBiomeAmountMin = 1;
        edgeBiomeFullInfo.subBiomeAmountMax = 1;
        edgeBiomeFullInfo.subBiomes = limitedInitialBiomeInfo.subBiomes;
        edgeBiomeFullInfo.fillerSubBiomeName = "";

        currentGeneratedBiomeName = themeInfo.edgeBiomeName;
        yield return StartCoroutine(GenerateEdgeBiome(edgeBiomeFullInfo));
        // The opening edge counts as biome 0, so after it the theme stands at 1 *
        // currentBiomeProgressWorth.
        currentThemeGenerationProgress = (currentGeneratedBiomeIndex + 1) *  currentBiomeProgressWorth;
                
        // Fill temporary biomes-array with biome info.
        BiomeInfoNameLength[] biomesToGenerate = new BiomeInfoNameLength[targetThemeSize];

        int biomesToGenerateIndex = 0;

        // Takes each biome with a non-negative probability once, in listed order, until the slots
        // run out. Each one loads its file and draws its sub-biome count. A probability of 0 is
        // still guaranteed here, even though the weighted draw below can never pick it.
        if (doGuaranteeAllBiomes)
        {
            for (int n = 0; n < themeInfo.biomes.Length; n++)
            {
                if (themeInfo.biomes[n].probability >= 0)
                {
                    if (biomesToGenerateIndex >= targetThemeSize)
                    {
                        break;
                    }
                    
                    WorldGenerationInfoClasses.BiomeInfo biomeInfo = JsonUtility.FromJson<WorldGenerationInfoClasses.BiomeInfo>(Resources.Load<TextAsset>(worldGenerationInfoPath + "/" + themeInfo.name + "/" + themeInfo.biomes[n].name).text);
                
                    biomesToGenerate[biomesToGenerateIndex] = new BiomeInfoNameLength(biomeInfo, themeInfo.biomes[n].name, generationRandom.Next(biomeInfo.subBiomeAmountMin, biomeInfo.subBiomeAmountMax + 1));

                    biomesToGenerateIndex++;
                }
            }
        }

        // Negative probabilities are left out of the sum, and so out of the draw.
        int probabilitySum = 0;
        foreach (WorldGenerationInfoClasses.InfoShort biome in themeInfo.biomes)
        {
            if (biome.probability >= 0)
            {
                probabilitySum += biome.probability;
            }
        }

        // yield break ends this theme's coroutine. GenerateWorld then moves to the next theme, and
        // this one keeps only its opening edge, with no boundaries, background or colour.
        if (probabilitySum <= 0)
        {
            Debug.Log("<color=#FFAA00FF>No biome has a positive spawn probability.</color>");
            yield break;
        }
        
        // Weighted roulette: value is uniform in [0, sum), and the first biome whose running total
        // exceeds it wins. With probabilities 3, -1 and 5 the sum is 8; values 0 to 2 pick the
        // first biome and 3 to 7 the third. The negative one never wins, because it leaves the
        // running total unchanged.
        while (biomesToGenerateIndex < targetThemeSize)
        {
            int value = generationRandom.Next(probabilitySum);
            int chanceLimit = 0;

            foreach (WorldGenerationInfoClasses.InfoShort biome in themeInfo.biomes)
            {
                if (biome.probability >= 0)
                {
                    chanceLimit += biome.probability;
                }

                if (chanceLimit > value)
                {
                    // Get whole biome object.
                    WorldGenerationInfoClasses.BiomeInfo biomeInfo = JsonUtility.FromJson<WorldGenerationInfoClasses.BiomeInfo>(Resources.Load<TextAsset>(worldGenerationInfoPath + "/" + themeInfo.name + "/" + biome.name).text);
                    
                    // Validate biome values.
                    if (biomeInfo.subBiomeAmountMin > biomeInfo.subBiomeAmountMax)
                    {
                        // Only logged. Next throws when min exceeds max + 1, so a larger gap stops
                        // generation at the count draw below.
                        Debug.Log("<color=#FFAA00FF>Current biome's subBiomeAmountMin is larger than its subBiomeAmountMax.</color>");
                    }

                    if (biomeInfo.subBiomeAmountMin < biomeInfo.subBiomes.Length)
                    {
                        // Only a warning: the guarantee loop for sub-biomes stops once the queue
                        // is full.
                        Debug.Log("<color=#FFAA00FF>Current biome features more subBiomes than its minimum subBiomes amount. Not all subBiomes may be generated.</color>");
                    }
                    
                    // Add to the array.
                    biomesToGenerate[biomesToGenerateIndex] = new BiomeInfoNameLength(biomeInfo, biome.name, generationRandom.Next(biomeInfo.subBiomeAmountMin, biomeInfo.subBiomeAmountMax + 1));

                    biomesToGenerateIndex++;
                    
                    break;
                }
            }
        }
        
        if (doRandomizeBiomeOrder)
        {
            // Shuffles the biome order so the guaranteed biomes are not always generated first.
            HelperMethods.ShuffleArray(generationRandom, biomesToGenerate);
        }
        
        // One queue per distinct biome name, shared by every occurrence of that biome. Sub-biome
        // guarantees and shuffling therefore apply across all occurrences together.
        Dictionary<string, Queue<SubBiomeAndFillerSubBiomeInfo>> subBiomeQueues = new Dictionary<string, Queue<SubBiomeAndFillerSubBiomeInfo>>();
        
        // Queuing the subBiomes.
        Dictionary<string, WorldGenerationInfoClasses.BiomeInfo> temporaryBiomeInfo = new Dictionary<string, WorldGenerationInfoClasses.BiomeInfo>();
        
        // This first pass only counts: each occurrence adds its length in null placeholders, so a
        // biome drawn twice with lengths 2 and 3 gets a queue of 5.
        foreach(BiomeInfoNameLength biome in biomesToGenerate)
        {
            Queue<SubBiomeAndFillerSubBiomeInfo> subBiomeQueue;
            if (subBiomeQueues.ContainsKey(biome.name))
            {
                subBiomeQueue = subBiomeQueues[biome.name];
            }
            else
            {
                subBiomeQueue = new Queue<SubBiomeAndFillerSubBiomeInfo>();
                subBiomeQueues.Add(biome.name, subBiomeQueue);
            }
            
            for (int n = 0; n < biome.length; n++)
            {
                // The subBiome will be determined and loaded when popping the queue.
                subBiomeQueue.Enqueue(null);
            }

            // The first occurrence's loaded info represents the biome, and later occurrences of
            // the same name reuse it for choosing sub-biomes.
            if (!temporaryBiomeInfo.ContainsKey(biome.name))
            {
                temporaryBiomeInfo.Add(biome.name, biome.info);
            }
        }

        // Determining and loading each biome's sub biomes.
        foreach (KeyValuePair<string, Queue<SubBiomeAndFillerSubBiomeInfo>> queueBundle in subBiomeQueues)
        {
            // Sized to the placeholder count, that is, the total number of sub-biomes over all
            // occurrences of this biome.
            SubBiomeAndFillerSubBiomeInfo[] subBiomesToQueue = new SubBiomeAndFillerSubBiomeInfo[queueBundle.Value.Count];

            int subBiomesToQueueIndex = 0;

            WorldGenerationInfoClasses.BiomeInfo biomeInfo = temporaryBiomeInfo[queueBundle.Key];

            // Create filler biome.
            WorldGenerationInfoClasses.LimitedSubBiomeInfo limitedFillerBiomeInfo = JsonUtility.FromJson<WorldGenerationInfoClasses.LimitedSubBiomeInfo>(Resources.Load<TextAsset>(worldGenerationInfoPath + "/" + currentGeneratedThemeName + "/" + queueBundle.Key + "/" + biomeInfo.fillerSubBiomeName).text);
            // The filler file holds reduced info. It is widened to a full SubBiomeInfo with a
            // fixed size of fillerBiomeSize pieces and no characters, and this one object is
            // shared by every pick of the biome.
            WorldGenerationInfoClasses.SubBiomeInfo fillerBiomeFullInfo = new WorldGenerationInfoClasses.SubBiomeInfo();
            fillerBiomeFullInfo.groundName = limitedFillerBiomeInfo.groundName;
            fillerBiomeFullInfo.maxIncline = limitedFillerBiomeInfo.maxIncline;
            fillerBiomeFullInfo.sizeMin = fillerBiomeSize;
            fillerBiomeFullInfo.sizeMax = fillerBiomeSize;
            fillerBiomeFullInfo.spawnProbability = limitedFillerBiomeInfo.spawnProbability;
            fillerBiomeFullInfo.backgroundSpawnProbability = limitedFillerBiomeInfo.backgroundSpawnProbability;
            fillerBiomeFullInfo.maxCharacterAmount = 0;
            fillerBiomeFullInfo.objects = limitedFillerBiomeInfo.objects;
            fillerBiomeFullInfo.characters = new WorldGenerationInfoClasses.InfoShort[0];
            fillerBiomeFullInfo.backgroundObjects = limitedFillerBiomeInfo.backgroundObjects;

            // Guarantees each sub-biome with a non-negative probability once, in listed order,
            // while the queue still has room.
            if (doGuaranteeAllSubBiomes)
            {
                for (int n = 0; n < biomeInfo.subBiomes.Length; n++) 
                {
                    if (biomeInfo.subBiomes[n].probability >= 0)
                    {
                        if (subBiomesToQueueIndex >= subBiomesToQueue.Length)
                        {
                            break;
                        }

                        WorldGenerationInfoClasses.SubBiomeInfo subBiomeInfo = JsonUtility.FromJson<WorldGenerationInfoClasses.SubBiomeInfo>(Resources.Load<TextAsset>(worldGenerationInfoPath + "/" + currentGeneratedThemeName + "/" + queueBundle.Key + "/" + biomeInfo.subBiomes[n].name).text);
                
                        subBiomesToQueue[subBiomesToQueueIndex] = new SubBiomeAndFillerSubBiomeInfo(subBiomeInfo, fillerBiomeFullInfo);
                        
                        subBiomesToQueueIndex++;
                    }
                }
            }

            // Same rule as for biomes: only non-negative probabilities enter the sum and the draw.
            int subBiomeProbabilitySum = 0;
            foreach (WorldGenerationInfoClasses.InfoShort subBiome in biomeInfo.subBiomes)
            {
                if (subBiome.probability >= 0)
                {
                    subBiomeProbabilitySum += subBiome.probability;
                }
            }

            if (subBiomeProbabilitySum <= 0)
            {
                Debug.Log("<color=#FFAA00FF>No subBiome has a positive spawn probability.</color>");
                // Ends the whole theme before any regular biome is built, so boundaries and
                // background are skipped for it.
                yield break;
            }

            // Same weighted roulette as for biomes, filling the queue up to its placeholder count.
            while (subBiomesToQueueIndex < queueBundle.Value.Count)
            {
                int value = generationRandom.Next(subBiomeProbabilitySum);
                int chanceLimit = 0;

                foreach (WorldGenerationInfoClasses.InfoShort subBiome in biomeInfo.subBiomes)
                {
                    if (subBiome.probability >= 0)
                    {
                        chanceLimit += subBiome.probability;
                    }

                    if (chanceLimit > value)
                    {
                        // Get whole subbiome class and add a filler class to that data.
                        WorldGenerationInfoClasses.SubBiomeInfo subBiomeInfo = JsonUtility.FromJson<WorldGenerationInfoClasses.SubBiomeInfo>(Resources.Load<TextAsset>(worldGenerationInfoPath + "/" + currentGeneratedThemeName + "/" + queueBundle.Key + "/" + subBiome.name).text);
                        
                        subBiomesToQueue[subBiomesToQueueIndex] = new SubBiomeAndFillerSubBiomeInfo(subBiomeInfo, fillerBiomeFullInfo);
                        
                        // Put that information into the queue.
                        subBiomesToQueueIndex++;
                        
                        break;
                    }
                }
            }

            if (doRandomizeSubBiomeOrder)
            {
                // Shuffles the sub-biomes so guaranteed ones are spread across all occurrences of
                // the biome.
                HelperMethods.ShuffleArray(generationRandom, subBiomesToQueue);
            }
            
            // Finish subBiome queue.
            queueBundle.Value.Clear();

            foreach (SubBiomeAndFillerSubBiomeInfo subBiome in subBiomesToQueue)
            {
                queueBundle.Value.Enqueue(subBiome);
            }
        }
        
        // Instantiate each biome one by one.
        for (int b = 0; b < biomesToGenerate.Length; b++)
        {
            // Incremented before each biome, so regular biomes take indices from 1 upward after
            // the opening edge at 0.
            currentGeneratedBiomeIndex++;
            
            // Generating subBiomes list from theme info biome.
            WorldGenerationInfoClasses.SubBiomeInfo[] subBiomesToGenerate = new WorldGenerationInfoClasses.SubBiomeInfo[biomesToGenerate[b].length * 2];

            // Length * 0.5 equals the biome's sub-biome count, so exactly that many picks are
            // taken from the shared queue.
            for (int n = 0; n < subBiomesToGenerate.Length * 0.5F; n++)
            {
                SubBiomeAndFillerSubBiomeInfo nextSubBiome = subBiomeQueues[biomesToGenerate[b].name].Dequeue();
                
                subBiomesToGenerate[n * 2] = nextSubBiome.fillerInfo;
                subBiomesToGenerate[n * 2 + 1] = nextSubBiome.info;
            }
            
            // Generate biome.
            currentGeneratedBiomeName = biomesToGenerate[b].name;
            // Waits for all sub-biomes of this biome, one per frame.
            yield return StartCoroutine(GenerateBiome(subBiomesToGenerate));
            currentThemeGenerationProgress = (currentGeneratedBiomeIndex + 1) * currentBiomeProgressWorth;
        }
        
        // The closing edge biome takes the index after the last regular biome, which
        // CreateBoundarys then uses for the right boundary.
        currentGeneratedBiomeIndex++;
        
        // Generate edge biome.
        currentGeneratedBiomeName = themeInfo.edgeBiomeName;
        // The closing edge must be finished before the boundaries and background, which read its
        // first section and the final ground position.
        yield return StartCoroutine(GenerateEdgeBiome(edgeBiomeFullInfo));
        currentThemeGenerationProgress = (currentGeneratedBiomeIndex + 1) *  currentBiomeProgressWorth;
        
        // Creating boundarys.
        CreateBoundarys();
        
        // Generate theme background.
        CreateBackground(themeStartPoint, currentGroundPosition, themeInfo.name);
        
        Color backgroundColour;
        // Accepts HTML-style colour strings. On failure only a message is logged and the entry
        // keeps its default.
        if (ColorUtility.TryParseHtmlString(themeInfo.hexBackgroundColour, out backgroundColour))
        {
            themeBackgroundColours[currentGeneratedThemeIndex] = backgroundColour;
        }
        else
        {
            Debug.Log("<color=#FFAA00FF>Invalid background colour in current theme.</color>");
        }
        
        currentThemeGenerationProgress = 1;
    }

    /// <summary>
    /// Generates the prepared sequence of fillers and sub-biomes of one regular biome, one entry
    /// per frame, under a new biome list in the section grid.
    /// </summary>
    private IEnumerator GenerateBiome(WorldGenerationInfoClasses.SubBiomeInfo[] subBiomesToGenerate)
    {
        currentBiomeGenerationProgress = 0;
        // Fillers and real sub-biomes count equally, so six entries give 1/6 each.
        currentSubBiomeProgressWorth = 1.0F / subBiomesToGenerate.Length;
        
        groundSectionInformation[currentGeneratedThemeIndex].Add(new List<List<GroundSectionInfo>>());
        
        currentGeneratedSubBiomeIndex = 0;
            
        // Generating each subBiome.
        while (currentGeneratedSubBiomeIndex < subBiomesToGenerate.Length)
        {
            GenerateSubBiome(subBiomesToGenerate[currentGeneratedSubBiomeIndex]);
            currentBiomeGenerationProgress = (currentGeneratedSubBiomeIndex + 1) *  currentSubBiomeProgressWorth;
            // Combines the three levels of progress. With four themes, during the second theme,
            // with three biomes, and halfway through biome 1: 0.25 + 0.2 * 0.25 + 0.5 * 0.2 * 0.25
            // = 0.325.
            UpdateGenerationProgress(generationProgress + currentThemeGenerationProgress * currentThemeProgressWorth + currentBiomeGenerationProgress * currentBiomeProgressWorth * currentThemeProgressWorth);
            // Yields after each entry, spreading the work over frames and letting the progress
            // text update.
            yield return null;
            currentGeneratedSubBiomeIndex++;
        }
    }

    /// <summary>
    /// Picks one sub-biome of the edge biome by weight and widens its reduced info to a full one
    /// with edgeBiomeSize pieces and no characters. It then generates that sub-biome under a new
    /// biome list.
    /// </summary>
    private IEnumerator GenerateEdgeBiome(WorldGenerationInfoClasses.BiomeInfo biomeInfo)
    {
        if (biomeInfo.subBiomeAmountMin > biomeInfo.subBiomeAmountMax)
        {
            Debug.Log("<color=#FFAA00FF>Current biome's subBiomeAmountMin is larger than its subBiomeAmountMax.</color>");
        }
        
        currentBiomeGenerationProgress = 0;

        // Calculate and prepare subBiome length.
        int subBiomesAmount = generationRandom.Next(biomeInfo.subBiomeAmountMin, biomeInfo.subBiomeAmountMax + 1);
        currentSubBiomeProgressWorth = 1.0F / subBiomesAmount;
        
        groundSectionInformation[currentGeneratedThemeIndex].Add(new List<List<GroundSectionInfo>>());
        
        int subBiomeProbabilitySum = 0;
        foreach (WorldGenerationInfoClasses.InfoShort subBiome in biomeInfo.subBiomes)
        {
            if (subBiome.probability >= 0)
            {
                subBiomeProbabilitySum += subBiome.probability;
            }
        }

        if (subBiomeProbabilitySum <= 0)
        {
            Debug.Log("<color=#FFAA00FF>No edge subBiome has a positive spawn probability.</color>");
            yield break;
        }
        
        // Picking subBiome by randomly selecting a seed.
        int value = generationRandom.Next(subBiomeProbabilitySum);
        int chanceLimit = 0;

        WorldGenerationInfoClasses.InfoShort chosenSubBiome = null;

        foreach (WorldGenerationInfoClasses.InfoShort subBiome in biomeInfo.subBiomes)
        {
            if (subBiome.probability >= 0)
            {
                chanceLimit += subBiome.probability;
            }

            if (chanceLimit > value)
            {
                chosenSubBiome = subBiome;
                break;
            }
        }

        // The path uses currentGeneratedBiomeName, which GenerateTheme sets to the edge biome name
        // before starting this coroutine.
        WorldGenerationInfoClasses.LimitedSubBiomeInfo fetchedInfo = JsonUtility.FromJson<WorldGenerationInfoClasses.LimitedSubBiomeInfo>(Resources.Load<TextAsset>(worldGenerationInfoPath + "/" + currentGeneratedThemeName + "/" + currentGeneratedBiomeName + "/" + chosenSubBiome.name).text);
        
        WorldGenerationInfoClasses.SubBiomeInfo chosenSubBiomeInfo = new WorldGenerationInfoClasses.SubBiomeInfo();
        chosenSubBiomeInfo.groundName = fetchedInfo.groundName;
        chosenSubBiomeInfo.maxIncline = fetchedInfo.maxIncline;
        chosenSubBiomeInfo.sizeMin = edgeBiomeSize;
        chosenSubBiomeInfo.sizeMax = edgeBiomeSize;
        chosenSubBiomeInfo.spawnProbability = fetchedInfo.spawnProbability;
        chosenSubBiomeInfo.backgroundSpawnProbability = fetchedInfo.backgroundSpawnProbability;
        chosenSubBiomeInfo.maxCharacterAmount = 0;
        chosenSubBiomeInfo.objects = fetchedInfo.objects;
        chosenSubBiomeInfo.characters = new WorldGenerationInfoClasses.InfoShort[0];
        chosenSubBiomeInfo.backgroundObjects = fetchedInfo.backgroundObjects;

        // An edge biome's only sub-biome sits at index 0 of its biome list.
        currentGeneratedSubBiomeIndex = 0;
        GenerateSubBiome(chosenSubBiomeInfo);
        
        currentBiomeGenerationProgress = (currentGeneratedSubBiomeIndex + 1) *  currentSubBiomeProgressWorth;
        UpdateGenerationProgress(generationProgress + currentThemeGenerationProgress * currentThemeProgressWorth + currentBiomeGenerationProgress * currentBiomeProgressWorth * currentThemeProgressWorth);
        yield return null;
    }
    
    /// <summary>
    /// Lays the ground of one sub-biome, copies it onto the other planes, builds its sections and
    /// optionally fills it. The checks at the top only log, and generation continues with the
    /// values as given.
    /// </summary>
    private void GenerateSubBiome(WorldGenerationInfoClasses.SubBiomeInfo subBiomeInfo)
    {
        // Validating subBiome data.
        if (subBiomeInfo.sizeMin > subBiomeInfo.sizeMax)
        {
            Debug.Log("<color=#FFAA00FF>Current subBiome's minSize is larger than its maxSize.</color>");
        }

        if (subBiomeInfo.maxIncline > slopeGroundPieceAmount || subBiomeInfo.maxIncline < 0)
        {
            Debug.Log("<color=#FFAA00FF>Current subBiome's maxInline is invalid.</color>");
        }

        if (subBiomeInfo.spawnProbability > 1 || subBiomeInfo.spawnProbability < 0)
        {
            Debug.Log("<color=#FFAA00FF>Current subBiome's spawnProbability is invalid.</color>");
        }

        if (subBiomeInfo.backgroundSpawnProbability > 1 || subBiomeInfo.backgroundSpawnProbability < 0)
        {
            Debug.Log("<color=#FFAA00FF>Current subBiome's backgroundSpawnProbability is invalid.</color>");
        }
        
        // Calculate size and prepare per plane ground piece array.
        int sizePerSubBiome = generationRandom.Next(subBiomeInfo.sizeMin, subBiomeInfo.sizeMax + 1);
        GameObject[] subBiomeGroundPieces = new GameObject[sizePerSubBiome];
        
        // Get desired ground pieces prefabs and max incline.
        GetGroundPiecePrefabs(subBiomeInfo.groundName);
        
        // Determining min and max value for indexing dependent on the subBiome's max incline value.
        int maxIndex = subBiomeInfo.maxIncline;
        int inclineSpan = maxIndex * 2 + 1;
        int minIndex = slopeGroundPieceAmount - maxIndex;

        // Appending new list to store GroundSectionInfo.
        groundSectionInformation[currentGeneratedThemeIndex][currentGeneratedBiomeIndex].Add(new List<GroundSectionInfo>());
        
        // Generating subBiome with GroundPieces.
        for (int n = 0; n < sizePerSubBiome; n++)
        {
            // The result of this random noise value is always between 0.0 and 1.0
            int value = (int)(Mathf.PerlinNoise(perlinSeedX + overallGroundPieceAmount * noiseSampleDistance, perlinSeedY + currentGeneratedThemeIndex) * inclineSpan + minIndex);
            // Noise is sampled 0.2 further in X for each piece laid anywhere, and each theme reads
            // its own Y row, so neighbouring pieces get similar slopes. For maxIncline 2, a noise
            // value of 0.5 maps to (int)(2.5 + 2) = 4, the flat piece. A value of exactly 1 would
            // give 7, one past the top slot, so it is clamped to 6.
            if (value >= inclineSpan + minIndex)
            {
                value = inclineSpan + minIndex - 1;
            }
            // Each piece is shifted back by its ground start offset so its start point lands on
            // the current position. The position then moves to the piece's end point, chaining
            // pieces without gaps.
            GameObject groundPiece = Instantiate(groundPiecePrefabs[value], currentGroundPosition, Quaternion.identity);
            GroundObjectLogic groundObjectLogic = groundPiece.GetComponent<GroundObjectLogic>();
            groundPiece.transform.position -= groundObjectLogic.groundStartPoint;
            groundObjectLogic.currentThemeIndex = currentGeneratedThemeIndex;
            groundObjectLogic.SetParentEmpty();
            subBiomeGroundPieces[n] = groundPiece;
            currentGroundPosition = groundPiece.transform.position + groundObjectLogic.groundEndPoint;
            overallGroundPieceAmount++;
        }
        
        // Determine desired plane amount.
        int planeRangeToComputeAmount = planeAmount + 1;

        if (!doGenerateBackgroundPlane)
        {
            planeRangeToComputeAmount = planeAmount;
        }
        
        // Creating full 2d-array of all planes with the first containing all already instantiated ground pieces.
        GameObject[][] subBiomeGroundPiecesPerPlane = new GameObject[planeRangeToComputeAmount][];
        // Plane 0 keeps the original pieces, and the other planes get clones of them.
        subBiomeGroundPiecesPerPlane[0] = subBiomeGroundPieces;
        
        // Filling the rest of the array with instantiated prefab copies on all active planes.
        for (var i = 1; i < planeRangeToComputeAmount; i++)
        {
            GameObject[] currentPlaneGroundPieces = new GameObject[subBiomeGroundPieces.Length];
            for (int j = 0; j < subBiomeGroundPieces.Length; j++)
            {
                // Clones keep the original's world position, and TryChangePlane then moves each
                // one to plane i.
                currentPlaneGroundPieces[j] = Instantiate(subBiomeGroundPieces[j], subBiomeGroundPieces[j].transform.position, subBiomeGroundPieces[j].transform.rotation);
                
                // Changing planes and updating sorting layers and order for ground pieces via GroundObjectLogic.
                currentPlaneGroundPieces[j].GetComponent<GroundObjectLogic>().TryChangePlane(i, false);

                // Removing unused colliders.
                if (i >= planeAmount)
                {
                    // Only the background plane, at index planeAmount, loses its ground colliders,
                    // so nothing collides with its ground.
                    foreach (Collider2D coll in currentPlaneGroundPieces[j].GetComponent<GroundObjectLogic>().colliders)
                    {
                        Destroy(coll);
                    }
                }
            }
            subBiomeGroundPiecesPerPlane[i] = currentPlaneGroundPieces;
        }
        
        // Creating 2D mesh for subBiome.
        CreateSubBiomeMesh(subBiomeGroundPiecesPerPlane);
        
        // Filling subBiome with objects per plane and creating GroundSectionInfo lists.
        if (doSpawnObjectsAndCharacters)
        {
            // Runs after CreateSubBiomeMesh has stored this sub-biome's sections. With spawning
            // off, all sections stay Free except the Unusable end pieces.
            FillSubBiome(subBiomeInfo);
        }
    }
    
    /// <summary>
    /// Places objects, characters and background objects on the current sub-biome's sections, plane
    /// by plane, using each plane's section states to avoid overlap. One candidate is drawn at a
    /// time and moved along the ground until it fits and passes its spawn roll. A candidate left
    /// over when a regular plane runs out of room is retried on the next regular plane.
    /// </summary>
    private void FillSubBiome(WorldGenerationInfoClasses.SubBiomeInfo subBiomeInfo)
    {
        // Counts characters drawn in this sub-biome against maxCharacterAmount.
        int currentCharacterAmount = 0;
        
        // Calculating probability sum per list.
        int objectProbabilitySum = 0;
        int characterProbabilitySum = 0;
        int backgroundObjectProbabilitySum = 0;
        
        // Adds every probability as given; unlike biome selection, negative values are not
        // skipped.
        foreach(WorldGenerationInfoClasses.InfoShort objectInfo in subBiomeInfo.objects)
        {
            objectProbabilitySum += objectInfo.probability;
        }
        
        foreach(WorldGenerationInfoClasses.InfoShort characterInfo in subBiomeInfo.characters)
        {
            characterProbabilitySum += characterInfo.probability;
        }
        
        foreach (WorldGenerationInfoClasses.InfoShort backgroundObjectInfo in subBiomeInfo.backgroundObjects)
        {
            backgroundObjectProbabilitySum += backgroundObjectInfo.probability;
        }

        // Getting the GroundSectionInfo list of the current subBiome.
        List<GroundSectionInfo> currentSectionInformation =  groundSectionInformation[currentGeneratedThemeIndex][currentGeneratedBiomeIndex][currentGeneratedSubBiomeIndex];
        
        // Reserving all segments that need reservation from the last biome.
        int[] sectionPlanesReserved = new int[currentSectionInformation.Count];
        sectionPlanesReserved[0] = 0;
        
        // Reservations carried past the end of the previous sub-biome are applied at its start on
        // the same plane; a carry of 1 on plane 2 reserves section 0 there.
        for (int n = 0; n < planeAmount; n++)
        {
            for (int m = 0; m < lastBiomeReservedSections[n]; m++)
            {
                currentSectionInformation[m].statePerPlane[n] =  GroundSectionStates.Reserved;
                sectionPlanesReserved[m]++;
            }
        }
        
        // Loop setup.
        GameObject currentObject = null;
        ObjectLogic currentObjectLogic = null;
        CharacterSetup currentCharacterSetup = null;
        Bounds currentObjectsBoundsMax = new Bounds();
        float currentObjectLength = -1;
        // -1 lets the loop condition pass before any object has been measured, and it is replaced
        // once the first candidate is sized.
        int groundSectionsCoversObject = -1;

        int startingPlane = 0;
        int planeLimit = planeAmount;

        // Nothing to place on the regular planes, so filling starts directly at the background
        // plane.
        if (objectProbabilitySum == 0 && characterProbabilitySum == 0)
        {
            startingPlane = planeAmount;
        }

        // No background pass, so filling stops after the last regular plane.
        if (backgroundObjectProbabilitySum == 0 || !doGenerateBackgroundPlane)
        {
            planeLimit = planeAmount - 1;
        }
        
        // Fill each plane:
        for(int n = startingPlane; n <= planeLimit; n++)
        {
            // Plane index planeAmount is the background plane.
            bool isRegularPlane = true;
            
            if(n >= planeAmount)
            {
                isRegularPlane = false;
            }
            
            int currentFreeSection = 0;

            if (isRegularPlane)
            {
                // Regular planes start searching after the carried-over sections and then clear
                // the carry. Scenery near this sub-biome's end may refill it for the next one.
                currentFreeSection = lastBiomeReservedSections[n];
                lastBiomeReservedSections[n] = 0;
            }
            else
            {
                // A candidate left over from the regular planes was drawn from the foreground
                // lists, so it is destroyed before any background object is drawn.
                if (currentObject != null)
                {
                    Destroy(currentObject);
                    currentObject = null;
                }
            }
            
            // Angle to instantiate and set in the while loop for scenery and background objects.
            float rotatedAngle = 0;
            
            // Continues while the current candidate could still fit before the end of the section
            // list.
            while(currentFreeSection + groundSectionsCoversObject < currentSectionInformation.Count)
            {
                if (currentObject == null)
                {
                    // Get new object.
                    if (isRegularPlane)
                    {
                        // Prioritize spawning characters in the middle of the biome, ensuring at least an object will spawn.
                        if (currentCharacterAmount < subBiomeInfo.maxCharacterAmount)
                        {
                            // While characters are below the cap, objects and characters share one
                            // weighted draw; after that, only objects are drawn.
                            currentObject = GetNewObject(subBiomeInfo, objectProbabilitySum + characterProbabilitySum, false);
                        }
                        else if (objectProbabilitySum > 0)
                        {
                            currentObject = GetNewObject(subBiomeInfo, objectProbabilitySum, false);
                        }
                        else
                        {
                            // With no objects to draw, marking the list as used up ends this
                            // plane.
                            currentFreeSection = currentSectionInformation.Count;
                            Debug.Log("<color=#FFAA00FF>There are no objects to spawn.</color>");
                            break;
                        }
                    }
                    else
                    {
                        currentObject = GetNewObject(subBiomeInfo, backgroundObjectProbabilitySum, true);
                    }

                    currentObjectLogic = currentObject.GetComponent<ObjectLogic>();
                    currentObjectLogic.currentThemeIndex = currentGeneratedThemeIndex;
                    currentObjectLogic.SetupRandomization();

                    if (!isRegularPlane && currentObjectLogic.objectType != ObjectLogic.ObjectType.BackgroundScenery)
                    {
                        // Remove all colliders because sceneries are not reserving any sections.
                        Debug.Log("<color=#FFAA00FF>Spawning non-BackgroundScenery object on the background plane.</color>");
                        foreach (Collider2D coll in currentObjectLogic.colliders)
                        {
                            Destroy(coll);
                        }
                    }
                    
                    currentCharacterSetup = currentObject.GetComponent<CharacterSetup>();
                    
                    // A character counts toward the cap as soon as it is drawn. Only characters
                    // that later pass their spawn roll are added to the AI list.
                    if (currentCharacterSetup != null)
                    {
                        currentCharacterAmount++;
                        currentCharacterSetup.SetupCharacter();
                        currentObject.GetComponent<CharacterLogic>().spawnThemeIndex = currentGeneratedThemeIndex;
                    }

                    // Rotate object.
                    int[] angles = currentObjectLogic.possibleRotations;
                    // Picks a random allowed rotation in degrees around Z. It is applied now so
                    // the bounds measured below include it, and applied again after the object is
                    // aligned to the slope.
                    if (angles.Length > 0)
                    {
                        rotatedAngle = angles[generationRandom.Next(angles.Length)];

                        currentObject.transform.rotation = Quaternion.Euler(0f, 0f, rotatedAngle);
                    }
                    else
                    {
                        rotatedAngle = 0;
                    }

                    // Calculating minimium and maximum considered bounds for all sprites.
                    bool initializeBounds = false;

                    // Physical objects are measured by their colliders and sceneries by their
                    // regular and skin sprite renderers; the first bounds found start the union
                    // and the rest are encapsulated. Measuring happens while the object is still
                    // at the origin where GetNewObject placed it, so the bounds centre works as an
                    // offset from the pivot during placement.
                    if (currentObjectLogic.objectType != ObjectLogic.ObjectType.BackgroundScenery && currentObjectLogic.objectType != ObjectLogic.ObjectType.Scenery)
                    {
                        foreach (Collider2D coll in currentObjectLogic.colliders)
                        {
                            if (initializeBounds)
                            {
                                currentObjectsBoundsMax.Encapsulate(coll.bounds);
                            }
                            else
                            {
                                currentObjectsBoundsMax = coll.bounds;
                                initializeBounds = true;
                            }
                        }
                    }
                    else
                    {
                        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRenderer in currentObjectLogic.regularSpriteRenderers)
                        {
                            if (initializeBounds)
                            {
                                currentObjectsBoundsMax.Encapsulate(spriteRenderer.spriteRenderer.bounds);
                            }
                            else
                            {
                                currentObjectsBoundsMax = spriteRenderer.spriteRenderer.bounds;
                                initializeBounds = true;
                            }
                        }
                        
                        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRenderer in currentObjectLogic.skinSpriteRenderers)
                        {
                            if (initializeBounds)
                            {
                                currentObjectsBoundsMax.Encapsulate(spriteRenderer.spriteRenderer.bounds);
                            }
                            else
                            {
                                currentObjectsBoundsMax = spriteRenderer.spriteRenderer.bounds;
                                initializeBounds = true;
                            }
                        }
                    }

                    // Calculate width section.
                    currentObjectLength = currentObjectsBoundsMax.size.x;

                    // Determines if rotation from scenery is used to determine the width section.
                    if (currentObjectLogic.objectType == ObjectLogic.ObjectType.BackgroundScenery || currentObjectLogic.objectType == ObjectLogic.ObjectType.Scenery)
                    {
                        // Upright scenery is measured against the X extent of its first section,
                        // so a steeper section needs more sections: width 2.3 over an X extent of
                        // 0.8 gives ceil(2.875) = 3. Other objects use the section length: width
                        // 2.3 gives ceil(2.3 * 1) = 3.
                        if (currentObjectLogic.objectTypeSpecification == ObjectLogic.ObjectTypeSpecification.UprightCenter ||
                            currentObjectLogic.objectTypeSpecification == ObjectLogic.ObjectTypeSpecification.UprightEdge)
                        {
                            groundSectionsCoversObject =
                                (int)System.Math.Ceiling(currentObjectLength / (currentSectionInformation[currentFreeSection].endPoint.x - currentSectionInformation[currentFreeSection].startPoint.x));
                        }
                        else
                        {
                            groundSectionsCoversObject = (int)System.Math.Ceiling(currentObjectLength * groundSectionsPerDistanceUnit);
                        }
                    }
                    else
                    {
                        groundSectionsCoversObject = (int)System.Math.Ceiling(currentObjectLength * groundSectionsPerDistanceUnit);
                    }
                }

                // Finding free space.
                int currentFreeLength = 0;
                // Counts consecutive Free sections on plane n, starting at currentFreeSection. On
                // a non-free section the search restarts just past it, and upright scenery
                // recomputes its coverage for the new first section. The search ends when enough
                // sections are found or too few remain.
                while(currentFreeLength < groundSectionsCoversObject && currentFreeSection + groundSectionsCoversObject < currentSectionInformation.Count)
                {
                    if(currentSectionInformation[currentFreeSection + currentFreeLength].statePerPlane[n] != GroundSectionStates.Free)
                    {
                        currentFreeSection = currentFreeSection + currentFreeLength + 1;
                        currentFreeLength = 0;

                        if (currentObjectLogic.objectType == ObjectLogic.ObjectType.BackgroundScenery || currentObjectLogic.objectType == ObjectLogic.ObjectType.Scenery)
                        {
                            if (currentObjectLogic.objectTypeSpecification == ObjectLogic.ObjectTypeSpecification.UprightCenter ||
                                currentObjectLogic.objectTypeSpecification == ObjectLogic.ObjectTypeSpecification.UprightEdge)
                            {
                                groundSectionsCoversObject = 
                                    (int)System.Math.Ceiling(currentObjectLength / (currentSectionInformation[currentFreeSection].endPoint.x - currentSectionInformation[currentFreeSection].startPoint.x));
                            }
                        }
                    }
                    else
                    {
                        currentFreeLength++;
                    }
                }

                // A shorter run means the list ran out, so this plane is finished.
                if(currentFreeLength == groundSectionsCoversObject)
                {
                    // Check probability.
                    float chanceModifier = 1;

                    // Scenery on a regular plane is less likely where other planes already occupy
                    // the covered or following sections. With 4 planes and at most 1 occupied
                    // plane there, the factor is (4 - 1 - 1) / 3 = 2/3; with 3 occupied planes it
                    // is 0.
                    if (isRegularPlane && currentObjectLogic.objectType == ObjectLogic.ObjectType.Scenery)
                    {
                        // Applying chance modifier based on sceneries above it.
                        int sectionCounter = 0;
                        for (int l = currentFreeSection; l < currentFreeSection + currentFreeLength + reservedSectionsAfterScenery; l++)
                        {
                            if (sectionPlanesReserved[l] > sectionCounter)
                            {
                                sectionCounter = sectionPlanesReserved[l];
                            }
                        }
                        
                        if (sectionCounter < maxPlaneAmount - 1)
                        {
                            chanceModifier *= (float)(planeAmount - 1 - sectionCounter) / (planeAmount - 1);
                        }
                        else
                        {
                            chanceModifier = 0;
                        }
                    }

                    float probability = 1;

                    if (isRegularPlane) 
                    {
                        // Regular planes use spawnProbability and the background plane uses
                        // backgroundSpawnProbability.
                        probability = subBiomeInfo.spawnProbability;
                    }
                    else
                    {
                        probability = subBiomeInfo.backgroundSpawnProbability;
                    }
                    
                    // A failed roll keeps the same candidate and retries it one section further
                    // on; a passed roll places it.
                    if(probability * chanceModifier > (float)generationRandom.NextDouble())
                    {
                        // The object will be instantiated and reserved.
                        // Adding character to list if it has been spawned.
                        if (currentCharacterSetup != null)
                        {
                            generatedCharactersAIs.Add(currentObject.GetComponent<CharacterAI>());
                        }

                        // Determining spawn position.
                        Vector2 pointOnGround = currentSectionInformation[currentFreeSection].startPoint;
                        // normal runs from this section's start to the next one's, giving the
                        // local ground direction with a length of about one section.
                        Vector2 normal = currentSectionInformation[currentFreeSection + 1].startPoint - pointOnGround;
                        // Places the object's centre at a random distance, in sections, that keeps
                        // it inside its covered run; width 2.3 over 3 sections gives a range from
                        // 1.15 to 1.85.
                        float distanceMarginLeft = currentObjectLength * groundSectionsPerDistanceUnit * 0.5f;
                        float distanceMarginRight = groundSectionsCoversObject - distanceMarginLeft;
                        float randomCenterDistance = distanceMarginLeft + (float)generationRandom.NextDouble() * (distanceMarginRight - distanceMarginLeft);
                        
                        currentObject.transform.position = pointOnGround + normal * randomCenterDistance;

                        // Objects other than upright scenery are lifted perpendicular to the
                        // ground by half their height minus their bounds centre, then aligned with
                        // the slope and turned by their chosen angle.
                        if (currentObjectLogic.objectType != ObjectLogic.ObjectType.BackgroundScenery && currentObjectLogic.objectType != ObjectLogic.ObjectType.Scenery ||
                            currentObjectLogic.objectTypeSpecification != ObjectLogic.ObjectTypeSpecification.UprightCenter && currentObjectLogic.objectTypeSpecification != ObjectLogic.ObjectTypeSpecification.UprightEdge)
                        {
                            Vector2 pivotOffsetVector = Vector2.Perpendicular(normal).normalized * (currentObjectsBoundsMax.size.y * 0.5f - (currentObjectsBoundsMax.center.y));
                            currentObject.transform.position = currentObject.transform.position + new Vector3(pivotOffsetVector.x, pivotOffsetVector.y, 0);
                            
                            currentObject.transform.right = normal;
                            currentObject.transform.Rotate(0, 0, rotatedAngle);
                        }
                        else if (currentObjectLogic.objectTypeSpecification == ObjectLogic.ObjectTypeSpecification.UprightCenter)
                        {
                            // Upright centre scenery stays vertical. It is lifted by half its
                            // height minus its centre, then lowered by a quarter of its width.
                            currentObject.transform.position = currentObject.transform.position + Vector3.up * (currentObjectsBoundsMax.size.y * 0.5f - currentObjectsBoundsMax.center.y - currentObjectsBoundsMax.extents.x * 0.5f);
                        }
                        else if (currentObjectLogic.objectTypeSpecification == ObjectLogic.ObjectTypeSpecification.UprightEdge)
                        {
                            // Storing picked point with offsetted downwards drop.
                            float offset = 0;
                            // The offset is the vertical rise over half the object's width along
                            // the ground, kept non-negative on both uphill and downhill sections.
                            if (normal.y >= 0)
                            {
                                offset = (normal.normalized * currentObjectsBoundsMax.size.x * 0.5f).y;
                            }
                            else
                            {
                                offset = -(normal.normalized * currentObjectsBoundsMax.size.x * 0.5f).y;
                            }
                            currentObject.transform.position = currentObject.transform.position + Vector3.up * (currentObjectsBoundsMax.size.y * 0.5f - (currentObjectsBoundsMax.center.y + currentObjectsBoundsMax.max.x) + offset);
                        }

                        // Set local center of gravity.
                        currentObject.transform.position = currentObject.transform.position - Vector3.right * currentObjectsBoundsMax.center.x;

                        // Set plane.
                        currentObjectLogic.TryChangePlane(n, false);
                        
                        // Set GroundSection states:
                        if (currentObjectLogic.objectType == ObjectLogic.ObjectType.Scenery || currentObjectLogic.objectType == ObjectLogic.ObjectType.BackgroundScenery)
                        {
                            // Only scenery writes section states: its run becomes Full, and on
                            // regular planes the next reservedSectionsAfterScenery sections become
                            // Reserved if they are still Free. Other objects and characters only
                            // advance the search and leave their sections Free.
                            int pieceCount = currentFreeSection + groundSectionsCoversObject;
                            for (int j = currentFreeSection; j < pieceCount; j++)
                            {
                                currentSectionInformation[j].statePerPlane[n] = GroundSectionStates.Full;
                                sectionPlanesReserved[j]++;
                            }
                            
                            int reservedSize = 0;
                            
                            if (isRegularPlane)
                            {
                                for (int j = pieceCount; j < pieceCount + reservedSectionsAfterScenery; j++)
                                {
                                    // The list ends with an Unusable end piece from
                                    // CreateSubBiomeMesh. A reservation that reaches it or goes
                                    // past it is counted in lastBiomeReservedSections and applied
                                    // at the start of the next sub-biome.
                                    if (j < currentSectionInformation.Count - 1)
                                    {
                                        if (currentSectionInformation[j].statePerPlane[n] == GroundSectionStates.Free)
                                        {
                                            currentSectionInformation[j].statePerPlane[n] = GroundSectionStates.Reserved;
                                            sectionPlanesReserved[j]++;
                                        }
                                    }
                                    else
                                    {
                                        lastBiomeReservedSections[n]++;
                                    }
                                }

                                reservedSize = reservedSectionsAfterScenery;
                            }
                            
                            // Skips past the object and its reserved trailing sections; on the
                            // background plane no trailing sections are reserved.
                            currentFreeSection = currentFreeSection + groundSectionsCoversObject + reservedSize;
                        }
                        else
                        {
                            currentFreeSection = currentFreeSection + groundSectionsCoversObject;
                        }
                        
                        // Clearing the candidate makes the next iteration draw a new object.
                        currentObject = null;
                    }
                    else
                    {
                        currentFreeSection++;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        // A candidate that never fit is destroyed, since it was already instantiated and set up.
        if (currentObject != null)
        {
            Destroy(currentObject);
        }
    }

    /// <summary>
    /// Weighted draw over the object list, followed by the character list for foreground draws. The
    /// sum passed in decides whether characters can be reached, because a value below the objects'
    /// total always ends within the object list.
    /// </summary>
    private GameObject GetNewObject(WorldGenerationInfoClasses.SubBiomeInfo subBiomeInfo, int objectProbabilitySum, bool isBackgroundObject)
    {
        int value = generationRandom.Next(objectProbabilitySum);
        int chanceLimit = 0;

        WorldGenerationInfoClasses.InfoShort[] currentList;

        if (!isBackgroundObject)
        {
            currentList = subBiomeInfo.objects;
        }
        else
        {
            currentList = subBiomeInfo.backgroundObjects;
        }
        
        foreach (WorldGenerationInfoClasses.InfoShort objectInfo in currentList)
        {
            chanceLimit += objectInfo.probability;

            if (chanceLimit > value)
            {
                // Setting resource path.
                string path = "";

                // Throws KeyNotFoundException when the name is missing from ObjectsInfo.
                WorldGenerationObjectsInfo.details currentObjectDetails = objectInfoDictionary[objectInfo.name];
                
                // Insert special string if object has special prefab, still using specification.
                if (currentObjectDetails.specification != "")
                {
                    // Objects with a specification get an extra folder level between type and
                    // name.
                    path = "Prefabs/" + currentObjectDetails.type + "/" + currentObjectDetails.specification + "/" + objectInfo.name + "/" + objectInfo.name;
                }
                else
                {
                    path = "Prefabs/" + currentObjectDetails.type + "/" + objectInfo.name + "/" + objectInfo.name;
                }
                
                // Model and colour are drawn separately, and the colour count depends on the
                // model. Indices below 10 get a leading zero: model 3 and colour 12 append _03_12
                // to the path.
                int modelIndex = generationRandom.Next(currentObjectDetails.modelAmount);
                int colourIndex = generationRandom.Next(currentObjectDetails.colourAmount[modelIndex]);
                string modelValue;
                if (modelIndex <= 9)
                {
                    modelValue = "0" + modelIndex;
                }
                else
                {
                    modelValue = "" + modelIndex;
                }

                string colourValue;
                if (colourIndex <= 9)
                {
                    colourValue = "0" + colourIndex;
                }
                else
                {
                    colourValue = "" + colourIndex;
                }
                
                path = path + "_" + modelValue + "_" + colourValue;

                return Instantiate(Resources.Load(path) as GameObject, Vector3.zero, Quaternion.identity);
            }
        }

        if (!isBackgroundObject)
        {
            foreach (WorldGenerationInfoClasses.InfoShort character in subBiomeInfo.characters)
            {
                chanceLimit += character.probability;
            
                if (chanceLimit > value)
                {
                    // Characters load from the current theme's character folder by name, without
                    // any model or colour suffix.
                    return Instantiate(Resources.Load("Prefabs/Character/" + currentGeneratedThemeName + "/" + character.name) as GameObject, Vector3.zero, Quaternion.identity);
                }
            }
        }
        
        // Reached when no running total exceeds the drawn value, in which case the caller receives
        // null.
        Debug.Log("<color=#FFAA00FF>No object or character could be choosen.</color>");
        return null;
    }

    /// <summary>
    /// Places left, right and top colliders for the current theme using the section grid. The left
    /// one goes at the first section of biome 1, the right one at the first section of the closing
    /// edge biome, and the top one spans both, boundaryHeightOrDepth above the left point.
    /// </summary>
    private void CreateBoundarys()
    {
        Vector3 position = Vector3.zero;

        // Offsetting by half the thickness puts the collider's inner face on the start point.
        position.x = groundSectionInformation[currentGeneratedThemeIndex][1][0][0].startPoint.x - boundaryThickness * 0.5f;
        position.y = groundSectionInformation[currentGeneratedThemeIndex][1][0][0].startPoint.y;

        GameObject leftBoundary = Instantiate(boundaryPrefab, position, Quaternion.identity);
        leftBoundary.name = "BoundaryFront";
        leftBoundary.transform.parent = themeEmpties[currentGeneratedThemeIndex].transform.Find("BoundaryObjects").transform;   
        
        // Side colliders are 800 tall, centred on the height of the left ground point.
        leftBoundary.GetComponent<BoxCollider2D>().size = new Vector2(boundaryThickness, boundaryHeightOrDepth * 2);

        position.x = groundSectionInformation[currentGeneratedThemeIndex][currentGeneratedBiomeIndex][0][0].startPoint.x + boundaryThickness * 0.5f;

        GameObject rightBoundary = Instantiate(boundaryPrefab, position, Quaternion.identity);
        rightBoundary.name = "BoundaryBack";
        rightBoundary.transform.parent = themeEmpties[currentGeneratedThemeIndex].transform.Find("BoundaryObjects").transform;   
        
        rightBoundary.GetComponent<BoxCollider2D>().size = new Vector2(boundaryThickness, boundaryHeightOrDepth * 2);
        
        // The top collider is centred over the span and widened by one thickness per side, so it
        // covers both side colliders. Its centre sits 400 + 32 above the left ground point, so its
        // lower face meets the tops of the side colliders.
        float width = groundSectionInformation[currentGeneratedThemeIndex][currentGeneratedBiomeIndex][0][0].startPoint.x - groundSectionInformation[currentGeneratedThemeIndex][1][0][0].startPoint.x;
        position.x = groundSectionInformation[currentGeneratedThemeIndex][1][0][0].startPoint.x + width * 0.5f;
        position.y = groundSectionInformation[currentGeneratedThemeIndex][1][0][0].startPoint.y + boundaryHeightOrDepth + boundaryThickness * 0.5f;

        GameObject topBoundary = Instantiate(boundaryPrefab, position, Quaternion.identity);
        topBoundary.name = "BoundaryTop";
        topBoundary.transform.parent = themeEmpties[currentGeneratedThemeIndex].transform.Find("BoundaryObjects").transform;   
        
        topBoundary.GetComponent<BoxCollider2D>().size = new Vector2(width + boundaryThickness * 2, boundaryThickness);

        // Bottom boundary is not used, since it can never be accessed realistically.
    }
    
    /// <summary>
    /// Tiles the parallax layers across the theme's horizontal extent plus a buffer on each side,
    /// all at a fixed offset below the theme's start height.
    /// </summary>
    private void CreateBackground(Vector3 currentThemeStart, Vector3 currentThemeEnd, string themeName)
    {
        GameObject backgroundEmpty = themeEmpties[currentGeneratedThemeIndex].transform.Find("BackgroundObjects").gameObject;
        float yPosition = currentThemeStart.y + backgroundYOffset;
        string prefabPath;
        float positionX;
        
        for (int j = 0; j < backgroundAmount; j++)
        {
            GameObject currentEmpty = new GameObject();
            currentEmpty.transform.parent = backgroundEmpty.transform;

            // Getting prefab.
            if (j <= 9)
            {
                currentEmpty.name = "Background0" + j;
                prefabPath = "Prefabs/Background/" + themeName + "/Background0" + j + "_" + themeName;
            }
            else
            {
                currentEmpty.name = "Background" + j;
                prefabPath = "Prefabs/Background/" + themeName + "/Background" + j + "_" + themeName;
            }
            
            // Setting offsets.
            positionX = currentThemeStart.x - backgroundSpaceBuffer;
            // For layer j, depth is 128 * (j + 1) and scale is 0.125 times depth; layer 0 gets z
            // 128 and scale 16, so each tile is 32 * 16 = 512 wide. Tiles run from 2048 left of
            // the start until past the end plus one tile plus 2048.
            float distance = (j + 1) * backgroundDistance;
            float scaleFactor = backgroundScaleFactor * distance;
                
            // Filling offset space.
            while(positionX < currentThemeEnd.x + backgroundPieceWidth * scaleFactor + backgroundSpaceBuffer)
            {
                GameObject currentBackgroundPiece = Instantiate((Resources.Load(prefabPath) as GameObject), new Vector3(positionX, yPosition, distance), Quaternion.identity);
                currentBackgroundPiece.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
                currentBackgroundPiece.transform.parent = currentEmpty.transform;

                positionX += backgroundPieceWidth * scaleFactor;
            }
        }
    }

    /// <summary>
    /// Turns plane 0's ground into straight lines, cuts them into sections of groundSectionLength
    /// and stores them as the current sub-biome's section list. Consecutive pieces with the same
    /// start-to-end vector merge into one line, so three identical flat pieces in a row become one
    /// line three pieces long.
    /// </summary>
    private void CreateSubBiomeMesh(GameObject[][] subBiomeGroundPiecesPerPlane)
    {
        List<Vector2> linePoints = new List<Vector2>();
        List<Vector2> startPoints = new List<Vector2>();

        int index = -1;
        Vector2 previousGradient = Vector2.zero;
        Vector2 gradient;
        foreach (GameObject groundPiece in subBiomeGroundPiecesPerPlane[0])
        {
            GroundObjectLogic groundPieceLogic = groundPiece.GetComponent<GroundObjectLogic>();
            Vector3 startPoint = groundPiece.transform.position + groundPieceLogic.groundStartPoint;
            Vector3 endPoint = groundPiece.transform.position + groundPieceLogic.groundEndPoint;
                
            gradient = (Vector2)(-startPoint + endPoint);
            
            if (gradient != previousGradient)
            {
                index++;

                linePoints.Add(gradient);
                startPoints.Add(startPoint);
            }
            else
            {
                linePoints[index] += gradient;
            }

            previousGradient = gradient;
        }

        List<GroundSectionInfo> subBiomeGroundSectionInfo = new List<GroundSectionInfo>();
        float currentInitialLocalStartLength = 0;
        // The previous end piece may belong to the previous sub-biome, which is why it lives in a
        // field between calls.
        GroundSectionInfo finishedPreviousLastInfo = previousSubBiomeLastGroundSectionInfo;
        for (int n = 0; n < linePoints.Count; n++)
        {
            Vector2 currentGradient = linePoints[n];

            Vector2 currentStartPoint = startPoints[n];

            Vector2 normal = currentGradient.normalized * groundSectionLength;
            // Sections continue across line joints: currentInitialLocalStartLength is how far into
            // this line the first whole section starts, and the previous line's partial end
            // section is stretched to that point. A 3.4-long line starting at 0 gives three Free
            // sections and a 0.4 end piece; the next line then starts its sections 0.6 in.
            Vector2 nextPoint = currentStartPoint + normal * (currentInitialLocalStartLength * groundSectionsPerDistanceUnit);
            
            if (finishedPreviousLastInfo != null)
            {
                finishedPreviousLastInfo.endPoint = nextPoint;
                finishedPreviousLastInfo.midPoint = finishedPreviousLastInfo.startPoint + (finishedPreviousLastInfo.endPoint - finishedPreviousLastInfo.startPoint) * 0.5f;
            }
            
            float leftover = currentGradient.magnitude - currentInitialLocalStartLength;
            
            // Whole sections that fit into what is left of the line; the cast drops the fractional
            // part.
            int pieceAmount = (int)(leftover * groundSectionsPerDistanceUnit);
            
            for (int piece = 0; piece < pieceAmount; piece++)
            {
                GroundSectionInfo newInfo = new GroundSectionInfo();
                newInfo.startPoint = nextPoint;
                newInfo.midPoint = nextPoint + normal * 0.5f;
                newInfo.endPoint = nextPoint + normal;
                
                // Initialize planes to free.
                newInfo.statePerPlane = new GroundSectionStates[subBiomeGroundPiecesPerPlane.Length];
                for (int k = 0; k < newInfo.statePerPlane.Length; k++)
                {
                    newInfo.statePerPlane[k] = GroundSectionStates.Free;
                }
                
                subBiomeGroundSectionInfo.Add(newInfo);

                nextPoint = nextPoint + normal;
            }

            // The rest of the line becomes an end section marked Unusable on every plane, so
            // FillSubBiome never places anything across a bend.
            GroundSectionInfo endPieceInfo = new GroundSectionInfo();
            endPieceInfo.startPoint = nextPoint;
            endPieceInfo.endPoint = startPoints[n] + currentGradient;
            endPieceInfo.midPoint = endPieceInfo.startPoint + (endPieceInfo.endPoint - endPieceInfo.startPoint) * 0.5f; 
            
            // Initialize planes to unusable.
            endPieceInfo.statePerPlane = new GroundSectionStates[subBiomeGroundPiecesPerPlane.Length];
            for (int k = 0; k < endPieceInfo.statePerPlane.Length; k++)
            {
                endPieceInfo.statePerPlane[k] = GroundSectionStates.Unusable;
            }
            
            subBiomeGroundSectionInfo.Add(endPieceInfo);

            leftover -= pieceAmount * normal.magnitude;

            // Turns the unused remainder into the start distance on the next line, for example 1 -
            // 0.4 = 0.6.
            currentInitialLocalStartLength = groundSectionLength - leftover;

            finishedPreviousLastInfo = endPieceInfo;
            previousSubBiomeLastGroundSectionInfo = endPieceInfo;
        }
        
        // Replaces the placeholder that GenerateSubBiome added at this index.
        groundSectionInformation[currentGeneratedThemeIndex][currentGeneratedBiomeIndex][currentGeneratedSubBiomeIndex] = subBiomeGroundSectionInfo;    
    }

    /// <summary>
    /// Logs the fraction and shows it as a percentage with one decimal in the current culture's
    /// number format, so 0.325 shows as 32.5%.
    /// </summary>
    private void UpdateGenerationProgress(float progress) 
    {
        Debug.Log("Generation progress: " + progress);
        tempProgressText.text = "Generating world.\n" + (progress * 100).ToString("N1") + "%";
    }

    private void ToggleGenerationProgress(bool doShow)
    {
        tempProgressText.enabled = doShow;
    }

    /// <summary>
    /// Every refreshTime seconds, draws each section as a line at every plane's depth, coloured by
    /// state, with lines lasting until the next redraw. Neighbouring sections alternate between
    /// full and 0.7-dimmed colours so their borders stay visible.
    /// </summary>
    private IEnumerator DebugDrawNavMesh()
    {
        float refreshTime = 4;
        float dimmFactor = 0.7f;
        
        Color freeColourA = new Color(0,1,1,1);
        Color fullColourA = new Color(1, 0, 0, 1);
        Color reservedColourA = new Color(1, 0, 1, 1);
        Color unusableColourA = new Color(0, 0, 1, 1);
        
        Color freeColourB = new Color(freeColourA.r * dimmFactor, freeColourA.g * dimmFactor, freeColourA.b * dimmFactor, 1);
        Color fullColourB = new Color(fullColourA.r * dimmFactor, fullColourA.g * dimmFactor, fullColourA.b * dimmFactor, 1);
        Color reservedColourB = new Color(reservedColourA.r * dimmFactor, reservedColourA.g * dimmFactor, reservedColourA.b * dimmFactor, 1);
        Color unusableColourB = new Color(unusableColourA.r * dimmFactor, unusableColourA.g * dimmFactor, unusableColourA.b * dimmFactor, 1);
        
        while(true)
        {
            if (debugDrawNavMesh)
            {
                foreach (List<List<List<GroundSectionInfo>>> themeInfo in groundSectionInformation)
                {
                    foreach (List<List<GroundSectionInfo>> biomeInfo in themeInfo)
                    {
                        foreach (List<GroundSectionInfo> subBiomeInfo in biomeInfo)
                        {
                            bool alternate = false;
                            Color colour = Color.black;
                            Vector3 start = Vector3.zero;
                            Vector3 end = Vector3.zero;

                            for (int n = 0; n < subBiomeInfo.Count; n++)
                            {
                                start = new Vector3(subBiomeInfo[n].startPoint.x, subBiomeInfo[n].startPoint.y, 0);
                                end = new Vector3(subBiomeInfo[n].endPoint.x, subBiomeInfo[n].endPoint.y, 0);

                                for (int p = 0; p < subBiomeInfo[n].statePerPlane.Length; p++)
                                {
                                    switch (subBiomeInfo[n].statePerPlane[p])
                                    {
                                        case GroundSectionStates.Free:
                                            if (!alternate)
                                            {
                                                colour = freeColourA;
                                            }
                                            else
                                            {
                                                colour = freeColourB;
                                            }
                                            break;
                                        case GroundSectionStates.Full:
                                            if (!alternate)
                                            {
                                                colour = fullColourA;
                                            }
                                            else
                                            {
                                                colour = fullColourB;
                                            }
                                            break;
                                        case GroundSectionStates.Reserved:
                                            if (!alternate)
                                            {
                                                colour = reservedColourA;
                                            }
                                            else
                                            {
                                                colour = reservedColourB;
                                            }
                                            break;
                                        case GroundSectionStates.Unusable:
                                            if (!alternate)
                                            {
                                                colour = unusableColourA;
                                            }
                                            else
                                            {
                                                colour = unusableColourB;
                                            }
                                            break;
                                    }

                                    Vector3 offset;
                                    // Depth offsets match the plane positions created in
                                    // GenerateTheme, including the background plane at
                                    // planeDistance * (planeAmount - 1) + backgroundPlaneDistance.
                                    if (p < planeAmount)
                                    {
                                        offset = Vector3.forward * p * planeDistance;
                                    }
                                    else
                                    {
                                        offset = Vector3.forward * (planeDistance * (planeAmount - 1) + backgroundPlaneDistance);
                                    }
                                    
                                    Debug.DrawLine(start + offset, end + offset, colour, refreshTime);
                                }

                                // Alternates per section, not per plane, so all planes of one
                                // section share the same brightness.
                                alternate = !alternate;
                            }
                        }
                    }
                }
            }
            
            // Waits the same time that each drawn line lasts, so lines are replaced just as they
            // expire.
            yield return new WaitForSeconds(refreshTime);
        }
    }
}
