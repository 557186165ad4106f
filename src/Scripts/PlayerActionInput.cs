using System.Collections;
using System.Collections.Generic;

using UnityEngine;



/// <summary>
/// Parses players input and makes related character move.
/// </summary>
[RequireComponent(typeof(CharacterLogic))]
public class PlayerActionInput : MonoBehaviour
{
	/// <summary>
	/// The deadZone the left joystick has to be above to trigger a jump.
	/// </summary>
	static float deadZoneVericalInput = 0.8f;
	/// <summary>
	/// The delay after death when the player may respawn.
	/// </summary>
	static float respawnDelay = 4.0f;

	/// <summary>
	/// The character logic that the player controlls.
	/// </summary>
	CharacterLogic characterLogic;
	/// <summary>
	/// The objecLogic created from the objectInfo json.
	/// </summary>
	ObjectLogic objectLogic;

	/// <summary>
	/// Sets armOrigin's transform component to the used object.
	/// </summary>
	[SerializeField]
	Transform armOrigin = null;

	// input flags
	float lastHorizontalInput;
	/// <summary>
	/// Only ever -1, 0 or 1 after the dead-zone check.
	/// </summary>
	int lastVerticalInput;
	bool lastJumpInput;
	bool lastHoldInput;
	bool lastItemActionInput;
	Vector2 lastPointInput;
	bool mayRespawn;

	/// <summary>
	/// The player's index in the GameLogic player list.
	/// </summary>
	public int thisPlayerIndex
	{
		// Stays -1 until assigned; on respawn it is passed to AddPlayer.
		private get;
		set;
	} = -1;

	/// <summary>
	/// Whether the player is alive.
	/// </summary>
	public bool isAlive
	{
		private get;
		set;
	} = true;

	/// <summary>
	/// Whether the player is currently using controller input and needs specific point input.
	/// </summary>
	public bool isUsingController
	{
		private get;
		set;
	}

	/// <summary>
	/// The player's camera.
	/// </summary>
	public Camera playerCamera
	{
		private get;
		set;
	}

	// controller input names

	public string verticalInputName
	{
		private get;
		set;
	}
	public string horizontalInputName
	{
		private get;
		set;
	}
	public string verticalPointInputName
	{
		private get;
		set;
	}
	public string horizontalPointInputName
	{
		private get;
		set;
	}
	public string jumpInputName
	{
		private get;
		set;
	}
	public string holdInputName
	{
		private get;
		set;
	}
	public string itemActionInputName
	{
		private get;
		set;
	}
	public string switchInventoryInputName
	{
		private get;
		set;
	}
	public string hotbarScrollLeftInputName
	{
		private get;
		set;
	}
	public string hotbarScrollRightInputName
	{
		private get;
		set;
	}
	public string inventoryVerticalPointInputName
	{
		private get;
		set;
	}
	public string inventoryHorizontalPointInputName
	{
		private get;
		set;
	}
	public string inventoryItemSelectInputName
	{
		private get;
		set;
	}
	public string inventoryItemActionInputName
	{
		private get;
		set;
	}

	/// <summary>
	/// Called when set to active.
	/// </summary>
	void Awake()
	{
		characterLogic = GetComponent<CharacterLogic>();
		objectLogic = GetComponent<ObjectLogic>();

		if (armOrigin == null)
		{
			Debug.Log("<color=#FFAA00FF>Transform armOrigin was not set up.</color>");
		}
	}

	/// <summary>
	/// Called on a frame.
	/// </summary>
	void Update()
	{
		// Update latches input into the last* fields and FixedUpdate consumes and clears them.
		// Presses seen in frames between two physics steps are therefore not lost.
		if (isAlive == true)
		{
			CheckHorizontalInput();
			CheckVerticalInput();
			CheckJumpInput();

			if (isUsingController)
			{
				CheckStickPointInput();
			}
			else
			{
				CheckMousePointInput();
			}

			CheckItemActionInput();
			CheckHoldInput();
		}
		else
		{
			if (mayRespawn)
			{
				CheckRespawnInput();
			}
		}
	}

	/// <summary>
	/// Called on a fixTick.
	/// </summary>
	void FixedUpdate()
	{
		if (isAlive == true)
		{
			if (lastHorizontalInput != 0.0f)
			{
				characterLogic.HorizontalMove(lastHorizontalInput);

				characterLogic.AnimateLegs(lastHorizontalInput);

				lastHorizontalInput = 0.0f;
			}
			else
			{
				// The null checks keep a second reset coroutine from starting while one is already
				// running.
				if (characterLogic.resetWalkcycleSoftCoroutine == null)
				{
					characterLogic.resetWalkcycleSoftCoroutine = characterLogic.StartCoroutine(characterLogic.ResetWalkcycleSoft());
				}
				if (characterLogic.resetWalkcycleHardCoroutine == null)
				{
					characterLogic.resetWalkcycleHardCoroutine = characterLogic.StartCoroutine(characterLogic.ResetWalkcycleHard());
				}
			}

			if (lastVerticalInput != 0)
			{
				characterLogic.VerticalMove(lastVerticalInput);
				lastVerticalInput = 0;
			}

			if (lastJumpInput == true)
			{
				characterLogic.Jump();
				lastJumpInput = false;
			}

			// A zero vector means no direction was given, so the arm keeps its previous direction.
			if (lastPointInput != Vector2.zero)
			{
				characterLogic.armDirection = lastPointInput;
			}

			if (lastHoldInput == true)
			{
				characterLogic.SwitchItem();
				lastHoldInput = false;
			}

			if (lastItemActionInput == true)
			{
				characterLogic.TriggerHeldItemAction();
				lastItemActionInput = false;
			}
		}
	}

