using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class offering global game data and access within a singleton-instance to be referenced from anywhere via GameLogic.instance.
/// </summary>
public class GameLogic : MonoBehaviour
{
    /// <summary>
    /// Stores how many SortingLayers are available per plane.
    /// </summary>
    public static int sortingLayersPerPlane { get; private set; } = 8;
    
    /// <summary>
    /// Stores how many of the total SortingLayers are reserved for other uses.
    /// </summary>
    static int prePlaneSortingLayersAmount = 1; //There's one value that's always in the Layers array but not set as one to use for foreground.
    
    /// <summary>
    /// Stores how many of the used SortingLayers are reserved for other uses.
    /// </summary>
    public static int prePlaneLayersAmount { get; private set; } = 8; //Owing to this value, the first 8 layers of any plane are other objects than players and enemies while the rest is player and enemies whose walls paint on these earlier layers.
    
    /// <summary>
    /// Stores the preferred SortingLayer for standard objects like weapons
    /// </summary>
    public static int standardObjectSortingLayerPosition { get; private set; } = 2; //MainCharacterBody is at 4, so 2 is the same for arms.
    
    /// <summary>
    /// Stores the preferred SortingLayer for standard leftover blood such as rooted decals and drips
    /// </summary>
    public static int standardBloodSortingLayerPosition { get; private set; } = 0; //MainCharacterBody is at 4. 0 is the normal plane standard, 1 is for terrain decor and other objects which use prePlaneLayers, so floating leftover blood would be hovering objects which as of now don't exist, and 2 is where the limbs of the top most body is - Don't use these!
    
    /// <summary>
    /// Maximum amount of allowed player characters, applies to both menu and startup, so it's not changeable on startups/for steam.
    /// </summary>
    static int maxPlayerAmount = 4;
    
    /// <summary>
    /// Duration of the transition that switches camera layout when adding another player.
    /// </summary>
    static float cameraRectTransitionDuration = 0.4f;
    
    /// <summary>
    /// Y-Offset of the camera over the intended location so the floor is in the bottom part of the screen.
    /// </summary>
    static float defaultCameraYOffset = 4f;
    
    /// <summary>
    /// Z-Offset of the camera over the terrain to display it correctly
    /// </summary>
    static float defaultCameraZOffset = -6f;
    
    /// <summary>
    /// Logarithm for how much brightnes the colour loses on planes further up. For alpha colours, this only affects the RGB colours while the alpha value alone stays the same since objects rendered further up cover objects rendered further down completely.
    /// </summary>
    public static float planeBrightnessLossFraction = 0.1f;
    
    /// <summary>
    /// Prefab used for player creation.
    /// </summary>
    GameObject standardPlayerPrefab;

    /// <summary>
    /// Prefab used for the initial weapon given to each player.
    /// </summary>
    GameObject startingItemPrefab;
    
    /// <summary>
    /// Prefab for the default camera that's always the same.
    /// </summary>
    GameObject defaultCameraPrefab;
    
    /// <summary>
    /// Prefab for the player cameras that offset view.
    /// </summary>
    GameObject playerCameraPrefab;
    
    /// <summary>
    /// Path to prefab used for player creation.
    /// </summary>
    static string standardPlayerPrefabPath = "Prefabs/Character/Character_Human_Player";

    /// <summary>
    /// Path to prefab used for the initial weapon given to each player.
    /// </summary>
    static string startingItemPrefabPath = "Prefabs/Item/WeaponClose/BeginnersStick/BeginnersSTick_00_00";
    
    /// <summary>
    /// Path to prefab for the default camera that's always the same.
    /// </summary>
    static string defaultCameraPrefabPath = "Prefabs/Cameras/DefaultCamera";
    
    /// <summary>
    /// Path to prefab for the player cameras that offset view.
    /// </summary>
    static string playerCameraPrefabPath = "Prefabs/Cameras/PlayerCamera";


    /// <summary>
    /// If true, player camera views will all be equally size until four player cameras are active.
    /// </summary>
    [SerializeField] bool alwaysGiveCamerasSameSize;

    /// <summary>
    /// Script reference for the singleton-instance that's accessible from everywhere.
    /// </summary>
    public static GameLogic instance { get; private set; }

    /// <summary>
    /// Field for the names of the unity sorting layers.
    /// </summary>
    public SortingLayer[] sortingLayers { get; private set; }
    
