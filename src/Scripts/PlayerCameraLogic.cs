using System.Collections;

using UnityEngine;



/// <summary>
/// Follows a player with its camera and moves the camera's part of the screen between layouts.
/// </summary>
[RequireComponent(typeof(Camera))]
public class PlayerCameraLogic : MonoBehaviour
{
	/// <summary>
	/// Offset over the player so the floor is in the bottom part of the screen.
	/// </summary>
	static Vector3 fullscreenOffset = new Vector3(0f, 4f, -6f);
	/// <summary>
	/// Smaller offset used while the screen is split, so the player is not reached off screen.
	/// </summary>
	static Vector3 splitscreenOffset = new Vector3(0f, 2.5f, -4.5f);
	/// <summary>
	/// How much of the way to the player the camera follows each second.
	/// </summary>
	static float followSpeed = 5f;

	/// <summary>
	/// The camera that displays the player.
	/// </summary>
	Camera thisCamera;

	/// <summary>
	/// The player this camera follows.
	/// </summary>
	public Transform player
	{
		private get;
		set;
	}

	/// <summary>
	/// Whether the camera uses the smaller offset of split screen.
	/// </summary>
	public bool useSplitscreenPosition
	{
		private get;
		set;
	}

	/// <summary>
	/// The part of the screen the camera displays on before the next layout change.
	/// </summary>
	public Rect currentScreenRect
	{
		private get;
		set;
	}

	/// <summary>
	/// The part of the screen the camera displays on after the next layout change.
	/// </summary>
	public Rect targetScreenRect
	{
		private get;
		set;
	}

	/// <summary>
	/// Called when set to active.
	/// </summary>
	void Awake()
	{
		thisCamera = GetComponent<Camera>();
	}

	/// <summary>
	/// Called after all updates of a frame.
	/// </summary>
	void LateUpdate()
	{
		if (player != null)
		{
			transform.position = Vector3.Lerp(transform.position, GetPlayerViewPosition(), followSpeed * Time.deltaTime);
		}
	}

	/// <summary>
	/// Moves the camera to its position over the player at once.
	/// </summary>
	public void TeleportToPlayer()
	{
		transform.position = GetPlayerViewPosition();
	}

	/// <summary>
	/// Takes the background colour of a theme.
	/// </summary>
	public void ChangeBackgroundColour(int themeIndex)
	{
		thisCamera.backgroundColor = WorldGeneration.instance.themeBackgroundColours[themeIndex];
	}

	/// <summary>
	/// Moves the displayed part of the screen from the current to the target rect over the duration.
	/// </summary>
	public IEnumerator ChangeDisplayRect(float duration)
	{
		float progress = 0.0f;
		while (progress < 1.0f)
		{
			thisCamera.rect = new Rect(
				Mathf.Lerp(currentScreenRect.x, targetScreenRect.x, progress),
				Mathf.Lerp(currentScreenRect.y, targetScreenRect.y, progress),
				Mathf.Lerp(currentScreenRect.width, targetScreenRect.width, progress),
				Mathf.Lerp(currentScreenRect.height, targetScreenRect.height, progress));

			progress += Time.deltaTime / duration;
			yield return null;
		}

		thisCamera.rect = targetScreenRect;
		currentScreenRect = targetScreenRect;
	}

	/// <summary>
	/// The position the camera has over the player with the current offset.
	/// </summary>
	Vector3 GetPlayerViewPosition()
	{
		if (useSplitscreenPosition)
		{
			return player.position + splitscreenOffset;
		}

		return player.position + fullscreenOffset;
	}
}
