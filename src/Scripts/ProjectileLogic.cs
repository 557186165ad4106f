using System.Collections;
using System.Collections.Generic;

using UnityEngine;



/// <summary>
/// Contains specific functionality for ObjectLogic giving it behaviour as a projectile.
/// </summary>
public class ProjectileLogic : MonoBehaviour
{
	/// <summary>
	/// The fade out time in seconds.
	/// </summary>
	static float fadeOutTime = 4.0f;

	/// <summary>
	/// The objectLogic created from the objectInfo json.
	/// </summary>
	ObjectLogic objectLogic;

	[SerializeField]
	TrailRenderer thisTrailRenderer = null;


	/// <summary>
	/// The objectLogic created that belongs to the parent of this one.
	/// </summary>
	ObjectLogic stuckParentObjectLogic;
	/// <summary>
	/// A reference list that holds the objectLogics that in this frame are temporarily ignored.
	/// </summary>
	List<GameObject> tempIgnoredColliders;

	/// <summary>
	/// The cooldown time until this object is reused.
	/// </summary>
	public float trailDissapearTime
	{
		private get;
		set;
	} = -1.0f;

	/// <summary>
	/// The maximum travel time a forcedMove object may travel before the isKinematic flag is forced.
	/// </summary>
	public float maxTravelTime
	{
		private get;
		set;
	} = -1.0f;

	/// <summary>
	/// The queue this projectile is in.
	/// </summary>
	public Queue<GameObject> projectileTypeQueue
	{
		private get;
		set;
	}

	/// <summary>
	/// The coroutine that manages this objet's maximum travel time.
	/// </summary>
	public Coroutine maxTravelTimeCoroutine
	{
		private get;
		set;
	}


	/// <summary>
	/// Whether this sticks on impact.
	/// </summary>
	[SerializeField]
	bool doStickOnHit = true;
	/// <summary>
	/// Whether this projectile dissapears on impact.
	/// </summary>
	[SerializeField]
	bool doFadeOut = true;
	/// <summary>
	/// Time after impact where projectile fades out and dissapears.
	/// </summary>
	[SerializeField]
	float disappearDelay = -1.0f;

	/// <summary>
	/// The emissionObject that is currently sepcified before it gets destroyed.
	/// </summary>
	public GameObject emissionObject
	{
		private get;
		set;
	}

	/// <summary>
	/// The last set sorting order of this projectile.
	/// </summary>
	[HideInInspector]
	public short lastSetSortingOrder;

	/// <summary>
	/// Whether this projectile has hit anything.
	/// </summary>
	bool didHit;
	/// <summary>
	/// Progress counter between current and new colour.
	/// </summary>
	float colourChangeProgress;
	/// <summary>
	/// The last position the rigidbody was in before collision.
	/// </summary>
	Vector3[] lastPositions;
	/// <summary>
	/// The last velocity the rigidbody was in before collision.
	/// </summary>
	Vector3[] lastVelocities;
	/// <summary>
	/// The last rotation the rigidbody was in before collision.
	/// </summary>
	Quaternion[] lastRotations;
	/// <summary>
	/// The last angular velocity the rigidbody was in before collision.
	/// </summary>
	float[] lastAngularVelocities;

	/// <summary>
	/// Called when set to active.
	/// </summary>
	void Awake()
	{
		objectLogic = GetComponent<ObjectLogic>();
		tempIgnoredColliders = new List<GameObject>();

		// The arrays share indices with objectLogic.rigidbodies, so the rigidbody count must not
		// change after Awake.
		lastPositions = new Vector3[objectLogic.rigidbodies.Count];
		lastVelocities = new Vector3[objectLogic.rigidbodies.Count];
		lastRotations = new Quaternion[objectLogic.rigidbodies.Count];
		lastAngularVelocities = new float[objectLogic.rigidbodies.Count];
	}