    /// <summary>
    /// Array for references to the available player instances.
    /// </summary>
    public GameObject[] players { get; private set; }
    
    /// <summary>
    /// Array of player cameras that follow and display the player gameobjects.
    /// </summary>
    public PlayerCameraLogic[] playerCameras { get; private set; }
    
    /// <summary>
    /// Static camera used for initial world generation.
    /// </summary>
    [HideInInspector] Camera defaultCamera;

    /// <summary>
    /// Stores how many players have been seated in the game
    /// </summary>
    [HideInInspector] int currentPlayerAmount;

    /// <summary>
    /// Setter in case world was generated already
    /// </summary>
    public bool wasWorldGenerated { private get; set; }

    /// <summary>
    /// Enum for options of supported controllers so the correct input can be used on startup
    /// </summary>
    enum InputDevices
    {
        MouseKeyboard,
        Dualshock4,
        Xbox360
    }

    /// <summary>
    /// Tells what input device each player uses starting at index 0
    /// </summary>
    InputDevices[] playerInputDevices;

    /// <summary>
    /// Stores what input number core each player has
    /// </summary>
    int[] playerInputDeviceNumbers;

    /// <summary>
    /// Stores starting positions for controllers that haven't been hooked to a player during the seating process
    /// </summary>
    List<int> FreeControllerPositions;

    /// <summary>
    /// Stores if the keyboard has been used to add a player yet
    /// </summary>
    bool isKeyboardUsed;

    /// <summary>
    /// Stores if players are currently allowed to be added at all
    /// </summary>
    bool doAllowAddingPlayers;

    /// <summary>
    /// Story how long escape is kept pressed to close the game
    /// </summary>
    float escapePressTime;
    
    
    /// <summary>
    /// Executed logic before anything else, used for getting the instace reference before anything can access it.
    /// </summary>
    void Awake()
    {
        //If instance has not been set yet, use this script instance as it;
        if (instance == null)
        {
            // The first instance wins. Later ones log a message and destroy their GameObject.
            instance = this;
        }
        //If another static instance of this singleton logic already exists (so not null), destroy this instance.
        else
        {
            Debug.Log("<color=#FFAA00FF>" + "Singleton \"GameLogic\" was instantiated multiple times." + "</color>");
            Destroy(gameObject);
        }
        
        //initialize player reference array on awake to get max player amount.
        players = new GameObject[maxPlayerAmount];
        // All per-player arrays are indexed by player index, from 0 to maxPlayerAmount - 1.
        playerCameras = new PlayerCameraLogic[maxPlayerAmount];

        playerInputDevices = new InputDevices[maxPlayerAmount];
        playerInputDeviceNumbers = new int[maxPlayerAmount];

        // This reads WorldGeneration.maxPlaneAmount, so that static value has to be final by this
        // point.
        GetPlaneSortingLayers();
        
        FreeControllerPositions = new List<int>();
        for (int i = 0; i < maxPlayerAmount; i++)
        {
            // Controller numbers are 1-based, from 1 to maxPlayerAmount, to match the
            // "Controller0N_" input names. TestPlayerInput takes away 1 when indexing joystick
            // names.
            FreeControllerPositions.Add(i + 1);
        }
        
        GetPrefabs();
    }

    /// <summary>
    /// Creates the default camera and starts the world generation
    /// </summary>
    void Start()
    {
        defaultCamera = Instantiate(defaultCameraPrefab, new Vector3(WorldGeneration.generationStartPointX, WorldGeneration.generationStartPointY + defaultCameraYOffset, defaultCameraZOffset), Quaternion.identity).GetComponent<Camera>();
        // A culling mask of 0 renders no layers until OnWorldGenerationFinish sets it to -1, which
        // means all layers.
        defaultCamera.cullingMask = 0;
        
        //start world generation
        WorldGeneration.instance.Generate();
    }

