using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

public class ObjectLogic : MonoBehaviour
{
    //==================
    // Objects & types
    //==================

    // Defines what type this object is, usable for object categories.
    [SerializeField]
    public ObjectType objectType;

    // Defines what type this object is, usable for object subcategories.
    [SerializeField]
    public ObjectTypeSpecification objectTypeSpecification;

    // Determines whether or not this object may flip in the X or Y direction while generating the world.
    [SerializeField]
    protected FlipDirection mayFlip;

    [SerializeField]
    public int[] possibleRotations;

    // Determines if and how much damage the object will do when colliding another object with a health component.
    [SerializeField]
    public int hitDamage;

    // Keeps track of all objects and sub-objects that this object's root object had when it was instantiated.
    protected List<GameObject> allInitialHierarchyObjects;

    // Keeps track of SpriteMasks.
    protected List<PlaneChangeInfo.SpriteMaskPlaneChangeInfo> spriteMasks;

    // Keeps track of TrailRenderers.
    protected List<PlaneChangeInfo.TrailRendererPlaneChangeInfo> trailRenderers;

    //==================
    // Statistics
    //==================

    // Sum of time until damage can be done again is max after each hit,
    // expect for specific projectiles without this property enabled.
    protected bool useFullDamageCooldown = true;

    //==================
    // Colliders
    //==================

    // Determines whether or not plane change colliders are created for this object.
    protected bool doCreatePlaneChangeColliders = true;

    // Keeps track of other ObjectLogics that are linked to this object, such as when using tethering.
    [HideInInspector]
    public List<ObjectLogic> childObjectLogics;

    //==================
    // Other
    //==================

    // Whether or not this object may be picked up, this is only applied for items to limit inventory sizes.
    [HideInInspector]
    public bool canBePickedUp;

    [HideInInspector]
    public bool interactsWithProjectiles = true;

    // Preset depthAdjustedSkinHurtColour, because it's kept track of.
    protected Color skinHurtColour;

    /// <summary>
    /// -1 means there is no SortingGroup or no sorting layer matched it.
    /// </summary>
    protected int currentSortingGroupSortingLayerIndex = -1;

    /// <summary>
    /// Used as the index into WorldGeneration.instance.themeEmpties in SetParentEmpty.
    /// </summary>
    public int currentThemeIndex;

    protected SortingGroup thisSortingGroup;

    [HideInInspector]
    public bool mayDoDamage = true;

    public CharacterLogic lastHolder;

    //==================//
    // Getter functions //
    //==================//

    // List of all the rigidbodies, used in finding and setting collision when items are drawn.
    public List<Rigidbody2D> rigidbodies { get; protected set; }

    // List of all the regular colored SpriteRenderers and it's relevant data.
    public List<PlaneChangeInfo.SpriteRendererPlaneChangeInfo> regularSpriteRenderers { get; protected set; }

    // List of all the color changeable skin SpriteRenderers and it's relevant data.
    public List<PlaneChangeInfo.SpriteRendererPlaneChangeInfo> skinSpriteRenderers { get; protected set; }

    // List of all the color changeable skin SpriteRenderers for when it's being hurt, and it's relevant data.
    public List<PlaneChangeInfo.SpriteRendererPlaneChangeInfo> skinHurtSpriteRenderers { get; protected set; }

    // List of all the ParticleSystems and their relevant data.
    public List<PlaneChangeInfo.ParticleSystemPlaneChangeInfo> particleSystems { get; protected set; }

    // Skin colour, is set when the object is instantiated and doesn't change unless an object's colour changes because of lighting.
    public Color skinColour { get; protected set; }

    // The colour of skin objects that the object will be shown at in plane 00.
    public Color depthAdjustedSkinColour { get; protected set; }

    // The color of skin objects that the object will be shown at in plane 00, when being hurt.
    public Color depthAdjustedSkinHurtColour { get; protected set; }

    // List of all collider objects.
    public List<Transform> colliderObjects { get; protected set; }

    // List of all colliders.
    public List<Collider2D> colliders { get; protected set; }

    // List of all colliders that identify intersections with obstacles while changing planes.
    public List<Collider2D> planeChangeColliders { get; protected set; }

    // Holds the last rendering plane the object had.
    public int currentPlaneIndex { get; protected set; }

    // Holds the last at which index the object was present.
    public int currentLayerIndex { get; protected set; }

    // Holds how the object is flipped currently.
    public FlipDirection isFlipped { get; protected set; }

    // Keeps track of a boss or projectile thday has already done it's damage.
    public bool ceaseDamageOnCollision { protected get; set; }

    // Whether or not the relative velocity is ignored when this object hits something.
    public bool ignoreRelativeVelocityOnHit { get; protected set; }


    /// <summary>
    /// Order matters here. The renderer lists must exist before ColourSkin, and childObjectLogics
    /// is created last, so no method that walks linked objects may run before Awake.
    /// </summary>
    protected void Awake()
    {
        // A negative value is only logged and is kept as it is.
        if (hitDamage < 0)
        {
            Debug.Log("<color=#FFAA00FF>HitDamage is negative.</color>");
        }

        // Projectiles get the short cooldown and ignore relative velocity. Scenery,
        // BackgroundScenery and Ground get no plane change colliders, so they never block a plane
        // change with their own shape. Items can be picked up and start unable to do damage.
        switch(objectType)
        {
            case ObjectType.Projectile:
                useFullDamageCooldown = false;
                ignoreRelativeVelocityOnHit = true;
                break;
            case ObjectType.Scenery:
                doCreatePlaneChangeColliders = false;
                break;
            case ObjectType.BackgroundScenery:
                doCreatePlaneChangeColliders = false;
                break;
            case ObjectType.Ground:
                doCreatePlaneChangeColliders = false;
                break;
            case ObjectType.Item:
                canBePickedUp = true;
                mayDoDamage = false;
                break;
            default:
                break;
        }

        allInitialHierarchyObjects = new List<GameObject>();
        GetAllInitialHierarchyObjects(transform);
        GetSpriteRenderers();
        GetSpriteMasks();
        GetTrailRenderers();
        GetParticleSystems();

        thisSortingGroup = GetComponent<SortingGroup>();
        if (thisSortingGroup != null)
        {
            // The loop has no break, so the last matching layer wins. The index stays -1 when none
            // matches.
            for (int i = 0; i < GameLogic.instance.sortingLayers.Length; i++)
            {
                if (GameLogic.instance.sortingLayers[i].id == thisSortingGroup.sortingLayerID)
                {
                    currentSortingGroupSortingLayerIndex = i;
                }
            }
        }

        currentLayerIndex = gameObject.layer;
        // Paints the skin renderers with the current skinColour before any plane adjustment, so it
        // needs the renderer lists filled above.
        ColourSkin(skinColour, false);
        SetupColliders();
        GetRigidbodies();

        childObjectLogics = new List<ObjectLogic>();
    }