	/// <summary>
	/// Called on a fixTick.
	/// </summary>
	void FixedUpdate()
	{
		// if hasn't yet collided, can normally move
		if (didHit == false)
		{
			// storing point where projectile currently is pointing to
			Vector2 velocity = objectLogic.rigidbodies[0].velocity;
			// The heading comes from the first rigidbody only, e.g. velocity (0, 1) gives 90
			// degrees.
			float rotationAngle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
			
			// rotation of the projectile so it's pointing at it's current direction axis
			transform.rotation = Quaternion.AngleAxis(rotationAngle, Vector3.forward);

			// truely move freely
			for (int i = 0; i < objectLogic.rigidbodies.Count; i++)
			{
				// This snapshot of every rigidbody is what a collision with a non-interacting
				// object rolls back to.
				lastPositions[i] = objectLogic.rigidbodies[i].transform.position;
				lastVelocities[i] = objectLogic.rigidbodies[i].velocity;
				lastRotations[i] = objectLogic.rigidbodies[i].transform.rotation;
				lastAngularVelocities[i] = objectLogic.rigidbodies[i].angularVelocity;
			}
		}
	}


	/// <summary>
	/// Called on collision.
	/// </summary>
	void OnCollisionEnter2D(Collision2D collision)
	{
		if (didHit == false)
		{
			// if hitobject can be interacted with, handle the hit and stop all movement
			ObjectLogic foreignObjectLogic = collision.gameObject.GetComponentInParent<ObjectLogic>();
			// Only objects with an ObjectLogic in their parents that interact with projectiles
			// count as a hit; anything else is passed through.
			if (foreignObjectLogic != null && 
				foreignObjectLogic.interactsWithProjectiles)
			{
				// Set first so later collisions are ignored and FixedUpdate stops rotating and
				// snapshotting.
				didHit = true;

				// Stopped so travel-time expiry cannot hide and requeue a projectile that has
				// already hit.
				if (maxTravelTimeCoroutine != null)
				{
					StopCoroutine(maxTravelTimeCoroutine);
				}

				// stop trail renderer from emitting points
				thisTrailRenderer.emitting = false;

				if (doStickOnHit == true)
				{
					objectLogic.SetCollision(false, true, true);

					// stick projectile to object by parenting it to the collider
					transform.parent = collision.transform;
					stuckParentObjectLogic = foreignObjectLogic;

					// Registered with the parent so ResetState can remove it again when the
					// projectile is reused.
					stuckParentObjectLogic.childObjectLogics.Add(objectLogic);
				}

				// if there's no delay on the disappearance
				if (disappearDelay <= 0.0f)
				{
					// if the projectile is supposed to fade out, do so, otherwise put object into its pool
					if (doFadeOut == false)
					{
						StartCoroutine(RequeueAfterTrailCheck());
					}
					else
					{
						StartCoroutine(FadeOut());
					}
				}
				else
				{
					StartCoroutine(StartDisappearCooldown());
				}
			}
			// else ignore the object and restore the movement from before the collision
			else
			{
				// The collider stays ignored until ResetState clears the list.
				TempIgnoreCollider(collision.gameObject);

				// restore values
				for (int i = 0; i < objectLogic.rigidbodies.Count; i++)
				{
					// Moves one time step beyond the snapshot, e.g. velocity (10, 0, 0) with a
					// 0.02 s step puts it 0.2 further along x.
					objectLogic.rigidbodies[i].transform.position =
						new Vector3(
							lastPositions[i].x + lastVelocities[i].x * Time.deltaTime,
							lastPositions[i].y + lastVelocities[i].y * Time.deltaTime,
							lastPositions[i].z + lastVelocities[i].z * Time.deltaTime);

					objectLogic.rigidbodies[i].velocity = lastVelocities[i];

					objectLogic.rigidbodies[i].transform.rotation =
						Quaternion.Euler(
							lastRotations[i].eulerAngles.x,
							lastRotations[i].eulerAngles.y,
							lastRotations[i].eulerAngles.z + lastAngularVelocities[i] * Time.deltaTime);

					objectLogic.rigidbodies[i].angularVelocity = lastAngularVelocities[i];
				}
			}
		}
	}

	/// <summary>
	/// Temporarily ignored objects to create ignore-on-contact effect.
	/// </summary>
	public void TempIgnoreCollider(GameObject objectToIgnore)
	{
		objectLogic.SetForeignCollision(objectToIgnore, false, true);

		tempIgnoredColliders.Add(objectToIgnore);
	}

	/// <summary>
	/// Clear the list of temporarily ignored objects.
	/// </summary>
	void ClearTempIgnoredColliders()
	{
		// restore orignal collision
		foreach (GameObject tempIgnoredCollider in tempIgnoredColliders)
		{
			objectLogic.SetForeignCollision(tempIgnoredCollider, true, true);
		}

		// empty foreignObjectLogics
		tempIgnoredColliders.Clear();
	}