    /// <summary>
    /// Logic for running GameLogic logic
    /// </summary>
    void Update()
    {
        //If a player could be added, run the add player detection
        if (doAllowAddingPlayers && currentPlayerAmount < maxPlayerAmount)
        {
            // Adding stops at maxPlayerAmount, so the player arrays are never indexed past their
            // length.
            TestPlayerInput();
        }

        //Close game when pressing escape for two seconds
        if (Input.GetKey(KeyCode.Escape))
        {
            escapePressTime += Time.deltaTime;
        }
        else
        {
            escapePressTime = 0f;
        }

        // Escape has to be held without a break for more than 2 seconds, because any frame without
        // it resets the timer. The reset after quitting stops repeated quit calls and logs on
        // later frames.
        if (escapePressTime > 2f)
        {
            Application.Quit();
            Debug.Log("Quitting game.");
            escapePressTime = 0f;
        }
    }
    
    /// <summary>
    /// Stores the names of all layers used for planes and the colours the sprites have.
    /// </summary>
    void GetPlaneSortingLayers()
    {
        SortingLayer[] tempSortingLayers = SortingLayer.layers;

        // For example, a maxPlaneAmount of 2 gives 8 * 3 = 24 used layers.
        int usedLayersAmount = sortingLayersPerPlane * (WorldGeneration.maxPlaneAmount + 1); //0 is a plane as well as all planes higher and lower
        sortingLayers = new SortingLayer[usedLayersAmount];
        
        //Better design would require for this to first check if any layers apart from layer 0 were added instead of assuming that there are e.g. the first 10 layers reserved/not in use.
        for (int i = 1; i <= usedLayersAmount; i++)
        {
            // The order is reversed and the first source entries are skipped. With 24 layers,
            // sortingLayers[23] = layers[2] and sortingLayers[0] = layers[25]. SortingLayer.layers
            // must hold at least usedLayersAmount + 2 entries, or this indexing throws.
            sortingLayers[usedLayersAmount - i] = tempSortingLayers[prePlaneSortingLayersAmount + i];
        }
    }

    /// <summary>
    /// Gets needed prefabs from resources folder and stores them in their respective containers
    /// </summary>
    void GetPrefabs()
    {
        // Each prefab is loaded only while its field is null. If the path is wrong, the field
        // stays null and later Instantiate calls fail.
        if (defaultCameraPrefab == null)
        {
            defaultCameraPrefab = (GameObject)Resources.Load(defaultCameraPrefabPath);
        }
        
        if (playerCameraPrefab == null)
        {
            playerCameraPrefab = (GameObject)Resources.Load(playerCameraPrefabPath);
        }

        if (startingItemPrefab == null)
        {
            startingItemPrefab = (GameObject)Resources.Load(startingItemPrefabPath);
        }
        
        if (standardPlayerPrefab == null)
        {
            standardPlayerPrefab = (GameObject)Resources.Load(standardPlayerPrefabPath);
        }
    }

    /// <summary>
    /// Sets camera to terrain default camera after generation, resets target camera to terrain default camera after new camera layout has been loaded
    /// </summary>
    public void OnWorldGenerationFinish()
    {
        // Adding players only becomes possible after generation, because spawning needs
        // groundSectionInformation.
        doAllowAddingPlayers = true;
        defaultCamera.transform.parent = WorldGeneration.instance.globalEmpty.transform;

        //Put camera above the grey spawning ground in the middle in case no player covers it yet
        int spawningGroundPosition = (int)(WorldGeneration.instance.groundSectionInformation[0][1][1].Count * 0.5f);
        defaultCamera.transform.position = new Vector3(WorldGeneration.instance.groundSectionInformation[0][1][1][spawningGroundPosition].startPoint.x, WorldGeneration.instance.groundSectionInformation[0][1][1][spawningGroundPosition].startPoint.y + defaultCameraYOffset, defaultCameraZOffset);
        defaultCamera.cullingMask = -1;
        defaultCamera.backgroundColor = WorldGeneration.instance.themeBackgroundColours[0];
    }

