/*
 * Drives one character, player or AI, through a world of themes, biomes, sub biomes and ground
 * sections laid out over several depth planes. Each FixedUpdate it turns the arm toward
 * armDirection and works out again which biome, sub biome and ground section hold its x position.
 * It also moves the hurt sprite mask and decides which attacking AI agents may take a fight
 * position. Input and AI code call the public move, jump, plane, item, hat and mask methods.
 * Collisions arrive through CharacterForwardCollision components linked in Start, spawn pooled
 * blood and lower health. At zero health the character becomes a ragdoll, drops everything and
 * hands off to a respawn delay or the AI death reaction.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Every character needs an ObjectLogic on the same object. Awake fetches it first, and the code
/// below reads its theme, plane and layer indices almost everywhere.
/// </summary>
[RequireComponent(typeof(ObjectLogic))]
public class CharacterLogic : MonoBehaviour
{
    // Components.
    [SerializeField]
    public int isPlayer { private get; set; } = -1;
    /// <summary>
    /// The isPlayer property above is -1 for AI characters. A value of 0 or more marks a player,
    /// unlocks the debug keys and spawn checkpoints, and is used as the index into
    /// GameLogic.instance.playerCameras when teleporting.
    /// </summary>
    public ObjectLogic objectLogic;
    /// <summary>
    /// Fetched in Awake only when isPlayer is negative, so it stays null for players.
    /// HandleCollision relies on that null to skip the AI hit reaction.
    /// </summary>
    CharacterAI characterAI;

    // Settings.
    private static float  bloodObjectScaleFactor                   = 2f;
    /// <summary>
    /// Blood particle start speed is the impact speed (clamped to maxHitRelativeVelocity) times the
    /// min or max multiplier times this factor. At an impact of 32 that gives a range of 12.8 to
    /// 19.2.
    /// </summary>
    private static float  particleSpeedScaleFactor                 = 0.5f;
    private static float  minBloodParticleSpeedMultiplier          = 0.8f;
    private static float  maxBloodParticleSpeedMultiplier          = 1.2f;
    private static float  minBloodParticleSize                     = 0.25f;
    private static float  maxBloodParticleSize                     = 0.5f;
    /// <summary>
    /// HandleCollision creates one blood particle system per this much damage, truncated: 10 damage
    /// gives 2 systems and 3 damage gives none.
    /// </summary>
    private static float  damagePerBloodParticle                   = 4f;
    /// <summary>
    /// Collisions slower than the minimum deal no damage unless the hitting object ignores relative
    /// velocity. The maximum only caps the impact speed used for blood speed, not the damage.
    /// DropItem also compares against the minimum minus 1.
    /// </summary>
    private static float  minHitRelativeVelocity                   = 8f;
    private static float  maxHitRelativeVelocity                   = 32f;
    /// <summary>
    /// UpdateHurtSpriteMask places the mask half of this height above the top of the skin bounds.
    /// At full health it adds the unhurt distance on top so that the mask sits fully clear of the
    /// body.
    /// </summary>
    private static float  hurtSpriteMaskHeight                     = 8f;
    private static float  hurtSpriteMaskUnhurtUpDistance           = 4f;
    /// <summary>
    /// Length of every reach ray in GetClosestItem and in the reach debug lines.
    /// </summary>
    private static float  reach                                    = 4f;
    /// <summary>
    /// Five rays in total, one centre ray plus two per side, fanned 2.5 degrees apart, so the outer
    /// rays sit at plus and minus 5 degrees from armDirection.
    /// </summary>
    private static float  reachDirectionVariationDegrees           = 2.5f;
    private static int    reachDirectionVariationAmountPerSide     = 2;
    /// <summary>
    /// Added to an item's sorting order on pickup and subtracted on drop; the two calls must stay
    /// symmetric or the item keeps a shifted order.
    /// </summary>
    private static int    itemHoldSortingOrderChange               = -7000;
    /// <summary>
    /// DropItem waits this long before collisions between a fast-moving dropped item and this
    /// character are turned back on.
    /// </summary>
    private static float  removeDroppedItemCollisionDelay          = 0.2f;
    /// <summary>
    /// Base sorting offsets for worn attire. Each extra stacked hat or mask adds its stack step of
    /// 20 to the base, so the third hat gets -3000 + 2 * 20 = -2960.
    /// </summary>
    private static int    hatWearSortingOrderChange                = -3000;
    private static int    maskLowerWearSortingOrderChange          = -4000;
    private static int    maskUpperWearSortingOrderChange          = -1000;
    /// <summary>
    /// Stack limits apply only when stacking is enabled. A new hat or mask on a full stack first
    /// drops the top one.
    /// </summary>
    private static int    maxHatStackAmount                        = 8;
    private static int    maxMaskStackAmount                       = 4;
    private static int    hatStackSortingLayerOrderChange          = 20;
    private static int    maskStackSortingLayerOrderChange         = 20;
    /// <summary>
    /// Wait times for the two walk cycle reset coroutines. Both are stopped by AnimateLegs, so they
    /// only apply once the legs stop being animated for that long.
    /// </summary>
    private static float  walkcycleSoftResetTime                   = 1f;
    private static float  walkcycleHardResetTime                   = 3f;
    /// <summary>
    /// The legs swing between the initial degree minus and plus the max added degree, which is -45
    /// to 45 with these values.
    /// </summary>
    private static float  walkCycleInitialDegree                   = 0f;
    private static float  walkcycleMaxAddedDegree                  = 45f;
    /// <summary>
    /// Range of degrees the walk cycle moves per call to AnimateLegs, each scaled by the speed
    /// factor: slowest at the ends of a swing and fastest in its middle.
    /// </summary>
    private static float  minWalkCycleDegreeMovePerFixedUpdate     = 1f;
    private static float  maxWalkCycleDegreeMovePerFixedUpdate     = 6f;
    /// <summary>
    /// HorizontalMove only adds force while the horizontal velocity lies within plus or minus this
    /// value. It never brakes, so a faster character simply gets no extra push.
    /// </summary>
    private static float  maxMoveSpeed                             = 6f;
    /// <summary>
    /// Multiplied by the ground direction vector, the input direction and Time.deltaTime in
    /// HorizontalMove.
    /// </summary>
    private static float  movementForce                            = 10000f;
    private static float  jumpForce                                = 4000f;
    /// <summary>
    /// Cooldown lengths in seconds. Each is applied by a coroutine that clears and later sets the
    /// matching may-flag.
    /// </summary>
    private static float  jumpCooldown                             = 2f;
    private static float  planeChangeCooldown                      = 0.4f;
    private static float  switchItemCooldown                       = 0.2f;
    /// <summary>
    /// Ground section index used when entering a biome from the front. From the back the index is
    /// the section count minus this value plus 2, which also sets the default
    /// spawnGroundSectionIndex.
    /// </summary>
    private static int    spawnIntoBiomeSectionAmount              = 4;
    /// <summary>
    /// Teleport casts rays down from this height above a section's middle point, with samples
    /// spaced 0.1 apart, five per side plus the centre: eleven rays covering plus and minus 0.5
    /// units.
    /// </summary>
    private static float  spawnCheckMaxHeight                      = 40f;
    private static float  spawnCheckSampleDistance                 = 0.1f;
    private static int    spawnCheckSampleAmountPerSide            = 5;

    /// <summary>
    /// Resource paths loaded once by GetPrefabs during Awake.
    /// </summary>
    private static string bloodObjectPrefabPath                    = "Prefabs/Effect/Blood/Effect_Blood_Object";
    private static string bloodParticleSystemPrefabPath            = "Prefabs/Effect/Blood/Effect_Blood_ParticleSystem";
    /// <summary>
    /// Loaded prefabs used when the blood pools have nothing to recycle or are still below their
    /// limit.
    /// </summary>
    GameObject            bloodObjectPrefab;
    GameObject            bloodParticleSystemPrefab;

    /// <summary>
    /// When stacking is off, Update drops all but one hat or mask every frame, and SwitchHat or
    /// SwitchMask swap the worn one instead of stacking.
    /// </summary>
    [SerializeField]
    private bool          enableHatStacking;
    [SerializeField]
    private bool          enableMaskStacking;

    // Movement.
    [SerializeField]
    public Rigidbody2D    movementRigidbody;
    /// <summary>
    /// The transform moved by UpdateHurtSpriteMask to show the remaining health.
    /// </summary>
    [SerializeField]
    private Transform     hurtSpriteMaskTransform;
    /// <summary>
    /// Local position used as the hinge anchor on the arm segment when an item is picked up.
    /// </summary>
    [SerializeField]
    private Transform     itemHoldPosition;
    /// <summary>
    /// Indices into
    /// WorldGeneration.instance.groundSectionInformation[theme][biome][subBiome][section].
    /// FixedUpdate keeps them matched to the x position, and many lookups in this class use them
    /// directly.
    /// </summary>
    public  int           currentBiomeIndex;
    /// <summary>
    /// Only valid together with currentBiomeIndex, because it indexes the sub biome list of that
    /// biome.
    /// </summary>
    public  int           currentSubBiomeIndex;
    /// <summary>
    /// Only valid together with the two indices above; HorizontalMove reads the section they
    /// select.
    /// </summary>
    public  int           currentGroundSectionIndex;
    /// <summary>
    /// Set by HorizontalMove from the current section. AnimateLegs adds its angle to the leg
    /// rotation so the legs follow the slope. The default of right means flat ground.
    /// </summary>
    private Vector2       groundDirection               = Vector2.right;
                                                                   
    // Arm.                                                        
    [SerializeField]
    public Transform      armOrigin;
    [SerializeField]
    public Transform      aimTarget;
    /// <summary>
    /// The last entry of mainArmObjects, captured in Awake before any item is appended, so held
    /// items always hinge onto the real arm segment.
    /// </summary>
    private Transform     itemHoldArmSegment;
    /// <summary>
    /// Every Rigidbody2D under the held item. Gravity is switched off for all of them on pickup,
    /// and entry 0 supplies the velocity checked in DropItem.
    /// </summary>
    private Rigidbody2D[] currentHeldItemRigidbodies;
    [HideInInspector]
    public  GameObject    currentHeldItem              { get; private set; }
    /// <summary>
    /// Set in PickupItem to the held item's ObjectLogic.
    /// </summary>
    public  ObjectLogic   currentHeldItemObjectLogic   { get; private set; }
    /// <summary>
    /// Null when nothing is held or the item has no ItemActionBase, in which case
    /// TriggerHeldItemAction does nothing.
    /// </summary>
    public  ItemActionBase currentHeldItemAction        { get; private set; }

    // Head attire.
    [SerializeField]
    private Transform              wearingHead;
    /// <summary>
    /// The first hat is placed at headTopEndPosition; each stacked hat instead sits on the
    /// topEndPosition of the hat below it.
    /// </summary>
    [SerializeField]
    private Transform              headTopEndPosition;
    /// <summary>
    /// Every mask is placed at this point, then shifted by its own centre offset.
    /// </summary>
    [SerializeField]
    public Transform              headCenterPosition;
    /// <summary>
    /// Its local position is added to a mask's world position when it is dropped.
    /// </summary>
    [SerializeField]
    private Transform              headMaskDropPosition;
    /// <summary>
    /// Each list is used as a stack: the last element is the top item, the only one DropHat or
    /// DropMask removes.
    /// </summary>
    private List<GameObject>       wornHats;
    private List<GameObject>       wornMasksLower;
    private List<GameObject>       wornMasksUpper;

    // Walk cycle.
    public  Coroutine              resetWalkcycleSoftCoroutine;
    /// <summary>
    /// Handles for pending reset coroutines. AnimateLegs stops and clears both, so a reset only
    /// takes effect after the legs have been idle for the reset time.
    /// </summary>
    public  Coroutine              resetWalkcycleHardCoroutine;
    /// <summary>
    /// The current swing runs from the start degree to the target degree. The target alternates
    /// between +45 and -45, and the current degree moves toward it.
    /// </summary>
    private float                  walkCycleCurrentStartDegree  = walkCycleInitialDegree;
    private float                  walkCycleCurrentTargetDegree = walkCycleInitialDegree + walkcycleMaxAddedDegree;
    private float                  walkCycleCurrentDegree       = walkCycleInitialDegree;
    /// <summary>
    /// Target minus start of the current swing; this initial value works out to 45. Its sign gives
    /// the swing direction and half of it marks the swing's middle in AnimateLegs.
    /// </summary>
    private float                  walkCycleInitialDirectionDifference = walkCycleInitialDegree + walkcycleMaxAddedDegree - walkCycleInitialDegree;
    /// <summary>
    /// Legs are driven through Rigidbody2D.MoveRotation, the left group mirrored against the right.
    /// </summary>
    [SerializeField]
    private Rigidbody2D[]          legObjectsLeft;
    [SerializeField]
    private Rigidbody2D[]          legObjectsRight;
    /// <summary>
    /// Each needs a ConstantForce2D, which ChangeHealth disables on death so the body falls over.
    /// </summary>
    [SerializeField]
    private GameObject[]           standingObjects;

    // Cooldowns.
    private bool                   mayJump                     = true;
    /// <summary>
    /// Each flag is cleared by its cooldown coroutine and set again when the wait ends.
    /// </summary>
    private bool                   mayChangePlane              = true;
    private bool                   maySwitchItem               = true;

    // Spawning.
    public  int                    spawnThemeIndex;
    /// <summary>
    /// Defaults match a front entry: biome 1, sub biome 0, section spawnIntoBiomeSectionAmount, the
    /// same target as TeleportToTheme with teleportToFront.
    /// </summary>
    public  int                    spawnBiomeIndex             = 1;
    public  int                    spawnSubBiomeIndex;
    public  int                    spawnGroundSectionIndex     = spawnIntoBiomeSectionAmount;
    /// <summary>
    /// Extra height above the highest surface found by the spawn rays in Teleport.
    /// </summary>
    [SerializeField]
    public  float                  spawnAboveObjectDistance    = 2f;

    // Damage.
    public        int              currentHealth               { get; private set; } = -1;
    /// <summary>
    /// Must be above 0; otherwise Awake logs an error and currentHealth keeps its default of -1.
    /// </summary>
    [SerializeField]
    public        int              maxHealth                   = 100;
    /// <summary>
    /// Sprite renderers of every object tagged CharacterAddition under the character, gathered once
    /// in Awake.
    /// </summary>
    private List<SpriteRenderer>   characterAdditions;
    /// <summary>
    /// The arm chain rotated by MainArmMove. The order matters: Awake takes the last entry as the
    /// hold segment, PickupItem appends the held item and DropItem removes the last entry again.
    /// </summary>
    [SerializeField]
    private List<GameObject>       mainArmObjects;
    /// <summary>
    /// AI agents attacking from each side, filled by code outside this class; UpdateAttackers hands
    /// out their fight-position permission.
    /// </summary>
    [HideInInspector]
    public  List<CharacterAI>      leftAttackers;
    [HideInInspector]
    public  List<CharacterAI>      rightAttackers;
    /// <summary>
    /// Sized to the plane count in Start. UpdateAttackers counts every false entry as a free plane
    /// for that side.
    /// </summary>
    [HideInInspector]
    public  bool[]                 leftAttackerPlanes;
    [HideInInspector]
    public  bool[]                 rightAttackerPlanes;

    // Debug.
    [SerializeField]
    private bool                   debugDrawReach;
    [SerializeField]
    private bool                   debugDrawSpawnCheckSamples;
    [SerializeField]
    private bool                   enableGodMode;
    /// <summary>
    /// Time of the last debug theme switch, used to throttle the T key to once per 0.25 seconds.
    /// </summary>
    private float                  lastTimeT;

    // Generic.
    public Vector2 armDirection   { private get; set; } = Vector2.zero;

    /// <summary>
    /// Copied from movementRigidbody.velocity at each FixedUpdate.
    /// </summary>
    public Vector2 currentVelocity { get; private set; } = Vector2.zero;



    /** Called on game load. **/
    private void Awake()
    {
        // Fetched first, because the checks and setup below and in Start read it.
        objectLogic = GetComponent<ObjectLogic>();

        // Get components.
        if (isPlayer < 0)
        {
            // Only AI characters keep a CharacterAI reference; players leave it null.
            characterAI = GetComponent<CharacterAI>();
        }

        // Set up lists and variables.
        wornHats           = new List<GameObject>();
        // The attire lists must exist before Update runs its stacking checks.
        wornMasksLower     = new List<GameObject>();
        wornMasksUpper     = new List<GameObject>();

        // Error messages.
        if (wearingHead == null)
		{
            // These checks only log and execution continues. An empty mainArmObjects makes the
            // next step throw, and a missing movementRigidbody fails in Start.
            Debug.Log("<color=#FFAA00FF>Transform wearingHead was not set up.</color>");
        }
        if (legObjectsLeft.Length == 0)
		{
            Debug.Log("<color=#FFAA00FF>List legObjectsLeft was not set up.</color>");
        }
        if (legObjectsRight.Length == 0)
		{
            Debug.Log("<color=#FFAA00FF>List legObjectsRight was not set up.</color>");
        }
        if (standingObjects.Length == 0)
		{
            Debug.Log("<color=#FFAA00FF>List standingObjects was not set up.</color>");
        }
        if (mainArmObjects.Count <= 0)
        {
            Debug.Log("<color=#FFAA00FF>List mainArmObjects was not set up.</color>");
        }
        if (movementRigidbody == null)
        {
            Debug.Log("<color=#FFAA00FF>Rigidbody movementRigidbody was not set up.</color>");
        }

		// Taken before any item can be appended to mainArmObjects, so this stays the arm's own
		// last segment.
		itemHoldArmSegment = mainArmObjects[mainArmObjects.Count - 1].transform;
		// currentHealth is only set here and in ChangeHealth, so an invalid maxHealth leaves it at
		// -1.
		if (maxHealth > 0)
		{
			currentHealth = maxHealth;
		}
		else
		{
			Debug.Log("<color=#FFAA00FF>Invalid value for maxHealth.</color>");
		}

        // Created here so UpdateAttackers and outside code can add to them from the first
        // FixedUpdate.
        leftAttackers     = new List<CharacterAI>();
        rightAttackers    = new List<CharacterAI>();
        characterAdditions = new List<SpriteRenderer>();

        // Walks the whole hierarchy from the root once; ToggleCharacterAdditions later only
        // touches this list.
        GetCharacterAdditions(transform);
        // Loads the blood prefabs on first use; after that the null checks skip the load.
        GetPrefabs();
	}

    /** Called when script is first enabled and before any Update calls. **/
    private void Start()
    {
        // Points every collider's CharacterForwardCollision back at this character so that its
        // collisions reach HandleCollision.
        foreach (Transform colliderObject in objectLogic.colliderObjects)
        {
            SetupCollisionForward(colliderObject.gameObject);
        }

        // Order matters: the sub biome search indexes into the biome found first, and the section
        // search into that sub biome.
        SetCurrentBiomeIndex(movementRigidbody.transform.position.x);
        SetCurrentSubBiomeIndex(movementRigidbody.transform.position.x);
        SetCurrentGroundSectionIndex(movementRigidbody.transform.position.x);

        // AI characters use their starting section as their spawn point, and their theme comes
        // from the serialized spawnThemeIndex.
        if (isPlayer < 0)
        {
            spawnBiomeIndex           = currentBiomeIndex;
            spawnSubBiomeIndex        = currentSubBiomeIndex;
            spawnGroundSectionIndex   = currentGroundSectionIndex;
            objectLogic.currentThemeIndex = spawnThemeIndex;
        }

        // One slot per plane; WorldGeneration.instance has to exist by Start.
        leftAttackerPlanes  = new bool[WorldGeneration.instance.planeAmount];
        rightAttackerPlanes = new bool[WorldGeneration.instance.planeAmount];

        // Runs for the life of the component and draws only while debugDrawReach is on and an arm
        // direction is set.
        StartCoroutine(DebugDrawReachLines());
    }

    /** Called between every frame, after Update. **/
    private void Update()
    {
        // Drop hat.

        if (!enableHatStacking)
        {
            // With stacking off, Update drops every hat but the first one worn, since DropHat
            // always removes the last.
            if (wornHats.Count > 1)
            {
                DropAllHats(true);
            }
        }

        // Drop masks.

        if (!enableMaskStacking)
        {
            // Lower and upper masks are checked separately, so one of each can be worn while
            // stacking is off.
            if (wornMasksLower.Count > 1)
            {
                DropAllMasks(false, true);
            }
            if (wornMasksUpper.Count > 1)
            {
                DropAllMasks(true, true);
            }
        }
    }

    /// <summary>
    /// Runs the physics-rate work: arm rotation, position indices, velocity copy, debug keys, hurt
    /// mask and attacker permissions.
    /// </summary>
    private void FixedUpdate()
    {
        // Move arm.
        if (armDirection != Vector2.zero)
        {
            // Skipped while armDirection is zero, so the arm keeps its last rotation.
            MainArmMove();
            if (debugDrawReach)
            {
                DebugDrawReachLines();
            }
        }

        // Recomputed every physics step; for a player, crossing into another biome also moves the
        // spawn point through SetSpawnPoint.
        SetCurrentBiomeIndex(movementRigidbody.transform.position.x);
        SetCurrentSubBiomeIndex(movementRigidbody.transform.position.x);
        SetCurrentGroundSectionIndex(movementRigidbody.transform.position.x);
        // Copied after the index update, so outside readers see this step's velocity.
        currentVelocity = movementRigidbody.velocity;

        // Go to next theme, for debugging.

        if (Input.GetKey(KeyCode.T))
        {
            // Players only, throttled to one switch per 0.25 seconds while T is held.
            if ((Time.time > lastTimeT + 0.25f) && isPlayer >= 0)
            {
                lastTimeT = Time.time;
                // Wraps to theme 0 after the last theme: with 3 themes, 2 goes to 0.
                int newThemeIndex = objectLogic.currentThemeIndex + 1;
                if (newThemeIndex >= WorldGeneration.instance.groundSectionInformation.Length)
                {
                    newThemeIndex = 0;
                }

                // Places the player at the front of the new theme's second biome.
                TeleportToTheme(newThemeIndex, true);
            }
        }

        // Kill myself, for debugging.

        if (Input.GetKey(KeyCode.H))
        {
            // A change of -999999 drives health to zero through the normal clamp, so the usual
            // death handling runs.
            if (isPlayer >= 0)
            {
                ChangeHealth(-999999);
            }
        }

        // Runs every step so the mask follows the head as the body moves.
        UpdateHurtSpriteMask();

        // Attackers.
        UpdateAttackers();
    }



    /** Gets the prefabs that have to be instantiated during gameplay. **/
    private void GetPrefabs()
    {
        // Loaded from Resources only when still null, so repeated calls cost nothing.
        if (bloodObjectPrefab == null)
        {
            bloodObjectPrefab = (GameObject)Resources.Load(bloodObjectPrefabPath);
        }
        if (bloodParticleSystemPrefab == null)
        {
            bloodParticleSystemPrefab = (GameObject)Resources.Load(bloodParticleSystemPrefabPath);
        }
    }

    /** Sets the current biome. **/
    private void SetCurrentBiomeIndex(float currentXPosition)
    {
        // Clamps an index left over from a larger theme. For a player this also resets the spawn
        // point to the end of the last biome.
        if (currentBiomeIndex >= WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex].Count)
        {
            currentBiomeIndex = WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex].Count - 1;
            if (isPlayer >= 0)
            {
                SetSpawnPoint(false);
            }
        }

        // Steps the index one biome at a time until the x position lies between the first section
        // start and the last section end of that biome.
        bool currentBiomeIndexIsCorrect = false;
        while (!currentBiomeIndexIsCorrect)
        {
            // The biome starts at the start point of section 0 in its sub biome 0.
            if (currentXPosition >= WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][0][0].startPoint.x)
            {
                // The biome ends at the end point of its last section in its last sub biome; the
                // end is exclusive.
                int lastSubBiomeIndex = WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex].Count - 1; // Last sub biome index.
                int lastGroundSectionIndex = WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][lastSubBiomeIndex].Count - 1; // Last ground section index.
                if (currentXPosition < WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][lastSubBiomeIndex][lastGroundSectionIndex].endPoint.x)
                {
                    currentBiomeIndexIsCorrect = true;
                }
                else // Next biome.
                {
                    // Moving forward makes the new biome a front checkpoint for players.
                    currentBiomeIndex++;
                    if (isPlayer >= 0)
                    {
                        SetSpawnPoint(true);
                    }
                }
            }
            else // Previous biome.
            {
                // Moving back sets a player's spawn point near the end of the biome they walked
                // back into.
                currentBiomeIndex--;
                if (isPlayer >= 0)
                {
                    SetSpawnPoint(false);
                }
            }
        }
    }

    /** Sets the current sub biome. **/
    private void SetCurrentSubBiomeIndex(float currentXPosition)
    {
        // Clamps a sub biome index left from a previous biome that had more sub biomes.
        if (currentSubBiomeIndex >= WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex].Count)
        {
            currentSubBiomeIndex = WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex].Count - 1;
        }

        bool currentSubBiomeIndexIsCorrect = false;
        while (!currentSubBiomeIndexIsCorrect)
        {
            // The same walk as for biomes, but with bounds from one sub biome's first and last
            // sections.
            if (currentXPosition >= WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][currentSubBiomeIndex][0].startPoint.x)
            {
                int lastGroundSectionIndex = WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][currentSubBiomeIndex].Count - 1; // Last ground section index.
                if (currentXPosition < WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][currentSubBiomeIndex][lastGroundSectionIndex].endPoint.x)
                {
                    currentSubBiomeIndexIsCorrect = true;
                }
                else // Next sub biome.
                {
                    // Several steps in one call are possible when the position jumped, for example
                    // after a teleport.
                    currentSubBiomeIndex++;
                }
            }
            else // Previous sub biome.
            {
                currentSubBiomeIndex--;
            }
        }
    }

    /** Sets the current ground section. **/
    private void SetCurrentGroundSectionIndex(float currentXPosition)
    {
        // Clamps a section index left from a previous sub biome that had more sections.
        if (currentGroundSectionIndex >= WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][currentSubBiomeIndex].Count)
        {
            currentGroundSectionIndex = WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][currentSubBiomeIndex].Count - 1;
        }

        bool currentGroundSectionIndexIsCorrect = false;
        while (!currentGroundSectionIndexIsCorrect)
        {
            // A section covers start x inclusive to end x exclusive, so a position on a shared
            // border belongs to the later section.
            if (currentXPosition >= WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][currentSubBiomeIndex][currentGroundSectionIndex].startPoint.x)
            {
                if (currentXPosition < WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][currentSubBiomeIndex][currentGroundSectionIndex].endPoint.x)
                {
                    currentGroundSectionIndexIsCorrect = true;
                }
                else // Next ground section.
                {
                    currentGroundSectionIndex++;
                }
            }
            else // Previous ground section.
            {
                currentGroundSectionIndex--;
            }
        }
    }

    /** Set the spawn point based on whether the player is entering from the front (checkpoint player), or from the back (AI). **/
    private void SetSpawnPoint(bool enteredBiomeFromFront)
    {
        // The spawn point takes the theme, biome and entry side at the moment a biome border is
        // crossed.
        spawnThemeIndex    = objectLogic.currentThemeIndex;
        spawnBiomeIndex    = currentBiomeIndex;
        // Front entry starts at sub biome 0; back entry uses the last sub biome.
        spawnSubBiomeIndex = enteredBiomeFromFront ? 0 : WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex].Count - 1;
        if (enteredBiomeFromFront)
        {
            // Front entry: a few sections into the biome.
            spawnGroundSectionIndex = spawnIntoBiomeSectionAmount;
        }
        else
        {
            // With 20 sections in the last sub biome, a back entry spawns at 20 - (4 + 2) = 14.
            spawnGroundSectionIndex = WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][spawnSubBiomeIndex].Count - (spawnIntoBiomeSectionAmount + 2); // + 2 for the spawn zone and last segment to sit next to the spawn zone.
        }
    }

    /** Horizontally moves the character in the desired direction. **/
    public void HorizontalMove(float direction)
    {
        // The start-to-end vector of the current section, so the push follows that section's
        // slope. It is also stored for AnimateLegs.
        groundDirection = (WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][currentSubBiomeIndex][currentGroundSectionIndex].endPoint - WorldGeneration.instance.groundSectionInformation[objectLogic.currentThemeIndex][currentBiomeIndex][currentSubBiomeIndex][currentGroundSectionIndex].startPoint);
        // Force is only added while the speed is within the cap; above it the character keeps its
        // speed without extra push.
        if ((movementRigidbody.velocity.x <= maxMoveSpeed) && (movementRigidbody.velocity.x >= -maxMoveSpeed))
        {
            // Uses ForceMode2D.Force and scales by Time.deltaTime. The direction value scales and
            // signs the push.
            movementRigidbody.AddForce(groundDirection * direction * movementForce * Time.deltaTime, ForceMode2D.Force);
        }
    }

    /** Changes the plane the character is on. **/
    public void VerticalMove(int direction)
    {
        if (mayChangePlane)
        {
            // Only a step of -1 or +1 that stays within the planes 0 to planeAmount - 1 is tried.
            if ((objectLogic.currentPlaneIndex > 0 && direction == -1)
                || (objectLogic.currentPlaneIndex < WorldGeneration.instance.planeAmount - 1 && direction == 1))
            {
                // The cooldown starts only when ObjectLogic reports a successful plane change, so
                // a blocked attempt can be retried at once.
                if (objectLogic.TryChangePlane(direction, true))
                {
                    StartCoroutine(StartMayChangePlaneCooldown());
                }
            }
        }
    }

    /** Lets the character jump. **/
    public void Jump()
    {
        if (mayJump)
        {
            // An upward impulse scaled by Time.deltaTime. Nothing here checks for ground contact;
            // only the cooldown limits repeats.
            movementRigidbody.AddForce(Vector2.up * jumpForce * Time.deltaTime, ForceMode2D.Impulse);

            StartCoroutine(StartJumpCooldown());
        }
    }

    /** Coroutine that keeps the character from spamming jumps. **/
    private IEnumerator StartJumpCooldown()
    {
        // The flag stays false for the whole wait, so Jump ignores calls until the coroutine
        // resumes.
        mayJump = false;

        yield return new WaitForSeconds(jumpCooldown);

        mayJump = true;
    }

    /** Coroutine that keeps the character from spamming plane changes. **/
    private IEnumerator StartMayChangePlaneCooldown()
    {
        mayChangePlane = false;

        yield return new WaitForSeconds(planeChangeCooldown);

        mayChangePlane = true;
    }

    /** Teleports the player to its current spawn points. */
    public void TeleportToSpawn()
    {
        // Goes through Teleport, which indexes playerCameras with isPlayer, so this needs a player
        // index.
        Teleport(spawnThemeIndex, spawnBiomeIndex, spawnSubBiomeIndex, spawnGroundSectionIndex);
    }

    /** Teleports the player to the start or end of a specified theme. */
    public void TeleportToTheme(int newThemeIndex, bool teleportToFront)
    {
        int biomeIndex;
        int subBiomeIndex;
        int groundSectionIndex;

        // Front: biome 1, sub biome 0 and section spawnIntoBiomeSectionAmount, matching
        // SetSpawnPoint for a front entry.
        if (teleportToFront)
        {
            biomeIndex = 1;
            subBiomeIndex = 0;
            groundSectionIndex = spawnIntoBiomeSectionAmount;
        }
        else
        {
            // Back: the second to last biome, its last sub biome and the section count minus
            // (spawnIntoBiomeSectionAmount + 2).
            biomeIndex = WorldGeneration.instance.groundSectionInformation[newThemeIndex].Count - 2;
            subBiomeIndex = WorldGeneration.instance.groundSectionInformation[newThemeIndex][biomeIndex].Count - 1;
            groundSectionIndex = WorldGeneration.instance.groundSectionInformation[newThemeIndex][biomeIndex][subBiomeIndex].Count - (spawnIntoBiomeSectionAmount + 2);
        }

        Teleport(newThemeIndex, biomeIndex, subBiomeIndex, groundSectionIndex);
    }

    /** Teleports the player to a specific position in their theme. */
    private void Teleport(int themeIndex, int biomeIndex, int subBiomeIndex, int groundSectionIndex)
    {
        // Pick a valid random plane.
        List<int> possiblePlaneIndices = new List<int>();
        // Collects every plane whose state at the target section is not Full; at least one must
        // exist, because the random pick below indexes this list.
        for (int p = 0; p < WorldGeneration.instance.planeAmount; p++)
        {
            if (WorldGeneration.instance.groundSectionInformation[themeIndex][biomeIndex][subBiomeIndex][groundSectionIndex].statePerPlane[p] != WorldGeneration.GroundSectionStates.Full)
            {
                possiblePlaneIndices.Add(p);
            }
        }
        // Random.Range with int arguments excludes the upper bound, so every index in the list can
        // be picked.
        int planeIndex = possiblePlaneIndices[Random.Range(0, possiblePlaneIndices.Count)];

        // Determine the spawn point, roughly half-way the ground section.
        Vector2 groundSectionStartPoint = WorldGeneration.instance.groundSectionInformation[themeIndex][biomeIndex][subBiomeIndex][groundSectionIndex].startPoint;
        Vector2 groundSectionEndPoint;
        // The section's end is taken as the next section's start; for the last section that is the
        // first section of the next sub biome, which must exist.
        if (groundSectionIndex != WorldGeneration.instance.groundSectionInformation[themeIndex][biomeIndex][subBiomeIndex].Count - 1) // Not the last ground section.
        {
            groundSectionEndPoint = WorldGeneration.instance.groundSectionInformation[themeIndex][biomeIndex][subBiomeIndex][groundSectionIndex + 1].startPoint;
        }
        else // The last ground section.
        {
            groundSectionEndPoint = WorldGeneration.instance.groundSectionInformation[themeIndex][biomeIndex][subBiomeIndex + 1][0].startPoint;
        }

        Vector2 groundSectionDirection = groundSectionEndPoint - groundSectionStartPoint;

        // Determine the mask to check against.
        LayerMask layerMask = LayerMask.GetMask(LayerMask.LayerToName(planeIndex + GameLogic.prePlaneLayersAmount), LayerMask.LayerToName(planeIndex + GameLogic.prePlaneLayersAmount + WorldGeneration.maxPlaneAmount));

        // Raycast below the floor at multiple points.
        Vector2 groundSectionMiddlePoint = groundSectionStartPoint + groundSectionDirection * 0.5f;
        // Samples are visited in the order 0, +1, -1, +2, -2 up to plus and minus five, times 0.1
        // units from the middle point.
        float[] distances = new float[1 + 2 * spawnCheckSampleAmountPerSide];
        int sampleIndex = 0;
        // Trace for the sample index: s=1 adds 1 to get 1, s=2 subtracts 2 to get -1, s=3 adds 3
        // to get 2, and so on.
        for (int s = 0; s < 1 + 2 * spawnCheckSampleAmountPerSide; s++)
        {
            if (sampleIndex <= 0)
            {
                sampleIndex += s;
            }
            else
            {
                sampleIndex -= s;
            }

            // Each ray starts spawnCheckMaxHeight above the sample point and is as long as that
            // height, so only surfaces between the ground line and that height count.
            RaycastHit2D[] detectedAgentColliders = Physics2D.RaycastAll(groundSectionMiddlePoint + Vector2.right * spawnCheckSampleDistance * sampleIndex + Vector2.up * spawnCheckMaxHeight, Vector2.down, spawnCheckMaxHeight, layerMask);
            // Only the first hit is used; a sample with no hit records the full height, meaning
            // nothing above the ground line.
            if (detectedAgentColliders.Length != 0)
            {
                distances[s] = detectedAgentColliders[0].distance;
            }
            else
            {
                distances[s] = spawnCheckMaxHeight;
            }
        }

        // Determine the shortest distance.
        float shortestDistance = spawnCheckMaxHeight;
        // The shortest distance belongs to the highest surface among the samples, so the character
        // spawns above everything found.
        foreach (float distance in distances)
        {
            if (distance < shortestDistance)
            {
                shortestDistance = distance;
            }
        }

        // Draw debug.
        if (debugDrawSpawnCheckSamples)
        {
            // Passes the same distances array, so ray i in the debug draw matches sample i here.
            DebugDrawSpawnCheckSamples((Vector3)groundSectionMiddlePoint + Vector3.up * spawnCheckMaxHeight + Vector3.forward * planeIndex * WorldGeneration.planeDistance, distances);
        }

        // Position character.
        transform.localPosition = (Vector3)groundSectionMiddlePoint + Vector3.up * (spawnCheckMaxHeight - shortestDistance + spawnAboveObjectDistance);
        // TryChangePlane takes a relative step, so the difference moves the character from its
        // current plane to the chosen one.
        objectLogic.TryChangePlane(planeIndex - objectLogic.currentPlaneIndex, false);

        // Position camera.
        PlayerCameraLogic playerCameraLogic = GameLogic.instance.playerCameras[isPlayer];
        // Assumes isPlayer is a valid player camera index.
        playerCameraLogic.TeleportToPlayer();

        // Change background colour if new theme index.
        if (themeIndex != objectLogic.currentThemeIndex)
        {
            // Compared before the theme index is overwritten below, so the colour changes only
            // when the theme differs.
            playerCameraLogic.ChangeBackgroundColour(themeIndex);
        }

        // Update theme and group data.
        objectLogic.currentThemeIndex = themeIndex;
        // Setting the indices here lets the next FixedUpdate search start at the target section
        // instead of walking from the old one.
        currentBiomeIndex = biomeIndex;
        currentSubBiomeIndex = subBiomeIndex;
        currentGroundSectionIndex = groundSectionIndex;
    }

    /** Changes the character's health, caps it at 0 and maxHealth and kills it if needed. **/
    public void ChangeHealth(int change)
    {
        // Clamps to 0 to maxHealth: at 30 health a change of -50 gives 0, and at 90 out of 100 a
        // change of +20 gives 100.
        int currentHealthCap = currentHealth + change; // Cap for current health.
        // Cap against zero and maximum health.
        if (currentHealthCap < 0)
        {
            currentHealthCap = 0;
        }
        if (currentHealthCap > maxHealth)
        {
            currentHealthCap = maxHealth;
        }
        currentHealth = currentHealthCap;

        // Any path to zero, from hits or the debug key, passes through here.
        if (currentHealth <= 0)
        {
            // Order matters: skin colour, ragdoll forces, forward collisions and carried items are
            // all handled before the component is disabled.
            if (!enableGodMode)
            {
                // Colour skin for being hit.
                objectLogic.ColourSkin(objectLogic.depthAdjustedSkinHurtColour, false);

                // Drop everything and be a ragdoll.
                foreach (GameObject standingObject in standingObjects)
                {
                    // Each standing object must have a ConstantForce2D or this throws.
                    standingObject.GetComponent<ConstantForce2D>().enabled = false;
                }
                // Disable forward damage.
                foreach (Transform colliderObject in objectLogic.colliderObjects)
                {
                    // Stops the dead body's colliders from forwarding further hits to
                    // HandleCollision.
                    colliderObject.GetComponent<CharacterForwardCollision>().doForward = false;
                }

                // Each drop is guarded because DropItem, DropHat and DropMask assume there is
                // something to drop.
                if (currentHeldItem != null)
                {
                    DropItem();
                }
                if (wornHats.Count > 0)
                {
                    DropAllHats(false);
                }
                if (wornMasksLower.Count > 0)
                {
                    DropAllMasks(false, false);
                }
                if (wornMasksUpper.Count > 0)
                {
                    DropAllMasks(true, false);
                }

                // Add respawn delay if player.
                if (isPlayer >= 0)
                {
                    // Players go to PlayerActionInput's respawn delay, which runs as a coroutine
                    // on that component.
                    PlayerActionInput playerActionInput = GetComponent<PlayerActionInput>();
                    playerActionInput.isAlive = false;
                    playerActionInput.StartCoroutine(playerActionInput.StartRespawnDelay());
                }
                else // Else, send the AI to its death function.
                {
                    // AI characters hand off to their CharacterAI death reaction.
                    CharacterAI characterAI = GetComponent<CharacterAI>();
                    characterAI.ReactOnDeath();
                }
                // Disabling the component stops this component's Update and FixedUpdate, so the
                // dead character no longer moves its arm or updates indices.
                this.enabled = false;
            }
            else
            {
                // God mode keeps the character at 1 health and skips all death handling.
                currentHealth = 1;
            }
        }
    }

    /** Moves the sprite mask with the head up or down. */
    private void UpdateHurtSpriteMask()
    {
        // Get the bounds over all sprite renderers.
        Bounds expandedSkinBounds = objectLogic.skinSpriteRenderers[0].spriteRenderer.bounds;
        // The bounds start from the first skin renderer and grow to enclose every skin renderer.
        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererWithPlaneChange in objectLogic.skinSpriteRenderers)
        {
            expandedSkinBounds.Encapsulate(spriteRendererWithPlaneChange.spriteRenderer.bounds);
        }

        // Set the hurt sprite mask position.
        if (currentHealth < maxHealth)
        {
            // The mask drops by the missing health fraction of the skin height. At 50 of 100
            // health with skins 10 units tall, its centre is 4 - 5 = 1 unit below the top of the
            // skin.
            hurtSpriteMaskTransform.position = new Vector3(expandedSkinBounds.center.x,
                                                           expandedSkinBounds.max.y + hurtSpriteMaskHeight * 0.5f - expandedSkinBounds.size.y * (1 - (float)currentHealth / maxHealth),
                                                           hurtSpriteMaskTransform.position.z);
        }
        else
        {
            // At full health the fraction term is zero, so this is the top of the skin plus 4 plus
            // the unhurt distance.
            hurtSpriteMaskTransform.position = new Vector3(expandedSkinBounds.center.x,
                                                           expandedSkinBounds.max.y + hurtSpriteMaskHeight * 0.5f - expandedSkinBounds.size.y * (1 - (float)currentHealth / maxHealth) + hurtSpriteMaskUnhurtUpDistance,
                                                           hurtSpriteMaskTransform.position.z);
        }
    }

    /** Hanles collision from another game object. **/
    public void HandleCollision(Collision2D collision)
    {
        // The other object must have an ObjectLogic, since its damage fields are read directly.
        ObjectLogic collisionObject = collision.gameObject.GetComponent<ObjectLogic>();

        // Damage never exceeds the remaining health: a hit of 25 at 10 health deals 10, and at 0
        // health nothing happens.
        int damage = Mathf.Clamp(collisionObject.hitDamage, 0, currentHealth);
        if (damage > 0)
        {
            // Slow contacts are ignored unless the hitting object ignores relative velocity.
            if (collision.relativeVelocity.magnitude >= minHitRelativeVelocity || collisionObject.ignoreRelativeVelocityOnHit)
            {
                // AI: React to being hit.
                if (characterAI != null)
                {
                    // The AI reacts to the object's last holder, so a thrown or swung item is
                    // blamed on whoever held it.
                    characterAI.ReactOnAttack(collisionObject.lastHolder);
                }

                // Delcare modifiers based on hit relative velocity.
                float maxImpactSpeed = Mathf.Clamp(collision.relativeVelocity.magnitude, 0f, maxHitRelativeVelocity);
                // Speed range for blood particles is taken from the clamped impact speed.
                float minBloodParticleSpeed = maxImpactSpeed * minBloodParticleSpeedMultiplier * particleSpeedScaleFactor;
                float maxBloodParticleSpeed = maxImpactSpeed * maxBloodParticleSpeedMultiplier * particleSpeedScaleFactor;
                // Integer truncation of damage divided by damagePerBloodParticle: 10 damage gives
                // 2 systems.
                int bloodParticleCount = (int)(damage / damagePerBloodParticle);
                // Spawn blood objects and particle system.
                CreateDirectBloodObject(collision.GetContact(0).point);
                // Both blood effects use the first contact point; the particle direction follows
                // the relative velocity.
                CreateBloodParticleSystems(collision.GetContact(0).point, collision.relativeVelocity, minBloodParticleSpeed, maxBloodParticleSpeed, bloodParticleCount);
                // Damage self.
                ChangeHealth(-damage);
                // Start cooldown for dealing another healthy amount of damage.
                collisionObject.StartCoroutine(collisionObject.StartMayDoDamageCooldown());
            }
        }
    }

    /** Creates blood particle systems. */
    private void CreateBloodParticleSystems(Vector3 origin, Vector3 direction, float minSpeed, float maxSpeed, int amount)
    {
        // Each system is reused from the pool when possible, otherwise created under the
        // BloodParticleSystems child of the global empty.
        for (int i = 0; i < amount; i++)
        {
            GameObject bloodParticleSystem;
            // Instantiate or recycle a blood particle system.
            if (PoolingLogic.instance.bloodParticleSystems.Count > 0)
            {
                // A recycled system is taken from the front of the pool queue.
                bloodParticleSystem = PoolingLogic.instance.bloodParticleSystems.Dequeue();
            }
            else
            {
                // New systems get a running index in their name from PoolingLogic.
                bloodParticleSystem = Instantiate(bloodParticleSystemPrefab, Vector3.zero, Quaternion.identity);
                bloodParticleSystem.name = "BloodParticleSystem" + PoolingLogic.instance.nextBloodParticleSystemIndex;
                PoolingLogic.instance.nextBloodParticleSystemIndex++;
                bloodParticleSystem.transform.parent = WorldGeneration.instance.globalEmpty.transform.Find("BloodParticleSystems");
            }
            // Reactivated every time, since recycled systems may come back inactive.
            bloodParticleSystem.SetActive(true);

            // Declare factors.
            ParticleSystem.MainModule particleSystemMain = bloodParticleSystem.GetComponent<ParticleSystem>().main;
            // The main and collision modules are reached through the ParticleSystem component;
            // settings written to them change the system.
            ParticleSystem.CollisionModule particleSystemCollision = bloodParticleSystem.GetComponent<ParticleSystem>().collision;
            // Align particle system with direction.
            if (direction.y > 0)
            {
                // Vector2.Angle returns 0 to 180 degrees without a sign, so the y component
                // chooses the sign: a direction down and to the right gives a negative z rotation.
                bloodParticleSystem.transform.eulerAngles = new Vector3(0, 0, Vector2.Angle(Vector2.right, direction));
            }
            else
            {
                bloodParticleSystem.transform.eulerAngles = new Vector3(0, 0, -Vector2.Angle(Vector2.right, direction));
            }
            // Position the system.
            bloodParticleSystem.transform.position = new Vector3(origin.x, origin.y, transform.position.z);
            // Change color.
            particleSystemMain.startColor = objectLogic.depthAdjustedSkinColour;
            // Change size.
            particleSystemMain.startSize = Random.Range(minBloodParticleSize, maxBloodParticleSize);
            // Change speed.
            particleSystemMain.startSpeed = Random.Range(minSpeed, maxSpeed);
            // Change collision mask to fit current layer.
            LayerMask collisionMask = LayerMask.GetMask(LayerMask.LayerToName(objectLogic.currentLayerIndex + WorldGeneration.maxPlaneAmount));
            // Particles collide only with the layer at currentLayerIndex plus maxPlaneAmount.
            particleSystemCollision.collidesWith = collisionMask;
            // Change sorting layer to object floor layer below expected.
            int objectSortingLayerID = objectLogic.skinSpriteRenderers[0].sortingLayerIndex - (GameLogic.standardObjectSortingLayerPosition - GameLogic.standardBloodSortingLayerPosition);
            // The blood sorting layer lies the standard object-to-blood offset below the skin's
            // sorting layer index, and its id is looked up in GameLogic.instance.sortingLayers.
            bloodParticleSystem.GetComponent<ParticleSystemRenderer>().sortingLayerID = GameLogic.instance.sortingLayers[objectSortingLayerID].id;
            // Declare some particle system settings.
            EffectBloodParticleSystem effectBloodPS = bloodParticleSystem.GetComponent<EffectBloodParticleSystem>();
            // EffectBloodParticleSystem receives the undimmed skin colour, the target plane and
            // the scale factor.
            effectBloodPS.unadjustedColour = objectLogic.skinColour;
            effectBloodPS.bloodTargetPlaneIndex = objectLogic.currentPlaneIndex;
            effectBloodPS.bloodTargetPlaneIndex = objectLogic.currentPlaneIndex;
            effectBloodPS.bloodObjectScaleFactor = bloodObjectScaleFactor;
            // Activate the blood particle system.
            bloodParticleSystem.GetComponent<ParticleSystem>().Play();
        }
    }

    /** Creates direct blood objects. */
    private void CreateDirectBloodObject(Vector3 origin)
    {
        // Kept before any changes, because the blood object is moved to plane 0 and then back to
        // this plane.
        int targetPlaneIndex = objectLogic.currentPlaneIndex;

        // Instantiate or recycle a blood object.
        GameObject bloodObject;
        ObjectLogic bloodObjectLogic;
        // New blood objects are created until the queue holds the maximum; after that the oldest
        // is taken from the front and moved to the new origin.
        if (PoolingLogic.instance.bloodObjects.Count < PoolingLogic.maxBloodObjectAmount)
        {
            bloodObject = Instantiate(bloodObjectPrefab, origin, Quaternion.identity);
            bloodObject.name = "BloodObject" + PoolingLogic.instance.bloodObjects.Count;
            // Make this the parent of the blood object.
            bloodObjectLogic = bloodObject.GetComponent<ObjectLogic>();
            bloodObjectLogic.SetParentEmpty();
        }
        else
        {
            // A recycled object keeps its ObjectLogic, so only its position changes here.
            bloodObject = PoolingLogic.instance.bloodObjects.Dequeue();
            bloodObjectLogic = bloodObject.GetComponent<ObjectLogic>();
            bloodObject.transform.position = origin;
        }

        // Reorder the blood object if it would put in heavier on top of others.
        if (PoolingLogic.instance.lastBloodObjectSortingLayerOrder >= 32766)
        {
            // Unity stores sortingOrder as a 16-bit signed value, so the pool's blood orders are
            // rebuilt before the next increment would go past its top.
            PoolingLogic.instance.ReorderBloodObjects();
        }

        // Increment the next blood objects' sorting layer above.
        bloodObject.GetComponent<SpriteRenderer>().sortingOrder = PoolingLogic.instance.lastBloodObjectSortingLayerOrder + 1;
        // Each new blood object sorts above all earlier ones.
        PoolingLogic.instance.lastBloodObjectSortingLayerOrder++;

        // Reset the plane to front, set the after-hit colour and apply the additional changes.
        bloodObjectLogic.TryChangePlane(-bloodObjectLogic.currentPlaneIndex, false);
        // TryChangePlane takes a relative step: minus the current plane moves to plane 0, and the
        // target index then steps from 0 to the character's plane.
        bloodObjectLogic.ColourSkin(objectLogic.skinColour, true);
        bloodObjectLogic.TryChangePlane(targetPlaneIndex, false);

        // Scale the blood object.
        float bloodObjectScale = Random.Range(minBloodParticleSize, maxBloodParticleSize);
        // Uniform x and y scale from the blood particle size range times bloodObjectScaleFactor: a
        // roll of 0.25 gives 0.5.
        bloodObject.transform.localScale = new Vector3(bloodObjectScale * bloodObjectScaleFactor, bloodObjectScale * bloodObjectScaleFactor, 1);
 
        // Add the blood object to the queue.
        PoolingLogic.instance.bloodObjects.Enqueue(bloodObject);
    }

    /** Sets up collision forwarding to character logic. **/
    public void SetupCollisionForward(GameObject colliderObject)
    {
        // Colliders without the forwarding script are logged and left out, so hits on them never
        // reach HandleCollision.
        CharacterForwardCollision colliderObjectForwardCollision = colliderObject.GetComponent<CharacterForwardCollision>();
        if (colliderObjectForwardCollision != null)
        {
            colliderObjectForwardCollision.characterLogic = this;
        }
        else
        {
            Debug.Log("<color=#FFAA00FF>Character part with a collider is missing CharacterForwardCollision script. (" + gameObject.name + " - " + colliderObject.name + ")</color>");
        }
    }

    /** Returns the closest pickupable item in the arm reach. */
    private Transform GetClosestItem()
    {
        // The last ray that finds a pickupable item sets the result, in the ray order 0, +1, -1,
        // +2, -2.
        Transform closestItem = null;
        int sampleIndex = 0;

        // Fans the rays around armDirection by sampleIndex times 2.5 degrees.
        for (int j = 0; j < 1 + 2 * reachDirectionVariationAmountPerSide; j++)
        {
            if (sampleIndex <= 0)
            {
                sampleIndex += j;
            }
            else
            {
                sampleIndex -= j;
            }

            // Direction to raycast in.
            Vector2 adjustedArmDirection = Quaternion.Euler(0, 0, sampleIndex * reachDirectionVariationDegrees) * armDirection;

            // Mask.
            LayerMask layerMask = LayerMask.GetMask(LayerMask.LayerToName(objectLogic.currentLayerIndex), LayerMask.LayerToName(objectLogic.currentLayerIndex + WorldGeneration.maxPlaneAmount));

            // Searches the character's current layer and that layer plus maxPlaneAmount.
            // Physics2D.RaycastAll returns hits nearest first.
            RaycastHit2D[] detectedObjectColliders = Physics2D.RaycastAll(armOrigin.position, adjustedArmDirection, reach, layerMask);
            // Pick the first pickupable item but stop if we encounter another obstacle.
            foreach (RaycastHit2D detectedObjectCollider in detectedObjectColliders)
            {
                // Hits without an ObjectLogic are skipped and the scan goes on past them.
                ObjectLogic detectedObjectLogic = detectedObjectCollider.transform.GetComponent<ObjectLogic>();
                if (detectedObjectLogic != null)
                {
                    // The first hit that has an ObjectLogic ends this ray: it is the result if it
                    // can be picked up, and it blocks anything behind it if not.
                    if (detectedObjectLogic.canBePickedUp)
                    {
                        closestItem = detectedObjectCollider.transform;
                    }
                    else
                    {
                        break;
                    }
                    break;
                }
            }
        }

        // Null when no ray found a pickupable item before an obstacle.
        return closestItem;
    }

    /** Switch current item to another one or drop it. */
    public void SwitchItem()
    {
        // The cooldown starts only after a real pickup or drop, so a failed search can be retried
        // at once.
        if (maySwitchItem)
        {
            if (currentHeldItem == null)
            {
                // Only empty hands search for an item; holding something makes this call a drop.
                Transform itemToPickup = GetClosestItem();
                if (itemToPickup != null)
                {
                    PickupItem(itemToPickup);
                    StartCoroutine(StartSwitchItemCooldown());
                }
            }
            else
            {
                DropItem();

                StartCoroutine(StartSwitchItemCooldown());
            }
        }
    }

    /** Coroutine that keeps the character from spamming item switches. **/
    private IEnumerator StartSwitchItemCooldown()
    {
        maySwitchItem = false;

        yield return new WaitForSeconds(switchItemCooldown);

        maySwitchItem = true;
    }

    /** Picks up an item. */
    public void PickupItem(Transform itemToPickup)
    {
        // A null transform is ignored, so SwitchItem and outside callers can pass a failed search
        // result.
        if (itemToPickup != null)
        {
            ObjectLogic itemToPickupObjectLogic = itemToPickup.GetComponent<ObjectLogic>();

            // Change item behaviour.
            itemToPickupObjectLogic.canBePickedUp            = false;
            // Held items stop reacting to projectiles and can no longer be picked up by anyone
            // else.
            itemToPickupObjectLogic.interactsWithProjectiles = false;
            // Undone by the opposite change in DropItem.
            itemToPickupObjectLogic.ChangeSortingOrder(itemHoldSortingOrderChange);
            itemToPickupObjectLogic.ceaseDamageOnCollision   = false;
            itemToPickupObjectLogic.lastHolder               = this;
            // Only player-held items may deal damage; AI-held items get mayDoDamage false.
            if (isPlayer >= 0)
            {
                itemToPickupObjectLogic.mayDoDamage = true;
            }
            else
            {
                itemToPickupObjectLogic.mayDoDamage = false;
            }
            // The item's plane-change colliders are added to the character's list, and DropItem
            // removes the same ones.
            foreach (Collider2D collider2D in itemToPickupObjectLogic.planeChangeColliders)
            {
                objectLogic.planeChangeColliders.Add(collider2D);
            }

            // Turn off gravity.

            currentHeldItemRigidbodies = itemToPickup.GetComponentsInChildren<Rigidbody2D>();
            foreach (Rigidbody2D rigidbody in currentHeldItemRigidbodies)
            {
                rigidbody.gravityScale = 0f;
            }
            // The item joins the arm segment's parent and is appended to mainArmObjects, so
            // MainArmMove rotates it with the arm.
            itemToPickup.parent = itemHoldArmSegment.parent;
            mainArmObjects.Add(itemToPickup.gameObject);

            // Hook item to arm.
            HingeJoint2D itemToPickupHingeJoint = itemToPickup.GetComponent<HingeJoint2D>();
            // The hinge links the item to the hold segment at itemHoldPosition's local position.
            itemToPickupHingeJoint.connectedBody = itemHoldArmSegment.GetComponent<Rigidbody2D>();
            itemToPickupHingeJoint.connectedAnchor = itemHoldPosition.localPosition;
            itemToPickupHingeJoint.enabled = true;

            // Ignore collision with other objects while holding it.

            objectLogic.SetForeignCollision(itemToPickup.gameObject, false, true);

            // Setup script references.
            currentHeldItem = itemToPickup.gameObject;
            // From here on DropItem and ChangeHealth see the item as held.
            currentHeldItemObjectLogic = currentHeldItem.GetComponent<ObjectLogic>();
            currentHeldItemAction = currentHeldItem.GetComponent<ItemActionBase>();

            // Added to the character's child ObjectLogics; DropItem removes it again.
            objectLogic.childObjectLogics.Add(itemToPickupObjectLogic);
        }
    }

    /** Drops the item being held. */
    public void DropItem()
    {
        // Needs a held item: ChangeHealth checks for one, and SwitchItem only gets here while one
        // is held.
        HingeJoint2D currentHeldItemHingeJoint = currentHeldItem.GetComponent<HingeJoint2D>();
        ObjectLogic currentHeldItemObjectLogic = currentHeldItem.GetComponent<ObjectLogic>();

        // Change item behaviour back.
        currentHeldItemObjectLogic.canBePickedUp = true;
        currentHeldItemObjectLogic.interactsWithProjectiles = true;
        // Reverses the sorting order change from PickupItem.
        currentHeldItemObjectLogic.ChangeSortingOrder(-itemHoldSortingOrderChange);
        if (isPlayer >= 0)
        {
            currentHeldItemObjectLogic.ceaseDamageOnCollision = true;
        }
        // Removes exactly the colliders PickupItem added.
        foreach (Collider2D collider2D in currentHeldItemObjectLogic.planeChangeColliders)
        {
            objectLogic.planeChangeColliders.Remove(collider2D);
        }
        // Drop item to front-most plane.
        currentHeldItemObjectLogic.SetParentEmpty();

        // Turn gravity back on.

        foreach (Rigidbody2D rigidbody in currentHeldItemRigidbodies)
        {
            rigidbody.gravityScale = 1f;
        }
        // Remove the item from the arm objects.
        mainArmObjects.RemoveAt(mainArmObjects.Count - 1);

        // Detach item from arm.

        currentHeldItemHingeJoint.connectedBody = null;
        // Clearing the connected body and disabling the hinge frees the item from the arm.
        currentHeldItemHingeJoint.enabled       = false;

        // Temporarily ignore collision with character if the item was dropped after it did impact damage.
        if (currentHeldItemRigidbodies[0].velocity.magnitude > minHitRelativeVelocity - 1f) // CharacterLogic.minHitRelativeVelocity - 1f = Just a littleless than the minimum velocity where it would still output a collision.
        {
            // A dropped item moving faster than just under the hit threshold keeps ignoring this
            // character for a short delay, so it cannot hit its carrier on release.
            StartCoroutine(RemoveDroppedItemCollision(currentHeldItem));
        }
        else // Turn collision with character back on.
        {
            // Slow drops get collision with the character back at once.
            objectLogic.SetForeignCollision(currentHeldItem, true, true);
        }

        // Reset script references.
        currentHeldItem            = null;
        // Clearing the references makes the next SwitchItem search for an item again.
        currentHeldItemAction      = null;

        // Undoes the child registration made in PickupItem.
        objectLogic.childObjectLogics.Remove(currentHeldItemObjectLogic);
    }

    /** Triggers an action for the currently hold item. */
    public void TriggerHeldItemAction()
    {
        // Passes this character's GameObject to the item action.
        if (currentHeldItemAction != null)
        {
            currentHeldItemAction.PerformAction(this.gameObject);
        }
    }

    /** Coroutine that removes the temporary collision between the dropped item and the carrying character. **/
    private IEnumerator RemoveDroppedItemCollision(GameObject droppedItem)
    {
        // Collision with the dropped item comes back after removeDroppedItemCollisionDelay.
        yield return new WaitForSeconds(removeDroppedItemCollisionDelay);

        objectLogic.SetForeignCollision(droppedItem, true, true);
    }

    /** Decides how to switch a new (non-mask) hat in. */
    public void SwitchHat(GameObject equipHat)
    {
        // With no hat worn, the new hat goes straight on the head.
        if (wornHats.Count < 1)
        {
            EquipHat(equipHat, false);
        }
        else
        {
            // Without stacking the worn hat is dropped and replaced.
            if (!enableHatStacking)
            {
                DropHat();
                EquipHat(equipHat, false);
            }
            else
            {
                // With stacking, a new hat goes on top until there are eight; at eight the top hat
                // is dropped first.
                if (wornHats.Count < maxHatStackAmount)
                {
                    EquipHat(equipHat, true);
                }
                else
                {
                    DropHat();
                    EquipHat(equipHat, true);
                }
            }
        }
    }

    /** Equips a non-mask hat. */
    private void EquipHat(GameObject equipHat, bool doStack)
    {
        // The hat needs an ObjectLogic, a Rigidbody2D and an ItemActionHatEquip, since each is
        // read below.
        ObjectLogic equipHatObjectLogic = equipHat.GetComponent<ObjectLogic>();

        // Change item behaviour.
        equipHatObjectLogic.canBePickedUp = false;
        // Uses the count before this hat is added: the first hat gets -3000 and the second -2980.
        equipHatObjectLogic.ChangeSortingOrder(hatWearSortingOrderChange + wornHats.Count * hatStackSortingLayerOrderChange);

        // Ignore collision with other objects while being worn.
        equipHatObjectLogic.SetCollision(false, true, true);

        // Turn off physics.
        equipHat.GetComponent<Rigidbody2D>().simulated = false;

        // Place item in head.
        equipHat.transform.parent = wearingHead;
        // Non-stacked hats sit at the head's top end; stacked ones sit on the top end of the last
        // worn hat.
        if (!doStack)
        {
            equipHat.transform.position = headTopEndPosition.position;
        }
        else
        {
            // Relies on the previous top hat still being the last entry of wornHats.
            equipHat.transform.position = wornHats[wornHats.Count - 1].GetComponent<ItemActionHatEquip>().topEndPosition.position;
        }
        // The hat is shifted so that its own headTopPosition lands on the chosen point, with the
        // offset mirrored to match its flip.
        switch (equipHatObjectLogic.isFlipped)
        {
            case ObjectLogic.FlipDirection.None: // The hat is not flipped. Default condition.
                equipHat.transform.localRotation = Quaternion.identity;
                equipHat.transform.localScale = new Vector3(1, 1, 1);
                // Unflipped: subtract the local offset as it is.
                equipHat.transform.localPosition -= equipHat.GetComponent<ItemActionHatEquip>().headTopPosition.localPosition;
                break;
            case ObjectLogic.FlipDirection.Y: // The hat is flipped by its height.
                equipHat.transform.localRotation = Quaternion.Euler(0, 0, 180);
                equipHat.transform.localScale = new Vector3(1, -1, 1);
                // Flipped by height: the 180 degree rotation with a negative y scale leaves y
                // unchanged and mirrors x, so only the x part changes sign.
                equipHat.transform.localPosition -= new Vector3(-equipHat.GetComponent<ItemActionHatEquip>().headTopPosition.localPosition.x, equipHat.GetComponent<ItemActionHatEquip>().headTopPosition.localPosition.y, 0);
                break;
            case ObjectLogic.FlipDirection.X: // The hat is flipped by its width.
                equipHat.transform.localRotation = Quaternion.identity;
                equipHat.transform.localScale = new Vector3(-1, 1, 1);
                // Flipped by width: the negative x scale mirrors x, so the y part changes sign
                // instead.
                equipHat.transform.localPosition -= new Vector3(equipHat.GetComponent<ItemActionHatEquip>().headTopPosition.localPosition.x, -equipHat.GetComponent<ItemActionHatEquip>().headTopPosition.localPosition.y, 0);
                break;
        }

        // Added last, so during placement the list still pointed at the hat below.
        wornHats.Add(equipHat.gameObject);

        objectLogic.childObjectLogics.Add(equipHatObjectLogic);
    }

    /** Drops a non-mask hat. */
    private void DropHat()
    {
        // Always the top hat, the last one added.
        ObjectLogic currentHatObjectLogic = wornHats[wornHats.Count - 1].GetComponent<ObjectLogic>();

        // Change item behaviour back.
        currentHatObjectLogic.canBePickedUp = true;
        // Undoes EquipHat's change using the count at the time this hat was added, which is the
        // current count minus one.
        currentHatObjectLogic.ChangeSortingOrder(-(hatWearSortingOrderChange + (wornHats.Count - 1) * hatStackSortingLayerOrderChange));

        // Turn collission with other objects back on.
        currentHatObjectLogic.SetCollision(true, true, true);

        // Removes item from item parent if exists and drops item to front most layer.
        currentHatObjectLogic.SetParentEmpty();

        // Removed after the sorting change, since that uses the count that still includes this
        // hat.
        wornHats.RemoveAt(wornHats.Count - 1);

        objectLogic.childObjectLogics.Remove(currentHatObjectLogic);
    }

    /** Drops all worn hats. */
    private void DropAllHats(bool leaveOne)
    {
        // Because DropHat removes from the end, leaveOne keeps the first hat worn.
        int dropIterations;
        if (leaveOne)
        {
            dropIterations = wornHats.Count - 1;
        }
        else
        {
            dropIterations = wornHats.Count;
        }

        for (int i = 0; i < dropIterations; i++)
        {
            DropHat();
        }
    }

    /** Decides how to switch a new mask in (lowerside or upperside). */
    public void SwitchMask(GameObject equipMask, bool isUpperMask)
    {
        // Lower and upper masks are separate stacks with their own limits and sorting bases.
        List<GameObject> currentMasks = null;
        if(!isUpperMask)
        {
            currentMasks = wornMasksLower;
        }
        else
        {
            currentMasks = wornMasksUpper;
        }

        // Follows the same empty, replace and stack rules as SwitchHat, with a stack limit of
        // four.
        if (currentMasks.Count < 1)
        {
            EquipMask(equipMask, isUpperMask, false);
        }
        else
        {
            if (!enableMaskStacking)
            {
                DropMask(isUpperMask);
                EquipMask(equipMask, isUpperMask, false);
            }
            else
            {
                if (currentMasks.Count < maxMaskStackAmount)
                {
                    EquipMask(equipMask, isUpperMask, true);

                }
                else
                {
                    DropMask(isUpperMask);
                    EquipMask(equipMask, isUpperMask, true);
                }
            }
        }
    }

    /** Equips a mask (lower or upper). */
    private void EquipMask(GameObject equipMask, bool isUpperMask, bool doStack)
    {
        ObjectLogic equipMaskObjectLogic = equipMask.GetComponent<ObjectLogic>();

        // Change item behaviour.
        equipMaskObjectLogic.canBePickedUp = false;
        // Sorting uses the chosen stack's count before adding: a second lower mask gets -4000 + 20
        // = -3980.
        if (!isUpperMask)
        {
            equipMaskObjectLogic.ChangeSortingOrder(maskLowerWearSortingOrderChange + wornMasksLower.Count * maskStackSortingLayerOrderChange);
        }
        else
        {
            equipMaskObjectLogic.ChangeSortingOrder(maskUpperWearSortingOrderChange + wornMasksUpper.Count * maskStackSortingLayerOrderChange);
        }

        // Ignore collision with other objects while being worn.
        equipMaskObjectLogic.SetCollision(false, true, true);

        // Place mask in head.
        equipMask.transform.parent = wearingHead;
        // All masks start at the head centre, stacked or not, and are then shifted by their own
        // centre offset.
        equipMask.transform.position = headCenterPosition.position;
        switch (equipMaskObjectLogic.isFlipped)
        {
            case ObjectLogic.FlipDirection.None: // The mask is not flipped. Default situation.
                equipMask.transform.localRotation = Quaternion.identity;
                equipMask.transform.localScale = new Vector3(1, 1, 1);
                equipMask.transform.localPosition -= equipMask.GetComponent<ItemActionMaskEquip>().headCenterPosition.localPosition;
                break;
            case ObjectLogic.FlipDirection.Y: // The mask is flipped by its height.
                equipMask.transform.localRotation = Quaternion.Euler(0, 0, 180);
                equipMask.transform.localScale = new Vector3(1, -1, 1);
                // The same flip handling as for hats, using the mask's headCenterPosition.
                equipMask.transform.localPosition -= new Vector3(-equipMask.GetComponent<ItemActionMaskEquip>().headCenterPosition.localPosition.x, equipMask.GetComponent<ItemActionMaskEquip>().headCenterPosition.localPosition.y, 0);
                break;
            case ObjectLogic.FlipDirection.X: // The mask is flipped by its width.
                equipMask.transform.localRotation = Quaternion.identity;
                equipMask.transform.localScale = new Vector3(-1, 1, 1);
                equipMask.transform.localPosition -= new Vector3(equipMask.GetComponent<ItemActionMaskEquip>().headCenterPosition.localPosition.x, -equipMask.GetComponent<ItemActionMaskEquip>().headCenterPosition.localPosition.y, 0);
                break;
        }

        // The mask goes on the stack that matches isUpperMask.
        if (!isUpperMask)
        {
            wornMasksLower.Add(equipMask.gameObject);
        }
        else
        {
            wornMasksUpper.Add(equipMask.gameObject);
        }

        objectLogic.childObjectLogics.Add(equipMaskObjectLogic);
    }

    /** Drops a mask (lower or upper). */
    private void DropMask(bool isUpperMask)
    {
        List<GameObject> currentMasks = null;
        if (!isUpperMask)
        {
            currentMasks = wornMasksLower;
        }
        else
        {
            currentMasks = wornMasksUpper;
        }

        // Always the top mask of the chosen stack.
        ObjectLogic currentMaskObjectLogic = currentMasks[currentMasks.Count - 1].GetComponent<ObjectLogic>();

        // Change item behaviour back.
        currentMaskObjectLogic.canBePickedUp = true;

        if (!isUpperMask)
        {
            // Uses the count minus one, matching the count used when this mask was equipped.
            currentMaskObjectLogic.ChangeSortingOrder(-(maskLowerWearSortingOrderChange + (wornMasksLower.Count - 1) * maskStackSortingLayerOrderChange));
        }
        else
        {
            currentMaskObjectLogic.ChangeSortingOrder(-(maskUpperWearSortingOrderChange + (wornMasksUpper.Count - 1) * maskStackSortingLayerOrderChange));
        }

        // Turn collission with other objects back on.
        currentMaskObjectLogic.SetCollision(true, true, true);

        // Removes item from item parent if exists and drops item to front most layer.
        currentMaskObjectLogic.SetParentEmpty();

        // Reposition mask.
        currentMasks[currentMasks.Count - 1].transform.position += headMaskDropPosition.localPosition;

        // Remove gameobject from list.
        currentMasks.RemoveAt(currentMasks.Count - 1);

        objectLogic.childObjectLogics.Remove(currentMaskObjectLogic);


        // Restore character additions if necessary.

        if(isUpperMask)
        {
            // When the dropped upper mask hid the character additions, the remaining upper masks
            // are checked; the additions are shown again only if none of them hides them.
            if (currentMaskObjectLogic.GetComponent<ItemActionMaskEquip>().hideCharacterAdditionsWhenUpper)
            {
                bool someMaskStillUpper = false;
                // Despite its name, the loop variable walks the upper mask list, which no longer
                // holds the dropped mask.
                foreach (GameObject lowerGameObject in currentMasks)
                {
                    if (lowerGameObject.GetComponent<ItemActionMaskEquip>().hideCharacterAdditionsWhenUpper)
                    {
                        someMaskStillUpper = true;
                    }
                }
                if(!someMaskStillUpper)
                {
                    ToggleCharacterAdditions(true);
                }
            }
        }
    }

    /** Drops masks of a specific mask group (lower or upper). */
    private void DropAllMasks(bool isUpperMask, bool leaveOne)
    {
        List<GameObject> currentMasks = null;
        if (!isUpperMask)
        {
            currentMasks = wornMasksLower;
        }
        else
        {
            currentMasks = wornMasksUpper;
        }

        int dropIterations;
        // leaveOne keeps the bottom mask of the stack, since DropMask removes from the end.
        if (leaveOne)
        {
            dropIterations = currentMasks.Count - 1;
        }
        else
        {
            dropIterations = currentMasks.Count;
        }

        for (int i = 0; i < dropIterations; i++)
        {
            DropMask(isUpperMask);
        }
    }

    /** Moves the main arm toward a position. */
    public void MainArmMove()
    {
        // Vector2.Angle has no sign. For directions with y of 0 or more it is used as is; a
        // rightward aim gives 0 and straight up gives 90.
        if (armDirection.y >= 0)
        {
            foreach (GameObject mainArmObject in mainArmObjects)
            {
                mainArmObject.GetComponent<Rigidbody2D>().MoveRotation(Vector2.Angle(Vector2.right, armDirection));
            }
        }
        else
        {
            foreach (GameObject mainArmObject in mainArmObjects)
            {
                // For downward directions the rotation is 360 minus the angle: straight down gives
                // 270, the same pose as -90.
                mainArmObject.GetComponent<Rigidbody2D>().MoveRotation(180 - Vector2.Angle(Vector2.right, armDirection) + 180);
            }
        }
    }

    /** Animates the legs based on the speed factor. */
    public void AnimateLegs(float speedFactor)
    {
        // Only the size of the speed factor counts; walking left or right animates the same.
        speedFactor = Mathf.Abs(speedFactor);
        // Any call cancels pending resets, so they only happen after AnimateLegs has not been
        // called for their full wait.
        if (resetWalkcycleSoftCoroutine != null)
        {
            StopCoroutine(resetWalkcycleSoftCoroutine);
            resetWalkcycleSoftCoroutine = null;
        }
        if (resetWalkcycleHardCoroutine != null)
        {
            StopCoroutine(resetWalkcycleHardCoroutine);
            resetWalkcycleHardCoroutine = null;
        }

        // The remaining distance to the target; its sign versus the initial difference shows
        // whether the target has been reached or passed.
        float currentDirectionDifference = walkCycleCurrentTargetDegree - walkCycleCurrentDegree;
        // Start a new cycle.
        if (((walkCycleInitialDirectionDifference > 0) && (currentDirectionDifference <= 0)) || ((walkCycleInitialDirectionDifference < 0) && (currentDirectionDifference >= 0)))
        {
            // On reaching the target the swing reverses: the old target becomes the start, and the
            // new target is 90 degrees the other way, so 45 turns into -45.
            walkCycleCurrentStartDegree = walkCycleCurrentTargetDegree;
            if (walkCycleCurrentTargetDegree > walkCycleInitialDegree)
            {
                walkCycleCurrentTargetDegree -= walkcycleMaxAddedDegree * 2;
            }
            else
            {
                walkCycleCurrentTargetDegree += walkcycleMaxAddedDegree * 2;
            }
            // Both differences are recomputed so the speed curve below follows the new swing.
            walkCycleInitialDirectionDifference = walkCycleCurrentTargetDegree - walkCycleCurrentStartDegree;
            currentDirectionDifference = walkCycleCurrentTargetDegree - walkCycleCurrentDegree;
        }

        // Start colding down.
        float walkCycleMiddle = walkCycleInitialDirectionDifference * 0.5f;
        // Speed rises from the minimum at the swing start to the maximum at its middle, then falls
        // back to the minimum at the target.
        float move = 0f;
        if (((walkCycleInitialDirectionDifference > 0) && (currentDirectionDifference > walkCycleMiddle)) || ((walkCycleInitialDirectionDifference < 0) && (currentDirectionDifference < walkCycleMiddle)))
        {
            // First half: at the start the remaining difference equals the initial one, which
            // gives t = 0; at the middle t = 1. With a speed factor of 1 this runs from 1 to 6
            // degrees.
            move = Mathf.SmoothStep(minWalkCycleDegreeMovePerFixedUpdate * speedFactor, maxWalkCycleDegreeMovePerFixedUpdate * speedFactor, 1f - ((currentDirectionDifference - walkCycleMiddle) / walkCycleMiddle));
        }
        else
        {
            // Second half: t is the remaining difference over half the swing, from 1 at the middle
            // to 0 at the target. The signs cancel for backward swings.
            move = Mathf.SmoothStep(minWalkCycleDegreeMovePerFixedUpdate * speedFactor, maxWalkCycleDegreeMovePerFixedUpdate * speedFactor, (currentDirectionDifference / walkCycleMiddle));
        }

        // Apply movement.
        if (currentDirectionDifference > 0)
        {
            // The move is added toward the target and can overshoot it; the next call then starts
            // a new swing.
            walkCycleCurrentDegree += move;
        }
        else
        {
            walkCycleCurrentDegree -= move;
        }

        // Move legs.
        float groundDirectionOffsetDegrees = Vector2.SignedAngle(Vector2.right, groundDirection);
        // The right legs take the cycle angle plus the slope angle of groundDirection.
        foreach (Rigidbody2D legGameObject in legObjectsRight)
        {
            legGameObject.MoveRotation(walkCycleCurrentDegree + groundDirectionOffsetDegrees);
        }
        // The left legs mirror the cycle around the initial degree, so one leg is forward while
        // the other is back, on the same slope.
        float leftDegrees = -(walkCycleCurrentDegree - walkCycleInitialDegree);
        foreach (Rigidbody2D legGameObject in legObjectsLeft)
        {
            legGameObject.MoveRotation(leftDegrees + groundDirectionOffsetDegrees);
        }
    }

    /** Coroutine that resets the walk cycle hard. **/
    public IEnumerator ResetWalkcycleHard()
    {
        // Once the wait passes, the legs snap back to the initial pose while the current target
        // stays, so the next swing starts from the rest position.
        yield return new WaitForSeconds(walkcycleHardResetTime);

        walkCycleCurrentStartDegree = walkCycleInitialDegree;
        walkCycleCurrentDegree = walkCycleCurrentStartDegree;
        walkCycleInitialDirectionDifference = walkCycleCurrentTargetDegree - walkCycleCurrentStartDegree;
    }

    /** Coroutine that resets the walk cycle soft. **/
    public IEnumerator ResetWalkcycleSoft()
    {
        // Once the wait passes, the current pose becomes the swing start, so the speed curve
        // restarts from where the legs stopped.
        yield return new WaitForSeconds(walkcycleSoftResetTime);

        walkCycleCurrentStartDegree = walkCycleCurrentDegree;
        walkCycleInitialDirectionDifference = walkCycleCurrentTargetDegree - walkCycleCurrentStartDegree;
    }

    /** Gets all character addition sprite renderers from the character root and all its children. */
    private void GetCharacterAdditions(Transform rootTransform)
    {
        // The recursion visits the root and every descendant, so additions at any depth are found.
        if(rootTransform.CompareTag("CharacterAddition"))
        {
            characterAdditions.Add(rootTransform.GetComponent<SpriteRenderer>());
        }
        foreach (Transform child in rootTransform)
        {
            GetCharacterAdditions(child);
        }
    }

    /** Enables or disables the character additions, desable only possible when wearing an upper mask. */
    public void ToggleCharacterAdditions(bool doShow)
    {
        // Applies to every gathered addition at once.
        foreach(SpriteRenderer characterAddition in characterAdditions)
        {
            characterAddition.enabled = doShow;
        }
    }

    /** Gives fight position permissions to the agents with the highest plane priority. */
    public void UpdateAttackers()
    {
        // With fewer attackers than planes on a side, each of them may use a fight position.
        if (leftAttackers.Count < WorldGeneration.instance.planeAmount)
        {
            foreach (CharacterAI leftAttacker in leftAttackers)
            {
                leftAttacker.mayUseFightPosition = true;
            }
        }
        else
        {
            // Otherwise only as many agents as there are free planes on that side get permission.
            int freeLeftPlanes = 0;
            foreach (bool leftAttackerPlane in leftAttackerPlanes)
            {
                if (!leftAttackerPlane)
                {
                    freeLeftPlanes++;
                }
            }

            // With no free plane this side changes nothing this step and every agent keeps its
            // flag.
            if (freeLeftPlanes > 0)
            {
                CharacterAI.GroundSectionNodeInfo playerPositionNodeInfo = new CharacterAI.GroundSectionNodeInfo(currentBiomeIndex, currentSubBiomeIndex, currentGroundSectionIndex, objectLogic.currentPlaneIndex);
                List<ScoredAttacker> scoredLeftAttackers = new List<ScoredAttacker>();
                foreach (CharacterAI leftAttacker in leftAttackers)
                {
                    // Only agents without a current position are reset and compete; agents that
                    // have one keep their flag.
                    if (leftAttacker.currentPositionInfo == null)
                    {
                        leftAttacker.mayUseFightPosition = false;
                        CharacterAI.GroundSectionNodeInfo attackerPositionNodeInfo = new CharacterAI.GroundSectionNodeInfo(leftAttacker.characterLogic.currentBiomeIndex, leftAttacker.characterLogic.currentSubBiomeIndex, leftAttacker.characterLogic.currentGroundSectionIndex, leftAttacker.objectLogic.currentPlaneIndex);
                        // GetTargetDistanceScore compares the character's node with the agent's
                        // node, built from the same biome, sub biome, section and plane indices.
                        scoredLeftAttackers.Add(new ScoredAttacker(leftAttacker, leftAttacker.GetTargetDistanceScore(playerPositionNodeInfo, attackerPositionNodeInfo)));
                    }
                }
                // Ascending order puts the lowest score first. With two free planes and three
                // candidates scoring 5, 2 and 9, those scoring 2 and 5 get permission.
                scoredLeftAttackers.Sort(ScoredAttacker.SortByDistanceScore);

                // Free permission for the attackers based on the number of free planes.
                for (int i = 0; i < freeLeftPlanes && i < scoredLeftAttackers.Count; i++)
                {
                    // Capped by both the free plane count and the number of candidates.
                    scoredLeftAttackers[i].characterAI.mayUseFightPosition = true;
                }
            }
        }

        // The right side follows the same rules as the left, with its own list and plane flags.
        if (rightAttackers.Count < WorldGeneration.instance.planeAmount)
        {
            foreach (CharacterAI rightAttacker in rightAttackers)
            {
                rightAttacker.mayUseFightPosition = true;
            }
        }
        else
        {
            int freeRightPlanes = 0;
            foreach (bool rightAttackerPlane in rightAttackerPlanes)
            {
                if (!rightAttackerPlane)
                {
                    freeRightPlanes++;
                }
            }

            if (freeRightPlanes > 0)
            {
                CharacterAI.GroundSectionNodeInfo playerPositionNodeInfo = new CharacterAI.GroundSectionNodeInfo(currentBiomeIndex, currentSubBiomeIndex, currentGroundSectionIndex, objectLogic.currentPlaneIndex);
                List<ScoredAttacker> scoredRightAttackers = new List<ScoredAttacker>();
                foreach (CharacterAI rightAttacker in rightAttackers)
                {
                    if (rightAttacker.currentPositionInfo == null)
                    {
                        rightAttacker.mayUseFightPosition = false;
                        CharacterAI.GroundSectionNodeInfo attackerPositionNodeInfo = new CharacterAI.GroundSectionNodeInfo(rightAttacker.characterLogic.currentBiomeIndex, rightAttacker.characterLogic.currentSubBiomeIndex, rightAttacker.characterLogic.currentGroundSectionIndex, rightAttacker.objectLogic.currentPlaneIndex);
                        scoredRightAttackers.Add(new ScoredAttacker(rightAttacker, rightAttacker.GetTargetDistanceScore(playerPositionNodeInfo, attackerPositionNodeInfo)));
                    }
                }
                scoredRightAttackers.Sort(ScoredAttacker.SortByDistanceScore);

                // Free permission for the attackers based on the number of free planes.
                for (int i = 0; i < freeRightPlanes && i < scoredRightAttackers.Count; i++)
                {
                    scoredRightAttackers[i].characterAI.mayUseFightPosition = true;
                }
            }
        }
    }

    /** ScoredAttacker class used in the UpdateAttackers function. **/
    private class ScoredAttacker
    {
        // Fields.
        public CharacterAI characterAI { get; private set; }
        /// <summary>
        /// The score from CharacterAI.GetTargetDistanceScore, used only for sorting.
        /// </summary>
        private int        distanceScore;

        /** Constructor. **/
        public ScoredAttacker(CharacterAI characterAI, int distanceScore)
        {
            this.characterAI   = characterAI;
            this.distanceScore = distanceScore;
        }

        /** Sorting function. **/
        public static int SortByDistanceScore(ScoredAttacker scoredAttackerA, ScoredAttacker scoredAttackerB)
        {
            // A plain integer comparison, so List.Sort puts lower scores first.
            return scoredAttackerA.distanceScore.CompareTo(scoredAttackerB.distanceScore);
        }
    }



    /** Draws the samples to check for spawn availability at the spawn points. */
    private void DebugDrawSpawnCheckSamples(Vector3 originPoint, float[] distances)
    {
        // Declare vars.
        float rayDuration = 20f;
        // The centre ray is blue and the side rays blend toward magenta or cyan as their offset
        // grows.
        Color middleColor = new Color(0, 0, 1, 1);
        Color sideAColor = new Color(1, 0, 1, 1);
        Color sideBColor = new Color(0, 1, 1, 1);
        Color rayColour;

        // Interval through the ray iterations to determine the draw colour based on the distance towards the middle.
        int sampleIndex = 0;
        // Steps the sample offset in the same order as Teleport, so distances[i] belongs to the
        // ray drawn here.
        for (int i = 0; i < 1 + 2 * spawnCheckSampleAmountPerSide; i++)
        {
            if (sampleIndex <= 0)
            {
                sampleIndex += i;
            }
            else
            {
                sampleIndex -= i;
            }

            // Draw colour.
            if (sampleIndex == 0)
            {
                // The lerp factor is the offset over the samples per side, reaching the full side
                // colour at the outer rays.
                rayColour = middleColor;
            }
            else if (sampleIndex < 0)
            {
                rayColour = Color.Lerp(middleColor, sideBColor, Mathf.Abs((float)sampleIndex / spawnCheckSampleAmountPerSide));
            }
            else
            {
                rayColour = Color.Lerp(middleColor, sideAColor, (float)sampleIndex / spawnCheckSampleAmountPerSide);
            }

            // Each ray stays visible for 20 seconds and has the length of its measured distance.
            Debug.DrawRay(originPoint + Vector3.right * spawnCheckSampleDistance * sampleIndex, Vector3.down * distances[i], rayColour, rayDuration);
        }
    }

    /** Draws the samples to interact with objects from the position of the character. */
    private IEnumerator DebugDrawReachLines()
    {
        // Declare vars.
        float  refreshTime = 0.02f;
        // The centre reach ray is yellow and the side rays blend toward red or green.
        Color  middleColor = new Color(1, 1, 0, 1);
        Color  sideAColor  = new Color(1, 0, 0, 1);
        Color  sideBColor  = new Color(0, 1, 0, 1);
        Color  rayColour;

        // Loops until the coroutine is stopped, redrawing every refreshTime seconds.
        while (true)
        {
            if (debugDrawReach && armDirection != Vector2.zero)
            {
                // Interval through the ray iterations to determine the draw colour based on the distance towards the middle.
                int sampleIndex = 0;
                // The same fan order and angles as GetClosestItem, so these lines show the rays it
                // casts.
                for (int i = 0; i < 1 + 2 * reachDirectionVariationAmountPerSide; i++)
                {
                    if (sampleIndex <= 0)
                    {
                        sampleIndex += i;
                    }
                    else
                    {
                        sampleIndex -= i;
                    }

                    // Draw colour.
                    if (sampleIndex == 0)
                    {
                        rayColour = middleColor;
                    }
                    else if (sampleIndex < 0)
                    {
                        rayColour = Color.Lerp(middleColor, sideBColor, Mathf.Abs((float)sampleIndex / reachDirectionVariationAmountPerSide));
                    }
                    else
                    {
                        rayColour = Color.Lerp(middleColor, sideAColor, (float)sampleIndex / reachDirectionVariationAmountPerSide);
                    }

                    // Draw from the character.
                    Vector2 adjustedArmDirection = Quaternion.Euler(0, 0, sampleIndex * reachDirectionVariationDegrees) * armDirection;
                    // The ray lasts one refresh period, so the lines appear steady while the loop
                    // runs.
                    Debug.DrawRay(armOrigin.position, adjustedArmDirection * reach, rayColour, refreshTime);
                }
            }
            
            // Waits between redraws even when nothing is drawn, so the loop never spins within one
            // frame.
            yield return new WaitForSeconds(refreshTime);
        }
    }
}