	/// <summary>
	/// Starts a cooldown on travel time and removes the projectile once it has passed.
	/// </summary>
	public IEnumerator StartTravelTimeCooldown()
	{
		// Only acts if nothing was hit in the meantime.
		yield return new WaitForSeconds(maxTravelTime);

		if (didHit == false)
		{
			// stop the trail renderer
			thisTrailRenderer.emitting = false;

			// Hidden and non-colliding at once, but enqueued only after trailDissapearTime so the
			// trail can fade first.
			objectLogic.SetRendering(false, true, true, false, true);
			objectLogic.SetCollision(false, true, true);


			// wait for trail to disappear
			yield return new WaitForSeconds(trailDissapearTime);

			// reset projectile to state
			projectileTypeQueue.Enqueue(gameObject);
		}
	}

	/// <summary>
	/// Starts a cooldown on disappearance.
	/// </summary>
	IEnumerator StartDisappearCooldown()
	{
		yield return new WaitForSeconds(disappearDelay);

		if (doFadeOut == false)
		{
			StartCoroutine(RequeueAfterTrailCheck());
		}
		else
		{
			StartCoroutine(FadeOut());
		}
	}

	/// <summary>
	/// Slowly fades out a projectile before requing.
	/// </summary>
	IEnumerator FadeOut()
	{
		while (colourChangeProgress < 1.0f)
		{
			// Alpha drops from 1 to 0 over fadeOutTime (4) seconds; progress is reset afterwards
			// so the next use starts opaque.
			colourChangeProgress += Time.deltaTime / fadeOutTime;

			objectLogic.SetTransparency(1.0f - colourChangeProgress, true, true, false, true);

			yield return null;
		}

		colourChangeProgress = 0.0f;
		StartCoroutine(RequeueAfterTrailCheck());
	}


	/// <summary>
	/// Adds the object to its pool after making sure its trail has disappeared.
	/// </summary>
	IEnumerator RequeueAfterTrailCheck()
	{
		// Hidden immediately; the wait below only lets the trail finish.
		objectLogic.SetRendering(false, true, true, false, true);

		float currentDelay = 0.0f;

		// wait for however much time is left of the disapearance - any delays and the time it takes to fade out
		if (disappearDelay > 0.0f)
		{
			currentDelay += disappearDelay;
		}
		if (doFadeOut == true)
		{
			currentDelay += fadeOutTime;
		}

		// Waits only for the trail time not already spent on delay and fade, e.g. trail 6 s, delay
		// 1 s, fade 4 s leaves 1 s. If they already reach the trail time, there is no wait.
		if (currentDelay < trailDissapearTime)
		{
			yield return new WaitForSeconds(trailDissapearTime - currentDelay);
		}

		// reset projectile to state
		projectileTypeQueue.Enqueue(gameObject);
	}


	/// <summary>
	/// Restores all properties of the projectile.
	/// </summary>
	public void ResetState()
	{
		objectLogic.SetCollision(true, true, true);
		ClearTempIgnoredColliders();

		didHit = false;

		// un-stick projectile from whatever is it's parent
		if (stuckParentObjectLogic != null)
		{
			// Removed from the old parent's children so that parent no longer tracks a pooled
			// projectile.
			stuckParentObjectLogic.childObjectLogics.Remove(objectLogic);
			stuckParentObjectLogic = null;
		}

		// restore colours
		RestoreStartColours();

		objectLogic.SetForeignCollision(emissionObject, true, true);
	}


	/// <summary>
	/// Resets the projectiles traildissapear time. 
	/// </summary>
	public void ResetTrailRenderer(float newTrailDisapearTime)
	{
		// clear the trail renderer and set its points to emit again
		thisTrailRenderer.Clear();
		// The field and the renderer's time are set together so the requeue waits match how long
		// the trail lasts. Clearing first keeps a reused projectile from drawing a line from its
		// old position.
		trailDissapearTime = newTrailDisapearTime;
		thisTrailRenderer.time = trailDissapearTime;
		thisTrailRenderer.emitting = true;
	}

	/// <summary>
	/// Restores the start colours of the projectile.
	/// </summary>
	void RestoreStartColours()
	{
		// Undoes FadeOut and the hidden state left by requeueing.
		objectLogic.SetRendering(true, true, true, false, true);
		objectLogic.SetTransparency(1.0f, true, true, false, true);
	}
}