    /// <summary>
    /// Tests what controller/keyboard buttons are pressed and starts corresponding player addition with the right input mapping
    /// </summary>
    void TestPlayerInput()
    {
        // i is a controller number from 1 to 4. Joystick names are 0-based, hence i - 1.
        foreach(int i in FreeControllerPositions)
        {
            //FrontDown usually being A and Cross
            if (Input.GetButton("Controller0" + i + "_DualShock4_ButtonFrontDown") || Input.GetButton("Controller0" + i + "_Xbox360_ButtonFrontDown"))
            {
                //Check for controller type, as of now just based on exact names, but this just means whether to add deadzones here or not, hard to tell how this behaves in OSx/Linux // XInput should be same for all three on Xbox 360 controller and the model of DualShock 4 the dev uses
                switch (Input.GetJoystickNames()[i - 1])
                {
                    case "Controller (XBOX 360 For Windows)":
                        // Each branch returns straight after removing from
                        // FreeControllerPositions. The foreach is never continued over the changed
                        // list, and at most one player is added per frame.
                        FreeControllerPositions.Remove(i);
                        playerInputDevices[currentPlayerAmount] = InputDevices.Xbox360;
                        playerInputDeviceNumbers[currentPlayerAmount] = i;
                        AddPlayer(currentPlayerAmount, Color.HSVToRGB(UnityEngine.Random.Range(0f, 1f), 1, 1), false);
                        return;
                    case "Wireless Controller":
                        FreeControllerPositions.Remove(i);
                        playerInputDevices[currentPlayerAmount] = InputDevices.Dualshock4;
                        playerInputDeviceNumbers[currentPlayerAmount] = i;
                        AddPlayer(currentPlayerAmount, Color.HSVToRGB(UnityEngine.Random.Range(0f, 1f), 1, 1), false);
                        return;
                    default:
                        // An unrecognised controller also ends the check for this frame, so
                        // controllers later in the list and the keyboard are not tested until the
                        // next frame.
                        Debug.Log("<color=#FFAA00FF>Unrecognized Controller.</color>");
                        return;
                }
            }
        }
        // The keyboard can seat only one player. It is checked only when no listed controller
        // pressed FrontDown this frame.
        if (!isKeyboardUsed && Input.GetButton("Keyboard_ButtonJump"))
        {
            isKeyboardUsed = true;
            playerInputDevices[currentPlayerAmount] = InputDevices.MouseKeyboard;
            // -1 marks the keyboard. The keyboard input names never use the device number.
            playerInputDeviceNumbers[currentPlayerAmount] = -1;
            AddPlayer(currentPlayerAmount, Color.HSVToRGB(UnityEngine.Random.Range(0f, 1f), 1, 1), false);
        }
    }