	/// <summary>
	/// Checks and sets the players horizontal movement input.
	/// </summary>
	void CheckHorizontalInput()
	{
		float tempHorizontalInput = Input.GetAxis(horizontalInputName);
		// Zero is ignored so a frame without input cannot overwrite a value FixedUpdate has not
		// yet consumed; FixedUpdate resets it to 0.
		if (tempHorizontalInput != 0)
		{
			lastHorizontalInput = tempHorizontalInput;
		}
	}

	/// <summary>
	/// Checks and sets the players vertical movement input.
	/// </summary>
	void CheckVerticalInput()
	{
		float tempVerticalInput = Input.GetAxis(verticalInputName);
		// Only stick values beyond ±0.8 count. For example, 0.5 gives no vertical move.
		if (tempVerticalInput > deadZoneVericalInput)
		{
			lastVerticalInput = 1;
		}
		else if (tempVerticalInput < -deadZoneVericalInput)
		{
			lastVerticalInput = -1;
		}
	}

	/// <summary>
	/// Checks and sets the players point input when using a mouse.
	/// </summary>
	void CheckMousePointInput()
	{
		// With a zero-sized viewport the previous point input is kept.
		if (playerCamera.rect.width > 0 && playerCamera.rect.height > 0)
		{
			// get the depth of the characters current layer
			float characterPlaneDepth = objectLogic.currentPlaneIndex * WorldGeneration.planeDistance;
			Vector3 cameraRelativeMousePosition = Input.mousePosition;
			//...get a ray from the mouse position through the plane where the character is
			Ray mouseRay = playerCamera.ScreenPointToRay(cameraRelativeMousePosition);
			// The plane faces +z at the character's depth, e.g. plane index 2 gives z = 2 ×
			// planeDistance.
			Plane objectPlane = new Plane(Vector3.forward, new Vector3(0, 0, characterPlaneDepth));
			objectPlane.Raycast(mouseRay, out float enter);
			Vector3 planeHit = mouseRay.GetPoint(enter);

			// calcualte vector from the character to the mousPos
			lastPointInput = new Vector2(planeHit.x - armOrigin.position.x, planeHit.y - armOrigin.position.y).normalized;
		}
	}

	/// <summary>
	/// Checks and sets the players point input when using a controller.
	/// </summary>
	void CheckStickPointInput()
	{
		// get raw input to check if input is being given before normalizing
		float yPointInputAxis = Input.GetAxis(verticalPointInputName);
		float xPointInputAxis = Input.GetAxis(horizontalPointInputName);

		// get normalized point input if input is being given
		if (yPointInputAxis != 0.0f || xPointInputAxis != 0.0f)
			lastPointInput = new Vector2(Input.GetAxis(horizontalPointInputName), Input.GetAxis(verticalPointInputName)).normalized;
	}

	/// <summary>
	/// Checks and sets the players jump input.
	/// </summary>
	void CheckJumpInput()
	{
		if (Input.GetButtonDown(jumpInputName) == true)
		{
			lastJumpInput = true;
		}
	}

	/// <summary>
	/// Checks and sets the players hold input.
	/// </summary>
	void CheckHoldInput()
	{
		if (Input.GetButtonDown(holdInputName) == true)
		{
			lastHoldInput = true;
		}
	}

	/// <summary>
	/// Checks and sets the players item action input.
	/// </summary>
	void CheckItemActionInput()
	{
		// GetButton rather than GetButtonDown, so the action repeats on every physics step while
		// the button is held.
		if (Input.GetButton(itemActionInputName) == true)
		{
			lastItemActionInput = true;
		}
	}

	/// <summary>
	/// Checks and sets the players respawn input.
	/// </summary>
	void CheckRespawnInput()
	{
		if (Input.GetButtonDown(jumpInputName))
		{
			GameLogic.instance.AddPlayer(thisPlayerIndex, objectLogic.skinColour, true);
			//-- disables ActionInput class and only reenables it once a new player has been created to avoid input and player data overflow
			enabled = false;

			mayRespawn = false;
		}
	}

	/// <summary>
	/// Starts a respawn delay after a player's death.
	/// </summary>
	public IEnumerator StartRespawnDelay()
	{
		// wait respawnDelay seconds giving the player time to realign after getting hit
		mayRespawn = false;
		// Respawn becomes possible only respawnDelay (4) seconds after this coroutine is started.
		yield return new WaitForSeconds(respawnDelay);
		mayRespawn = true;
	}
}