    // Adds all objects and sub-objects in the root object's hierarchy to a list.
    protected void GetAllInitialHierarchyObjects(Transform rootObject)
    {
        // This is a depth-first walk that includes the root. SetupColliders runs later, so the
        // plane change collider objects it creates are not in this list.
        allInitialHierarchyObjects.Add(rootObject.gameObject);

        foreach (Transform child in rootObject)
        {
            GetAllInitialHierarchyObjects(child);
        }
    }

    // Sets up the object's randomization settings for world generation.
    public void SetupRandomization()
    {
        // A random draw is taken only when mayFlip is not None. Changing mayFlip on a prefab
        // therefore shifts every later draw from generationRandom.
        if (mayFlip != FlipDirection.None)
        {
            // Next(2) returns 0 or 1, giving an even chance of flipping.
            if (WorldGeneration.instance.generationRandom.Next(2) == 1)
            {
                if (mayFlip == FlipDirection.X)
                {
                    // The whole local scale is replaced, so any other scale on the root is reset
                    // to 1.
                    transform.localScale = new Vector3(-1, 1, 1);
                    isFlipped = FlipDirection.X;
                }

                else if (mayFlip == FlipDirection.Y)
                {
                    transform.localScale = new Vector3(1, -1, 1);
                    isFlipped = FlipDirection.Y;
                }
            }
        }
    }

    // Tries to change the object to a different plane by changing it's layer and sorting layers,
    // if all colliders will not collide with other objects with plane collision layers.
    public bool TryChangePlane(int change, bool doCheckCollision)
    {
        // A change of 0 skips the check and the move, but the object is still reparented by its
        // current plane.
        if (change != 0)
        {
            // Checks for the possible intersection validation.
            if (doCheckCollision)
            {
                // On layer 10 with a change of 1, the check covers layer 11 and layer 11 +
                // maxPlaneAmount.
                LayerMask targetLayers = LayerMask.GetMask(new string[] { LayerMask.LayerToName(currentLayerIndex + change),
                                                                          LayerMask.LayerToName(currentLayerIndex + change + WorldGeneration.maxPlaneAmount) });

                // A blocked move changes nothing, not even the parent.
                if (CheckDoesCollideWithPlane(targetLayers)) return false;
            }

            // A target plane index at or above planeAmount goes to the background. With
            // planeAmount 4, plane 3 plus a change of 1 reaches 4 and takes the background branch.
            if (currentPlaneIndex + change < WorldGeneration.instance.planeAmount)
            {
                ChangePlane(change, false);
            }
            else
            {
                ChangePlane(change, true);
            }
        }

        SetParentEmpty();
        return true;
    }

    /// <summary>
    /// Both branches move currentPlaneIndex by change. Only the main-plane branch changes the
    /// physics layer. The background branch keeps the physics layer and shifts every sorting layer
    /// by a fixed maxPlaneAmount * sortingLayersPerPlane, whatever change is.
    /// </summary>
    public void ChangePlane(int change, bool isToBackgroundPlane)
    {
        currentPlaneIndex += change;

        // This is one of the more important things that can be done which should also be understood. WorldGeneration.maxPlaneAmount adds maxPlaneAmount
        // becase the separate plane (seperated from the main planes) is used for background sprite masks is needed to be iterated over with the same amount as a main plane.
        // This means that a background sprite mask is using the background of it's own plane to mask, or the background of the first plane behind it.

        if (!isToBackgroundPlane)
        {
            currentLayerIndex += change;
            SetParticleCollisionLayers(currentLayerIndex);

            foreach (GameObject gameObjectInHierarchy in allInitialHierarchyObjects)
            {
                // Only objects recorded by GetAllInitialHierarchyObjects in Awake are moved to the
                // new layer.
                gameObjectInHierarchy.layer = currentLayerIndex;
            }

            // Each plane owns sortingLayersPerPlane consecutive sorting layers, so one plane of
            // movement shifts every index by that amount. With 3 layers per plane, a change of -2
            // moves each index down by 6. Every resulting index must stay inside
            // GameLogic.instance.sortingLayers.
            ChangeSortingLayers(change * GameLogic.sortingLayersPerPlane);

            if (thisSortingGroup != null)
            {
                currentSortingGroupSortingLayerIndex += change * GameLogic.sortingLayersPerPlane;
                thisSortingGroup.sortingLayerID = GameLogic.instance.sortingLayers[currentSortingGroupSortingLayerIndex].id;
            }
        }
        else
        {
            ChangeSortingLayers(WorldGeneration.maxPlaneAmount * GameLogic.sortingLayersPerPlane);

            if (thisSortingGroup != null)
            {
                currentSortingGroupSortingLayerIndex += WorldGeneration.maxPlaneAmount * GameLogic.sortingLayersPerPlane;
                thisSortingGroup.sortingLayerID = GameLogic.instance.sortingLayers[currentSortingGroupSortingLayerIndex].id;
            }
        }

        // The colour of the object must be changed according to its plane.
        AdjustDepthColour(currentPlaneIndex);

        // Change planes of child objects.
        foreach (ObjectLogic childLogics in childObjectLogics)
        {
            // Linked objects move with the same change and branch. The childObjectLogics links
            // must not form a cycle, or this and the other recursive methods would never end.
            childLogics.ChangePlane(change, isToBackgroundPlane);
        }
    }