    /// <summary>
    /// Changes InputNames of given player depending on device number and type
    /// </summary>
    void SetupPlayerInput(PlayerActionInput playerActionInput, InputDevices device, int deviceNumber)
    {
        // deviceNumber is built into the axis and button names, so it has to match the number the
        // controller was seated with.
        switch (device)
        {
            case InputDevices.MouseKeyboard:
                playerActionInput.isUsingController = false;

                playerActionInput.verticalInputName = "Keyboard_AxisVertical";
                playerActionInput.horizontalInputName = "Keyboard_AxisHorizontal";

                playerActionInput.jumpInputName = "Keyboard_ButtonJump";
                playerActionInput.holdInputName = "Keyboard_ButtonHold";
                playerActionInput.itemActionInputName = "Keyboard_ButtonItemAction";

                playerActionInput.hotbarScrollLeftInputName = "Keyboard_ButtonHotbarScrollLeft";
                playerActionInput.hotbarScrollRightInputName = "Keyboard_ButtonHotbarScrollRight";

                playerActionInput.switchInventoryInputName = "Keyboard_ButtonSwitchInventory";
                playerActionInput.inventoryItemSelectInputName = "Keyboard_ButtonHold";
                playerActionInput.inventoryItemActionInputName = "Keyboard_ButtonItemAction";
                break;
            case InputDevices.Dualshock4:
                playerActionInput.isUsingController = true;

                playerActionInput.verticalInputName = "Controller0" + deviceNumber + "_DualShock4_AxisStickLeftVertical";
                playerActionInput.horizontalInputName = "Controller0" + deviceNumber + "_DualShock4_AxisStickLeftHorizontal";

                playerActionInput.verticalPointInputName = "Controller0" + deviceNumber + "_DualShock4_AxisStickRightVertical";
                playerActionInput.horizontalPointInputName = "Controller0" + deviceNumber + "_DualShock4_AxisStickRightHorizontal";

                playerActionInput.jumpInputName = "Controller0" + deviceNumber + "_DualShock4_ButtonFrontDown";
                playerActionInput.holdInputName = "Controller0" + deviceNumber + "_DualShock4_ButtonBackLeft";
                playerActionInput.itemActionInputName = "Controller0" + deviceNumber + "_DualShock4_ButtonBackRight";

                playerActionInput.hotbarScrollLeftInputName = "_DualShock4_AxisBackLeft";
                playerActionInput.hotbarScrollRightInputName = "_DualShock4_AxisBackRight";

                playerActionInput.switchInventoryInputName = "Controller0" + deviceNumber + "_DualShock4_ButtonFrontUp";
                playerActionInput.inventoryVerticalPointInputName = "Controller0" + deviceNumber + "_DualShock4_AxisStickRightVertical";
                playerActionInput.inventoryHorizontalPointInputName = "Controller0" + deviceNumber + "_DualShock4_AxisStickRightHorizontal";
                playerActionInput.inventoryItemSelectInputName = "Controller0" + deviceNumber + "_DualShock4_ButtonBackLeft";
                playerActionInput.inventoryItemActionInputName = "Controller0" + deviceNumber + "_DualShock4_ButtonBackRight";
                break;
            case InputDevices.Xbox360:
                playerActionInput.isUsingController = true;

                playerActionInput.verticalInputName = "Controller0" + deviceNumber + "_Xbox360_AxisStickLeftVertical";
                playerActionInput.horizontalInputName = "Controller0" + deviceNumber + "_Xbox360_AxisStickLeftHorizontal";

                playerActionInput.verticalPointInputName = "Controller0" + deviceNumber + "_Xbox360_AxisStickRightVertical";
                playerActionInput.horizontalPointInputName = "Controller0" + deviceNumber + "_Xbox360_AxisStickRightHorizontal";

                playerActionInput.jumpInputName = "Controller0" + deviceNumber + "_Xbox360_ButtonFrontDown";
                playerActionInput.holdInputName = "Controller0" + deviceNumber + "_Xbox360_ButtonBackLeft";
                playerActionInput.itemActionInputName = "Controller0" + deviceNumber + "_Xbox360_ButtonBackRight";

                playerActionInput.hotbarScrollLeftInputName = "_Xbox360_AxisBackLeft";
                playerActionInput.hotbarScrollRightInputName = "_Xbox360_AxisBackRight";

                playerActionInput.switchInventoryInputName = "Controller0" + deviceNumber + "_Xbox360_ButtonFrontUp";
                playerActionInput.inventoryVerticalPointInputName = "Controller0" + deviceNumber + "_Xbox360_AxisStickRightVertical";
                playerActionInput.inventoryHorizontalPointInputName = "Controller0" + deviceNumber + "_Xbox360_AxisStickRightHorizontal";
                playerActionInput.inventoryItemSelectInputName = "Controller0" + deviceNumber + "_Xbox360_ButtonBackLeft";
                playerActionInput.inventoryItemActionInputName = "Controller0" + deviceNumber + "_Xbox360_ButtonBackRight";
                break;
            default:
                Debug.Log("<color=#FFAA00FF>Invalid InputDevices entry!</color>");
                break;
        }
    }

    /// <summary>
    /// Adds a player character and camera at the empty indexed spot with the correct control layout and view rect.<br />
    /// If doRespawn is true, the index referenced player will be replaced and respawned at the same spawn point, reusing its camera.
    /// </summary>
    public void AddPlayer(int playerIndex, Color playerSkinColour, bool doRespawn)
    {
        // The new player is created at the origin. TeleportToSpawn moves it later, after its spawn
        // indices are set.
        GameObject playerObject = Instantiate(standardPlayerPrefab, Vector3.zero, Quaternion.identity);
        PlayerActionInput playerActionInput = playerObject.GetComponent<PlayerActionInput>();
        ObjectLogic playerObjectLogic = playerObject.GetComponent<ObjectLogic>();
        CharacterLogic character = playerObject.GetComponent<CharacterLogic>();

        // On respawn, players[playerIndex] must already hold the old player. Its spawn indices are
        // read before that slot is overwritten below.
        if (doRespawn) //Copy over the character data of before to not overwrite it yet
        {
            CharacterLogic oldCharacter = players[playerIndex].GetComponent<CharacterLogic>();
            character.spawnThemeIndex = oldCharacter.spawnThemeIndex;
            character.spawnBiomeIndex = oldCharacter.spawnBiomeIndex;
            character.spawnSubBiomeIndex = oldCharacter.spawnSubBiomeIndex;
            character.spawnGroundSectionIndex = oldCharacter.spawnGroundSectionIndex;
        }

        //store player object in player array
        players[playerIndex] = playerObject;
        // For example, index 2 gives the name "Player02".
        playerObject.name = "Player0" + playerIndex;

        //give index context to player action inputs
        playerActionInput.thisPlayerIndex = playerIndex;

        //Name player character
        character.isPlayer = playerIndex;

        //Test if player needs to be respawned
        if (doRespawn)
        {
            // A respawn reuses the existing camera, so the layout does not change and
            // currentPlayerAmount stays the same.
            playerCameras[playerIndex].player = playerObject.transform;
            playerActionInput.playerCamera = playerCameras[playerIndex].GetComponent<Camera>();
        }
        else
        {
            //Get starting theme index of player ahead of time to have camera colour
            if (currentPlayerAmount > 0)
            {
                int[] playerInstancePerTheme = new int[WorldGeneration.instance.themeAmount]; //How many player instances are in each of the themes
                for (int i = 0; i < currentPlayerAmount; i++)
                {
                    playerInstancePerTheme[players[i].GetComponent<ObjectLogic>().currentThemeIndex] += 1;
                }

                int mostPlayersThemeIndex = 0;
                int mostPlayersInTheme = 0;
                for (int i = 0; i < playerInstancePerTheme.Length; i++)
                {
                    // A strict > means that on a tie the lowest theme index wins.
                    if (playerInstancePerTheme[i] > mostPlayersInTheme)
                    {
                        mostPlayersInTheme = playerInstancePerTheme[i];
                        mostPlayersThemeIndex = i;
                    }
            
                }
            
                character.spawnThemeIndex = mostPlayersThemeIndex;
            }
            
            // This is incremented before AddPlayerCamera, which uses currentPlayerAmount - 1 as
            // the new camera's index and picks the layout from the new count.
            currentPlayerAmount += 1;
            
            AddPlayerCamera(playerObject.transform, playerActionInput, character.spawnThemeIndex);
            
            GameObject startingItem = Instantiate(startingItemPrefab, Vector3.zero, Quaternion.identity);
            //set randomised value before item enters scene and awake method of clothing
            startingItem.GetComponent<ObjectLogic>().SetupRandomization();
            //pick up starting item
            character.PickupItem(startingItem.transform);
            
            // This sets the default arm direction for a new player only. A respawned player gets
            // no starting item or arm direction here.
            character.armDirection = Vector2.right;
        }
        
        //Setup skin colour of player character
        playerObjectLogic.ColourSkin(playerSkinColour, true);

        // The player is unparented and teleported after the respawn branch, so both new and
        // respawned players get a spawn position.
        playerObjectLogic.SetParentEmpty();
        character.TeleportToSpawn();

        //Change Input mapping for the player instance depending on what kind of controller it has
        SetupPlayerInput(players[playerIndex].GetComponent<PlayerActionInput>(), playerInputDevices[playerIndex], playerInputDeviceNumbers[playerIndex]);
    }

    /// <summary>
    /// Adds a player camera and changes layout respectively
    /// </summary>
    void AddPlayerCamera(Transform playerTransform, PlayerActionInput playerActionInput, int initialThemeIndex)
    {
        GameObject playerCameraObject = Instantiate(playerCameraPrefab, new Vector3(-7988f, -7988f, defaultCameraZOffset), Quaternion.identity);
        PlayerCameraLogic playerCameraLogic = playerCameraObject.GetComponent<PlayerCameraLogic>();
        
        playerCameraLogic.player = playerTransform;
        playerCameraLogic.ChangeBackgroundColour(initialThemeIndex);
        playerCameraObject.name = "PlayerCamera0" + (currentPlayerAmount - 1); //-1 Because camera array index starts at 0
        // The camera is parented to the child named "PlayerCameras". If Find returns null, it ends
        // up at the scene root.
        playerCameraObject.transform.parent = WorldGeneration.instance.globalEmpty.transform.Find("PlayerCameras");

        //Setup camera for player actions
        playerActionInput.playerCamera = playerCameraObject.GetComponent<Camera>();

        //Add camera to player cameras container list for accessing it later
        playerCameras[currentPlayerAmount - 1] = playerCameraLogic;

        // The layout comes before the offset. Both read currentPlayerAmount, which already counts
        // the new player.
        ChangeCameraLayout();
        ChangeCameraOffset();
    }