    // Sets the object under a certain plane and/or bacground based on it's type.
    // This allows for faster world generation, bcause less objects will be iterated
    // over while refreshing planes that are close to the player.
    public void SetParentEmpty()
    {
        // Plane names use two digits below 10: plane 3 becomes "Plane03" and plane 12 becomes
        // "Plane12". Any index at or above planeAmount maps to "BackgroundPlane" before the digit
        // rule is reached.
        string relevantPlane = "";

        if (currentPlaneIndex >= WorldGeneration.instance.planeAmount)
        {
            relevantPlane = relevantPlane + "BackgroundPlane";
        }

        else if(currentPlaneIndex <= 9)
        {
            relevantPlane = relevantPlane + "Plane0" + currentPlaneIndex;
        }

        else
        {
            relevantPlane = relevantPlane + "Plane" + currentPlaneIndex;
        }

        if (objectType != ObjectType.None)
        {
            if (objectTypeSpecification != ObjectTypeSpecification.None)
            {
                // Enum member names are used as child object names, so a hat item goes under
                // "PlaneObjects/Plane03/Item/Hat". Transform.Find returns null for a missing path,
                // so the path must exist under the theme's empty, or the chained Find throws.
                transform.parent = WorldGeneration.instance.themeEmpties[currentThemeIndex].transform.Find("PlaneObjects/" + relevantPlane).Find(objectType.ToString() + "/" + objectTypeSpecification.ToString());

            }

            else
            {
                transform.parent = WorldGeneration.instance.themeEmpties[currentThemeIndex].transform.Find("PlaneObjects/" + relevantPlane).Find(objectType.ToString());
            }
        }

        else
        {
            transform.parent = WorldGeneration.instance.themeEmpties[currentThemeIndex].transform.Find("PlaneObjects/" + relevantPlane);
        }

        // The world x and y are written as local coordinates with z zeroed. This matches the
        // previous world position only while the plane empty has no offset, rotation or scale.
        transform.localPosition = new Vector3(transform.position.x, transform.position.y, 0.0f);
    }

    // Sets the collision layers of the particle systems to new target layers.
    protected void SetParticleCollisionLayers(int newLayer)
    {
        foreach (PlaneChangeInfo.ParticleSystemPlaneChangeInfo particleSystemInfo in particleSystems)
        {
            var collisionModule = particleSystemInfo.particleSystem.collision;
            LayerMask targetCollisionLayers = LayerMask.GetMask(new string[] { LayerMask.LayerToName(newLayer),
                                                                               LayerMask.LayerToName(newLayer + WorldGeneration.maxPlaneAmount) });
            collisionModule.collidesWith = targetCollisionLayers;
        }
    }