    /// <summary>
    /// Sets rect values for targets of cameras based on the amount of active players.
    /// </summary>
    void ChangeCameraLayout()
    {
        // Rects are in viewport space as (x, y, width, height). A newly added camera starts with
        // zero size at an edge and grows to its target. Player 0 takes the top and player 1 the
        // bottom.
        switch (currentPlayerAmount)
        {
            case 1:
                //Setting current rect to same as target
                playerCameras[0].currentScreenRect = new Rect(0.5f, 0f, 0f, 1f);
                
                //Setting new camera position as target value
                playerCameras[0].targetScreenRect = new Rect(0f, 0f, 1f, 1f);
                break;
            case 2:
                playerCameras[0].targetScreenRect = new Rect(0f, 0.5f, 1f, 0.5f);

                // The second camera starts as a zero-size rect at the bottom centre.
                playerCameras[1].currentScreenRect = new Rect(0.5f, 0f, 0f, 0f);
                playerCameras[1].targetScreenRect = new Rect(0f, 0f, 1f, 0.5f);
                break;
            case 3:
                if (!alwaysGiveCamerasSameSize)
                {
                    playerCameras[0].targetScreenRect = new Rect(0f, 0.5f, 1f, 0.5f);
                }
                else
                {
                    // With the option set, player 0 is centred at half width, so all three views
                    // are 0.5 by 0.5.
                    playerCameras[0].targetScreenRect = new Rect(0.25f, 0.5f, 0.5f, 0.5f);
                }
                playerCameras[1].targetScreenRect = new Rect(0f, 0f, 0.5f, 0.5f);
                playerCameras[2].currentScreenRect = new Rect(1f, 0f, 0f, 0.5f);
                playerCameras[2].targetScreenRect = new Rect(0.5f, 0f, 0.5f, 0.5f);
                break;
            case 4:
                playerCameras[0].targetScreenRect = new Rect(0f, 0.5f, 0.5f, 0.5f);
                playerCameras[1].targetScreenRect = new Rect(0f, 0f, 0.5f, 0.5f);
                playerCameras[2].targetScreenRect = new Rect(0.5f, 0f, 0.5f, 0.5f);
                // The fourth camera grows in from the right edge into the top-right quadrant.
                // Player 0 shrinks to the top-left.
                playerCameras[3].currentScreenRect = new Rect(1f, 0.5f, 0f, 0.5f);
                playerCameras[3].targetScreenRect = new Rect(0.5f, 0.5f, 0.5f, 0.5f);
                break;
            default:
                Debug.Log("<color=#FFAA00FF>Invalid number of player cameras!</color>");
                break;
        }

        //Start animating camera rect changes from current value to desired value if not null
        foreach (PlayerCameraLogic camera in playerCameras)
        {
            if (camera != null)
            {
                // Every camera animates, not only the new one, because the existing views also
                // move to their new targets.
                camera.StartCoroutine(camera.ChangeDisplayRect(cameraRectTransitionDuration));
            }
        }

        // Adding is blocked for the whole transition. AfterCameraTransition waits the same
        // duration before allowing it again.
        doAllowAddingPlayers = false;
        StartCoroutine(AfterCameraTransition());
    }

    /// <summary>
    /// Last stuff that needs to been done after screen-rect transition of camera has happened to fix view angle and unlock input again.
    /// </summary>
    IEnumerator AfterCameraTransition()
    {
        yield return new WaitForSeconds(cameraRectTransitionDuration);
        
        doAllowAddingPlayers = true;
        // After the transition the player cameras fill the screen. The default camera then only
        // shows black and renders no layers.
        defaultCamera.backgroundColor = Color.black;
        defaultCamera.cullingMask = 0;
    }

    /// <summary>
    /// Changes offset for when cameras should not completely follow the target position to minimise reaching player character off screen.
    /// </summary>
    void ChangeCameraOffset()
    {
        // Only splitscreen, meaning two or more players, turns on the offset. A single player
        // turns it off.
        if (currentPlayerAmount > 1)
        {
            for (int i = 0; i < currentPlayerAmount; i++)
            {
                playerCameras[i].useSplitscreenPosition = true;
            }
        }
        else
        {
            for (int i = 0; i < currentPlayerAmount; i++)
            {
                playerCameras[i].useSplitscreenPosition = false;
            }
        }
    }
}