    // Changes the sorting layers of all sprite renderers.
    protected void ChangeSortingLayers(int change)
    {
        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in regularSpriteRenderers)
        {
            spriteRendererInfo.sortingLayerIndex += change;
            spriteRendererInfo.spriteRenderer.sortingLayerID = GameLogic.instance.sortingLayers[spriteRendererInfo.sortingLayerIndex].id;
        }

        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinSpriteRenderers)
        {
            spriteRendererInfo.sortingLayerIndex += change;
            spriteRendererInfo.spriteRenderer.sortingLayerID = GameLogic.instance.sortingLayers[spriteRendererInfo.sortingLayerIndex].id;
        }

        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinHurtSpriteRenderers)
        {
            spriteRendererInfo.sortingLayerIndex += change;
            spriteRendererInfo.spriteRenderer.sortingLayerID = GameLogic.instance.sortingLayers[spriteRendererInfo.sortingLayerIndex].id;
        }

        // A mask's front and back range move by the same amount as the mask itself, so the range
        // stays aligned with the shifted renderers.
        foreach (PlaneChangeInfo.SpriteMaskPlaneChangeInfo spriteMaskInfo in spriteMasks)
        {
            spriteMaskInfo.sortingLayerIndex += change;
            spriteMaskInfo.spriteMask.sortingLayerID = GameLogic.instance.sortingLayers[spriteMaskInfo.sortingLayerIndex].id;
            spriteMaskInfo.backSortingLayerIndex += change;
            spriteMaskInfo.spriteMask.backSortingLayerID = GameLogic.instance.sortingLayers[spriteMaskInfo.backSortingLayerIndex].id;
            spriteMaskInfo.frontSortingLayerIndex += change;
            spriteMaskInfo.spriteMask.frontSortingLayerID = GameLogic.instance.sortingLayers[spriteMaskInfo.frontSortingLayerIndex].id;
        }

        foreach (PlaneChangeInfo.ParticleSystemPlaneChangeInfo particleSystemInfo in particleSystems)
        {
            particleSystemInfo.sortingLayerIndex += change;
            particleSystemInfo.particleSystemRenderer.sortingLayerID = GameLogic.instance.sortingLayers[particleSystemInfo.sortingLayerIndex].id;

        }

        foreach (PlaneChangeInfo.TrailRendererPlaneChangeInfo trailRendererInfo in trailRenderers)
        {
            trailRendererInfo.sortingLayerIndex += change;
            trailRendererInfo.trailRenderer.sortingLayerID = GameLogic.instance.sortingLayers[trailRendererInfo.sortingLayerIndex].id;
        }
    }

    // Gives the object's renderers a new sorting order.
    // Can be used when opening a dialogue tree, giving renderers a a high sorting order to show on top of background.
    public void ChangeSortingOrder(int change)
    {
        // A relative shift that keeps each renderer's order differences. Sprite masks are not
        // included.
        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in regularSpriteRenderers)
        {
            spriteRendererInfo.spriteRenderer.sortingOrder += change;
        }

        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinSpriteRenderers)
        {
            spriteRendererInfo.spriteRenderer.sortingOrder += change;
        }

        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinHurtSpriteRenderers)
        {
            spriteRendererInfo.spriteRenderer.sortingOrder += change;
        }

        foreach (PlaneChangeInfo.ParticleSystemPlaneChangeInfo particleSystemInfo in particleSystems)
        {
            particleSystemInfo.particleSystemRenderer.sortingOrder += change;
        }

        foreach (PlaneChangeInfo.TrailRendererPlaneChangeInfo trailRendererInfo in trailRenderers)
        {
            trailRendererInfo.trailRenderer.sortingOrder += change;
        }
    }

    /// <summary>
    /// An absolute value, so per-renderer order differences are lost. Sprite masks are not
    /// included.
    /// </summary>
    public void SetSortingOrder(int newSortingOrder)
    {
        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in regularSpriteRenderers)
        {
            spriteRendererInfo.spriteRenderer.sortingOrder = newSortingOrder;
        }

        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinSpriteRenderers)
        {
            spriteRendererInfo.spriteRenderer.sortingOrder = newSortingOrder;
        }

        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinHurtSpriteRenderers)
        {
            spriteRendererInfo.spriteRenderer.sortingOrder = newSortingOrder;
        }

        foreach (PlaneChangeInfo.ParticleSystemPlaneChangeInfo particleSystemInfo in particleSystems)
        {
            particleSystemInfo.particleSystemRenderer.sortingOrder = newSortingOrder;
        }

        foreach (PlaneChangeInfo.TrailRendererPlaneChangeInfo trailRendererInfo in trailRenderers)
        {
            trailRendererInfo.trailRenderer.sortingOrder = newSortingOrder;
        }
    }

    // Gets all sprite renderers and puts them in a list.
    protected void GetSpriteRenderers()
    {
        regularSpriteRenderers = new List<PlaneChangeInfo.SpriteRendererPlaneChangeInfo>();
        skinSpriteRenderers = new List<PlaneChangeInfo.SpriteRendererPlaneChangeInfo>();
        skinHurtSpriteRenderers = new List<PlaneChangeInfo.SpriteRendererPlaneChangeInfo>();

        // GetComponentsInChildren includes this object and skips inactive children. Renderers
        // under children that are inactive during Awake are never tracked. Tags are read from the
        // renderer's own object, and "Skin" is checked before "SkinHurt".
        foreach(SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
        {
            if (spriteRenderer.gameObject.CompareTag("Skin"))
            {
                skinSpriteRenderers.Add(new PlaneChangeInfo.SpriteRendererPlaneChangeInfo(spriteRenderer));
            }

            else if (spriteRenderer.gameObject.CompareTag("SkinHurt"))
            {
                skinHurtSpriteRenderers.Add(new PlaneChangeInfo.SpriteRendererPlaneChangeInfo(spriteRenderer));
            }

            else
            {
                regularSpriteRenderers.Add(new PlaneChangeInfo.SpriteRendererPlaneChangeInfo(spriteRenderer));
            }
        }
    }

    protected void GetSpriteMasks()
    {
        spriteMasks = new List<PlaneChangeInfo.SpriteMaskPlaneChangeInfo>();

        foreach (SpriteMask spriteMask in GetComponentsInChildren<SpriteMask>())
        {
            // Masks tagged "HurtSpriteMask" are left out, so their sorting layers never move with
            // the plane.
            if (!spriteMask.CompareTag("HurtSpriteMask"))
            {
                spriteMasks.Add(new PlaneChangeInfo.SpriteMaskPlaneChangeInfo(spriteMask));
            }
        }
    }

    // Gets all ParticleSystems in a list.
    protected void GetParticleSystems()
    {
        particleSystems = new List<PlaneChangeInfo.ParticleSystemPlaneChangeInfo>();

        foreach(ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>())
        {
            particleSystems.Add(new PlaneChangeInfo.ParticleSystemPlaneChangeInfo(particleSystem));
        }
    }

    // Gets all TrailRenderers in a list.
    protected void GetTrailRenderers()
    {
        trailRenderers = new List<PlaneChangeInfo.TrailRendererPlaneChangeInfo>();

        foreach (TrailRenderer trailRenderer in GetComponentsInChildren<TrailRenderer>())
        {
            trailRenderers.Add(new PlaneChangeInfo.TrailRendererPlaneChangeInfo(trailRenderer));
        }
    }

    /// <summary>
    /// With setNewSkinColour false this only paints: skin renderers get the given colour, hurt
    /// renderers get the current depthAdjustedSkinHurtColour, and nothing is stored. With true it
    /// stores the colour, derives the hurt colour and repaints through AdjustDepthColour, so the
    /// plane darkening is applied.
    /// </summary>
    public void ColourSkin(Color newSkinColour, bool setNewSkinColour)
    {
        if (!setNewSkinColour)
        {
            foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinSpriteRenderers)
            {
                spriteRendererInfo.spriteRenderer.color = newSkinColour;
            }

            foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinHurtSpriteRenderers)
            {
                spriteRendererInfo.spriteRenderer.color = depthAdjustedSkinHurtColour;
            }
        }

        else
        {
            skinColour = newSkinColour;

            // The hurt colour is the skin colour darkened by hurtBrightnessLossFraction, with
            // alpha forced to 1. At 0.2, skin (1, 0.5, 0.25) gives (0.8, 0.4, 0.2, 1).
            skinHurtColour = new Color(skinColour.r * (1 - hurtBrightnessLossFraction),
                                       skinColour.g * (1 - hurtBrightnessLossFraction),
                                       skinColour.b * (1 - hurtBrightnessLossFraction), 1);

            AdjustDepthColour(currentPlaneIndex);
        }
    }

    protected static float planeChangeColliderMinimumWidth = 2f;

    protected static float planeChangeColliderBorderWidth = 0.5f;

    protected static float fullDamageCooldown = 0.8f;

    protected static float minDamageCooldown = 0.05f;

    protected static float hurtBrightnessLossFraction = 0.2f;

    /// <summary>
    /// Colours are always derived from the stored base colours, never from what the renderers show
    /// now. Calling this again for the same plane therefore does not compound the darkening.
    /// </summary>
    protected void AdjustDepthColour(int newPlane)
    {
        // With a planeBrightnessLossFraction of 0.1, plane 3 gives 1 - 0.3 = 0.7, so a base red of
        // 1.0 is drawn at 0.7. Alpha is never scaled. For channels to stay non-negative,
        // planeBrightnessLossFraction * newPlane must not exceed 1.
        float brightnessMultiplier = 1.0f - (GameLogic.planeBrightnessLossFraction * newPlane);

        foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in regularSpriteRenderers)
        {
            Color baseColour = spriteRendererInfo.baseColour;
            spriteRendererInfo.depthAdjustedColour = new Color(baseColour.r * brightnessMultiplier,
                                                               baseColour.g * brightnessMultiplier,
                                                               baseColour.b * brightnessMultiplier,
                                                               baseColour.a);
            spriteRendererInfo.spriteRenderer.color = spriteRendererInfo.depthAdjustedColour;
        }

        depthAdjustedSkinColour = new Color(skinColour.r * brightnessMultiplier,
                                            skinColour.g * brightnessMultiplier,
                                            skinColour.b * brightnessMultiplier,
                                            skinColour.a);

        depthAdjustedSkinHurtColour = new Color(skinHurtColour.r * brightnessMultiplier,
                                                skinHurtColour.g * brightnessMultiplier,
                                                skinHurtColour.b * brightnessMultiplier,
                                                skinHurtColour.a);

        // This is the false branch of ColourSkin, which only paints and never calls back into this
        // method, so there is no recursion.
        ColourSkin(depthAdjustedSkinColour, false);

        for (int i = 0; i < particleSystems.Count; i++)
        {
            for (int j = 0; j < particleSystems[i].baseColours.Length; j++)
            {
                for (int k = 0; k < particleSystems[i].baseColours[j].Count; k++)
                {
                    Color baseColour = particleSystems[i].baseColours[j][k];
                    particleSystems[i].depthAdjustedColours[j][k] = new Color(baseColour.r * brightnessMultiplier,
                                                                              baseColour.g * brightnessMultiplier,
                                                                              baseColour.b * brightnessMultiplier,
                                                                              baseColour.a);
                }
            }
        }

        SetParticleSystemDepthAdjustedColours();

        for (int i = 0; i < trailRenderers.Count; i++)
        {
            for (int j = 0; j < trailRenderers[i].baseColours.Count; j++)
            {
                Color baseColour = trailRenderers[i].baseColours[j];
                trailRenderers[i].depthAdjustedColours[j] = new Color(baseColour.r * brightnessMultiplier,
                                                                      baseColour.g * brightnessMultiplier,
                                                                      baseColour.b * brightnessMultiplier,
                                                                      baseColour.a);
            }
        }

        SetTrailRendererDepthAdjustedColours();
    }

    /// <summary>
    /// Each trail's depth-adjusted list is used as start colour, end colour, then one entry per
    /// colour key of its gradient. It needs at least 2 + key count entries, in that order.
    /// </summary>
    protected void SetTrailRendererDepthAdjustedColours()
    {
        for (int i = 0; i < trailRenderers.Count; i++)
        {
            List<Color> depthAdjustedColours = trailRenderers[i].depthAdjustedColours;
            TrailRenderer trailRenderer = trailRenderers[i].trailRenderer;

            int currentModuleIterations = 0;

            trailRenderer.startColor = depthAdjustedColours[currentModuleIterations++];
            trailRenderer.endColor = depthAdjustedColours[currentModuleIterations++];

            if (trailRenderer.colorGradient != null)
            {
                Gradient newColorGradient = new Gradient();
                GradientColorKey[] newColorGradientKeys = new GradientColorKey[trailRenderer.colorGradient.colorKeys.Length];
                // Alpha keys are kept as they are, so only the colour keys are darkened.
                GradientAlphaKey[] newAlphaGradientKeys = trailRenderer.colorGradient.alphaKeys;

                for (int j = 0; j < newColorGradientKeys.Length; j++)
                {
                    newColorGradientKeys[j].color = depthAdjustedColours[currentModuleIterations++];
                    newColorGradientKeys[j].time = trailRenderer.colorGradient.colorKeys[j].time;
                }

                newColorGradient.SetKeys(newColorGradientKeys, newAlphaGradientKeys);
                trailRenderer.colorGradient = newColorGradient;
            }
        }
    }

    /// <summary>
    /// Each depthAdjustedColours[j] is read as one flat list in a fixed order: color, colorMin,
    /// colorMax, then one entry per colour key of gradient, gradientMin and gradientMax in turn. A
    /// module with a three-key gradient and no min or max gradient uses 3 + 3 = 6 entries. The list
    /// must be filled in exactly this order and length, or colours land on the wrong keys or the
    /// index runs past the end.
    /// </summary>
    protected void SetParticleSystemDepthAdjustedColours()
    {
        for (int i = 0; i < particleSystems.Count; i++)
        {
            List<Color>[] depthAdjustedColours = particleSystems[i].depthAdjustedColours;
            ParticleSystem particleSystem = particleSystems[i].particleSystem;

            for (int j = 0; j < particleSystems[i].depthAdjustedColours.Length; j++)
            {
                var particleSystemModule = new ParticleSystem.MinMaxGradient();

                // The index j picks the module: 0 main start colour, 1 colour by speed, 2 colour
                // over lifetime, 3 trail colour over lifetime, 4 trail colour over trail. The
                // write-back switch below must keep the same mapping.
                switch (j)
                {
                    case 0:
                        var mainModule = particleSystem.main;
                        particleSystemModule = mainModule.startColor;
                        break;
                    case 1:
                        var colorBySpeedModule = particleSystem.colorBySpeed;
                        particleSystemModule = colorBySpeedModule.color;
                        break;
                    case 2:
                        var colorOverLifeTimeModule = particleSystem.colorOverLifetime;
                        particleSystemModule = colorOverLifeTimeModule.color;
                        break;
                    case 3:
                        var trailModule = particleSystem.trails;
                        particleSystemModule = trailModule.colorOverLifetime;
                        break;
                    case 4:
                        trailModule = particleSystem.trails;
                        particleSystemModule = trailModule.colorOverTrail;
                        break;
                    // For j above 4 the fresh MinMaxGradient is still filled from the list, but
                    // the second switch writes it nowhere.
                    default:
                        Debug.Log("<color=#FFAA00FF>Trying to set ParticleSystem colours of invalid module.</color>");
                        break;
                }

                int currentModuleIterations = 0;

                particleSystemModule.color = depthAdjustedColours[j][currentModuleIterations++];
                particleSystemModule.colorMin = depthAdjustedColours[j][currentModuleIterations++];
                particleSystemModule.colorMax = depthAdjustedColours[j][currentModuleIterations++];

                if (particleSystemModule.gradient != null)
                {
                    Gradient newGradient = new Gradient();
                    GradientColorKey[] newColorGradientKeys = new GradientColorKey[particleSystemModule.gradient.colorKeys.Length];
                    // Alpha keys are reused unchanged, so depth only darkens the colour keys and
                    // never alters gradient transparency.
                    GradientAlphaKey[] newAlphaGradientKeys = particleSystemModule.gradient.alphaKeys;

                    for (int k = 0; k < newColorGradientKeys.Length; k++)
                    {
                        newColorGradientKeys[k].color = depthAdjustedColours[j][currentModuleIterations++];
                        newColorGradientKeys[k].time = particleSystemModule.gradient.colorKeys[k].time;
                    }

                    newGradient.SetKeys(newColorGradientKeys, newAlphaGradientKeys);
                    particleSystemModule.gradient = newGradient;
                }

                if (particleSystemModule.gradientMin != null)
                {
                    Gradient newGradient = new Gradient();
                    GradientColorKey[] newColorGradientKeys = new GradientColorKey[particleSystemModule.gradientMin.colorKeys.Length];
                    GradientAlphaKey[] newAlphaGradientKeys = particleSystemModule.gradientMin.alphaKeys;

                    for (int k = 0; k < newColorGradientKeys.Length; k++)
                    {
                        newColorGradientKeys[k].color = depthAdjustedColours[j][currentModuleIterations++];
                        newColorGradientKeys[k].time = particleSystemModule.gradientMin.colorKeys[k].time;
                    }

                    newGradient.SetKeys(newColorGradientKeys, newAlphaGradientKeys);
                    particleSystemModule.gradientMin = newGradient;
                }

                if (particleSystemModule.gradientMax != null)
                {
                    Gradient newGradient = new Gradient();
                    GradientColorKey[] newColorGradientKeys = new GradientColorKey[particleSystemModule.gradientMax.colorKeys.Length];
                    GradientAlphaKey[] newAlphaGradientKeys = particleSystemModule.gradientMax.alphaKeys;

                    for (int k = 0; k < newColorGradientKeys.Length; k++)
                    {
                        newColorGradientKeys[k].color = depthAdjustedColours[j][currentModuleIterations++];
                        newColorGradientKeys[k].time = particleSystemModule.gradientMax.colorKeys[k].time;
                    }

                    newGradient.SetKeys(newColorGradientKeys, newAlphaGradientKeys);
                    particleSystemModule.gradientMax = newGradient;
                }

                // MinMaxGradient is a struct, so the edited copy has no effect on the particle
                // system until it is assigned back to its module here.
                switch (j)
                {
                    case 0:
                        var mainModule = particleSystem.main;
                        mainModule.startColor = particleSystemModule;
                        break;
                    case 1:
                        var colorBySpeedModule = particleSystem.colorBySpeed;
                        colorBySpeedModule.color = particleSystemModule;
                        break;
                    case 2:
                        var colorOverLifeTimeModule = particleSystem.colorOverLifetime;
                        colorOverLifeTimeModule.color = particleSystemModule;
                        break;
                    case 3:
                        var trailModule = particleSystem.trails;
                        trailModule.colorOverLifetime = particleSystemModule;
                        break;
                    case 4:
                        trailModule = particleSystem.trails;
                        trailModule.colorOverTrail = particleSystemModule;
                        break;
                    default:
                        Debug.Log("<color=#FFAA00FF>Trying to get ParticleSystem colours of invalid module.</color>");
                        break;
                }
            }
        }
    }

    // Sets all renderers' colours's alpha to a new target value.
    public void SetTransparency(float transparency, bool setSpriteRenderers, bool setParticleSystemRenderers, bool setTrailRenderers, bool applyToChildObjects)
    {
        // The new alpha is written into the stored base colours, so it survives later plane
        // changes. AdjustDepthColour then repaints from them.
        if (setSpriteRenderers)
        {
            foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in regularSpriteRenderers)
            {
                spriteRendererInfo.baseColour = new Color(spriteRendererInfo.baseColour.r, spriteRendererInfo.baseColour.g, spriteRendererInfo.baseColour.b, transparency);
            }

            foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinSpriteRenderers)
            {
                spriteRendererInfo.baseColour = new Color(spriteRendererInfo.baseColour.r, spriteRendererInfo.baseColour.g, spriteRendererInfo.baseColour.b, transparency);
            }

            foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinHurtSpriteRenderers)
            {
                spriteRendererInfo.baseColour = new Color(spriteRendererInfo.baseColour.r, spriteRendererInfo.baseColour.g, spriteRendererInfo.baseColour.b, transparency);
            }

            // Skin renderers take their colour from the skin colours.
            skinColour = new Color(skinColour.r, skinColour.g, skinColour.b, transparency);
            skinHurtColour = new Color(skinHurtColour.r, skinHurtColour.g, skinHurtColour.b, transparency);
        }

        if (setParticleSystemRenderers)
        {
            foreach (PlaneChangeInfo.ParticleSystemPlaneChangeInfo particleSystemInfo in particleSystems)
            {
                foreach (List<Color> colourList in particleSystemInfo.baseColours)
                {
                    for (int i = 0; i < colourList.Count; i++)
                    {
                        colourList[i] = new Color(colourList[i].r, colourList[i].g, colourList[i].b,  transparency);
                    }
                }
            }
        }

        if (setTrailRenderers)
        {
            foreach (PlaneChangeInfo.TrailRendererPlaneChangeInfo trailRendererInfo in trailRenderers)
            {
                for (int i = 0; i < trailRendererInfo.baseColours.Count; i++)
                {
                    trailRendererInfo.baseColours[i] = new Color(trailRendererInfo.baseColours[i].r, trailRendererInfo.baseColours[i].g, trailRendererInfo.baseColours[i].b, transparency);
                }
            }
        }

        AdjustDepthColour(currentPlaneIndex);

        if (applyToChildObjects)
        {
            foreach(ObjectLogic childObjectLogic in childObjectLogics)
            {
                childObjectLogic.SetTransparency(transparency, setSpriteRenderers, setParticleSystemRenderers, setTrailRenderers, applyToChildObjects);
            }
        }
    }

    // Sets all objects' renderers to be enabled/disabled.
    public void SetRendering(bool doEnable, bool setSpriteRenderers, bool setParticleSystemRenderers, bool setTrailRenderers, bool applyToChildObjects)
    {
        if (setSpriteRenderers)
        {
            foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in regularSpriteRenderers)
            {
                spriteRendererInfo.spriteRenderer.enabled = doEnable;
            }

            foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinSpriteRenderers)
            {
                spriteRendererInfo.spriteRenderer.enabled = doEnable;
            }

            foreach (PlaneChangeInfo.SpriteRendererPlaneChangeInfo spriteRendererInfo in skinHurtSpriteRenderers)
            {
                spriteRendererInfo.spriteRenderer.enabled = doEnable;
            }
        }

        if (setParticleSystemRenderers)
        {
            foreach (PlaneChangeInfo.ParticleSystemPlaneChangeInfo particleSystemInfo in particleSystems)
            {
                particleSystemInfo.particleSystemRenderer.enabled = doEnable;
            }
        }

        if (setTrailRenderers)
        {
            foreach (PlaneChangeInfo.TrailRendererPlaneChangeInfo trailRendererInfo in trailRenderers)
            {
                trailRendererInfo.trailRenderer.enabled = doEnable;
            }
        }

        if (applyToChildObjects)
        {
            foreach(ObjectLogic childObjectLogic in childObjectLogics)
            {
                childObjectLogic.SetRendering(doEnable, setSpriteRenderers, setParticleSystemRenderers, setTrailRenderers, applyToChildObjects);
            }
        }
    }

    // Sets all colliders to collide with each other in the object's hierarchy.
    protected void SetupColliders()
    {
        colliderObjects = new List<Transform>();
        colliders = new List<Collider2D>();
        planeChangeColliders = new List<Collider2D>();
        GetColliderObjects(transform);
        // This runs before the plane change colliders exist, and those copies are never added to
        // colliders. RemoveComponentCollision, SetForeignCollision and SetCollision therefore
        // never touch them.
        RemoveComponentCollision();

        // Makes copies of all colliders with a bit of extra size for plane change collision.
        if (doCreatePlaneChangeColliders)
        {
            foreach (Transform colliderObject in colliderObjects)
            {
                GameObject newColliderObject = new GameObject(colliderObject.name + "_PlaneChangeCollider");
                // The "PlaneChangeCollider" tag must be defined in the project, because Unity
                // throws when an undefined tag is assigned.
                newColliderObject.tag = "PlaneChangeCollider";
                newColliderObject.transform.SetParent(colliderObject);
                newColliderObject.transform.localPosition = Vector3.zero;

                Collider2D[] colliderObjectColliders = colliderObject.GetComponents<Collider2D>();

                // Used to calculate the intersection plane change collider offset and size relative to the object's collider.
                Bounds combinedColliderBounds = new Bounds();

                foreach (Collider2D colliderObjectCollider in colliderObjectColliders)
                {
                    if (colliderObjectCollider.GetType() == typeof(PolygonCollider2D))
                    {
                        PolygonCollider2D newPlaneChangeCollider = newColliderObject.AddComponent<PolygonCollider2D>();
                        // Copies are triggers, so they report overlaps without pushing anything.
                        newPlaneChangeCollider.isTrigger = true;
                        PolygonCollider2D oldPlaneChangeCollider = (PolygonCollider2D)colliderObjectCollider;
                        newPlaneChangeCollider.pathCount = oldPlaneChangeCollider.pathCount;

                        for (int j = 0; j < oldPlaneChangeCollider.pathCount; j++)
                        {
                            newPlaneChangeCollider.SetPath(j, oldPlaneChangeCollider.GetPath(j));
                        }

                        planeChangeColliders.Add(newPlaneChangeCollider);
                    }

                    else if (colliderObjectCollider.GetType() == typeof(CircleCollider2D))
                    {
                        CircleCollider2D newPlaneChangeCollider = newColliderObject.AddComponent<CircleCollider2D>();
                        newPlaneChangeCollider.isTrigger = true;
                        CircleCollider2D oldPlaneChangeCollider = (CircleCollider2D)colliderObjectCollider;
                        newPlaneChangeCollider.radius = oldPlaneChangeCollider.radius;
                        newPlaneChangeCollider.offset = oldPlaneChangeCollider.offset;
                        planeChangeColliders.Add(newPlaneChangeCollider);
                    }

                    else if (colliderObjectCollider.GetType() == typeof(BoxCollider2D))
                    {
                        BoxCollider2D newPlaneChangeCollider = newColliderObject.AddComponent<BoxCollider2D>();
                        newPlaneChangeCollider.isTrigger = true;
                        BoxCollider2D oldPlaneChangeCollider = (BoxCollider2D)colliderObjectCollider;
                        newPlaneChangeCollider.size = oldPlaneChangeCollider.size;
                        newPlaneChangeCollider.edgeRadius = oldPlaneChangeCollider.edgeRadius;
                        newPlaneChangeCollider.offset = oldPlaneChangeCollider.offset;
                        planeChangeColliders.Add(newPlaneChangeCollider);
                    }

                    else
                    {
                        // Unsupported collider types get no copy, but their bounds still count
                        // toward the scale below.
                        Debug.Log("<color=#FFAA00FF>Invalid collider type for plane change collision.</color>");
                    }

                    // A new Bounds has zero size at the origin. Taking the first collider's bounds
                    // directly, instead of encapsulating, keeps the box from stretching to include
                    // the world origin.
                    if (combinedColliderBounds.size.x <= 0 && combinedColliderBounds.size.y <= 0)
                    {
                        combinedColliderBounds = colliderObjectCollider.bounds;
                    }

                    else
                    {
                        combinedColliderBounds.Encapsulate(colliderObjectCollider.bounds);
                    }
                }

                float newColliderWidthX = combinedColliderBounds.size.x;
                float newColliderWidthY = combinedColliderBounds.size.y;
                float newOffsetWidthX;
                float newOffsetWidthY;

                // Wide shapes lose planeChangeColliderBorderWidth on each side, and narrow ones
                // are halved. Width 4 becomes 4 - 0.5 * 2 = 3 (scale 0.75), and width 1.6 becomes
                // 0.8 (scale 0.5). A width of exactly 2 takes the halving branch.
                if (newColliderWidthX > planeChangeColliderMinimumWidth)
                {
                    newOffsetWidthX = newColliderWidthX - planeChangeColliderBorderWidth * 2;
                }

                else
                {
                    newOffsetWidthX = newColliderWidthX * 0.5f;
                }

                if (newColliderWidthY > planeChangeColliderMinimumWidth)
                {
                    newOffsetWidthY = newColliderWidthY - planeChangeColliderBorderWidth * 2;
                }

                else
                {
                    newOffsetWidthY = newColliderWidthY * 0.5f;
                }

                float widthXRatio = newOffsetWidthX / newColliderWidthX;
                float widthYRatio = newOffsetWidthY / newColliderWidthY;

                // The scale is at most 1, so the copies are narrower than the originals. They
                // shrink about the collider object's origin, so shapes with an offset also move
                // toward it.
                newColliderObject.transform.localScale = new Vector3(widthXRatio, widthYRatio, 1);
            }
        }
    }

    // Gets all others that have a Collider2D component attached and places it in a list.
    protected virtual void GetColliderObjects(Transform rootObject)
    {
        // This local array hides the field, which is why the field is reached through
        // this.colliders below.
        Collider2D[] colliders = rootObject.GetComponents<Collider2D>();

        if (colliders.Length != 0)
        {
            colliderObjects.Add(rootObject);
            foreach (Collider2D collider in colliders)
            {
                this.colliders.Add(collider);
            }
        }

        foreach (Transform child in rootObject)
        {
            GetColliderObjects(child);
        }
    }

    // Gets all rigidbodies of the object's hierarchy in a list.
    protected void GetRigidbodies()
    {
        rigidbodies = new List<Rigidbody2D>();

        foreach (Rigidbody2D rigidbodyComponent in GetComponentsInChildren<Rigidbody2D>())
        {
            rigidbodies.Add(rigidbodyComponent);
        }
    }

    // Disallows all colliders in hierarchy to hit each other.
    protected void RemoveComponentCollision()
    {
        // With n colliders this makes n * n calls, including each collider paired with itself.
        foreach (Collider2D targetCollider in colliders)
        {
            foreach (Collider2D otherCollider in colliders)
            {
                Physics2D.IgnoreCollision(targetCollider, otherCollider, true);
            }
        }
    }

    // Allows or disallows all collisions with a target object.
    public void SetForeignCollision(GameObject foreignObject, bool doCollide, bool applyToChildObjects)
    {
        foreach (Collider2D targetCollider in colliders)
        {
            // GetComponentsInChildren skips inactive objects by default, so colliders on inactive
            // parts of foreignObject keep their current setting.
            Collider2D[] colliders = foreignObject.GetComponentsInChildren<Collider2D>();
            foreach (Collider2D otherCollider in colliders)
            {
                Physics2D.IgnoreCollision(otherCollider, targetCollider, !doCollide);
            }
        }

        if (applyToChildObjects)
        {
            // Sets the foreign collision of child objects.
            foreach (ObjectLogic childLogics in childObjectLogics)
            {
                childLogics.SetForeignCollision(foreignObject, doCollide, applyToChildObjects);
            }
        }
    }

    // Checks the object or it's children are touching another target object's plane change collider.
    protected bool CheckDoesCollideWithPlane(LayerMask targetLayers)
    {
        // IsTouchingLayers reports contacts from the last physics step, so the answer reflects
        // where the colliders were at that step. Any single collider, or any linked object, blocks
        // the whole move.
        foreach (Collider2D collider in planeChangeColliders)
        {
            if (collider.IsTouchingLayers(targetLayers))
            {
                return true;
            }
        }

        foreach (ObjectLogic childLogics in childObjectLogics)
        {
            if (childLogics.CheckDoesCollideWithPlane(targetLayers))
            {
                return true;
            }
        }

        return false;
    }

    // Enables or disables all colliders.
    public void SetCollision(bool doEnable, bool doSetRigidbodies, bool applyToChildObjects)
    {
        foreach (Collider2D collider in colliders)
        {
            collider.enabled = doEnable;
        }

        if (doSetRigidbodies)
        {
            foreach (Rigidbody2D rigidbody in rigidbodies)
            {
                // A rigidbody with simulated off takes itself and its attached colliders out of
                // the physics simulation.
                rigidbody.simulated = doEnable;
            }
        }

        if (applyToChildObjects)
        {
            foreach (ObjectLogic childLogics in childObjectLogics)
            {
                childLogics.SetCollision(doEnable, doSetRigidbodies, applyToChildObjects);
            }
        }
    }

    // Means a projectile or boss has hit the player, and cannot do more damage.
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (ceaseDamageOnCollision)
        {
            StartCoroutine(RemoveDamageOnCollision());
        }
    }

    // Stops the boss or projectile from doing damage.
    IEnumerator RemoveDamageOnCollision()
    {
        // Waiting for the end of the physics step lets other collision callbacks in this step
        // still see mayDoDamage as true before it is cleared.
        yield return new WaitForFixedUpdate();
        mayDoDamage = false;
        ceaseDamageOnCollision = false;
    }

    // Creates a delay until the object can do damage.
    public IEnumerator StartMayDoDamageCooldown()
    {
        mayDoDamage = false;

        // When ceaseDamageOnCollision is set, nothing is yielded and mayDoDamage is restored
        // before the call returns.
        if (!ceaseDamageOnCollision)
        {
            // Projectiles wait minDamageCooldown (0.05 s), and all other types wait
            // fullDamageCooldown (0.8 s).
            if (useFullDamageCooldown)
            {
                yield return new WaitForSeconds(fullDamageCooldown);
            }

            else
            {
                yield return new WaitForSeconds(minDamageCooldown);
            }
        }

        mayDoDamage = true;
    }

    // Allows to play or pause particle systems.
    public void PlayPauseParticleSystems(bool doPlay, bool applyToChildObjects)
    {
        foreach (PlaneChangeInfo.ParticleSystemPlaneChangeInfo particleSystemInfo in particleSystems)
        {
            if (doPlay == false)
            {
                // Pause freezes live particles in place, and Play resumes them.
                particleSystemInfo.particleSystem.Pause();
            }

            else
            {
                particleSystemInfo.particleSystem.Play();
            }
        }

        if (applyToChildObjects)
        {
            foreach (ObjectLogic childObjectLogic in childObjectLogics)
            {
                childObjectLogic.PlayPauseParticleSystems(doPlay, applyToChildObjects);
            }
        }
    }

    // Enumeration of possible ObjectType's States
    public enum ObjectType
    {
        /// <summary>
        /// Member names double as child object names under each plane in SetParentEmpty, so
        /// renaming one requires renaming those objects.
        /// </summary>
        None,               // Undefined.
        BackgroundScenery,  // All objects spanwed as scenery of the background sky, colours of these object will not change because of player lampstance.
        Character,          // Player, allies and enemies that is have a healthbar and can deal damage.
        Effect,             // Ephemeral objects that or not clickable.
        Ground,             // The surface of a plane, characters and moveables can walk on these objects and are affected by gravity.
        Item,               // Clclable objects that a character's inventory can pick up.
        Moveable,           // Objects that can be moved by throwing using the c and v buttons, can be used as obstacles.
        Projectile,         // Ranged weapon bullets or close range weapon attacks that deal damage.
        Scenery             // Cannot be collided with, but are only on the plane's foreground.
    }

    // Enumeration of possible ObjectTypeSpecification's States
    public enum ObjectTypeSpecification
    {
        /// <summary>
        /// Member names double as child object names under each type in SetParentEmpty, so renaming
        /// one requires renaming those objects.
        /// </summary>
        None,               // Undefined.
        Blood,              // Particle systems of blood that serve an visual effect, or act as sprayed blood.
        Consumable,         // Items that can be consumed for stat changes.
        Hat,                // Clickable items and moveable items that can be equipped as head wear.
        Mask,
        WeaponClose,        // Clickable items and moveable items that can be equipped as items used for combat that stays close to the player, such as a knife.
        WeaponFuse,         // Clickable items and moveable items that can be equipped as items used for combat that has a signal inbetween shots.
        WeaponRange,        // Clickable items and moveable items that can be equipped as items used for combat that can shoot rapidly.
        GroundAdjusted,     // Usually used for props that need to appear grounded, because they have extra space below their pivot on the x axis.
        UprightCenter,      // Usually used for tall scenery that needs to stand up straight, does not care whether it's pivot is on the left or right side.
        UprightEdge
    }

    // Enumeration of possible FlipDirection's States
    public enum FlipDirection
    {
        /// <summary>
        /// None means SetupRandomization takes no random draw and leaves the scale alone.
        /// </summary>
        None,
        X,
        Y
    }
}
