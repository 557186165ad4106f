using System.Collections.Generic;



using UnityEngine;



/// <summary>
/// A class that holds and returns object pools.
/// </summary>
public class PoolingLogic : MonoBehaviour
{
	/// <summary>
	/// Set by the first PoolingLogic to wake; null before that.
	/// </summary>
	public static PoolingLogic instance
	{
		get;
		private set;
	} = null;
	/// <summary>
	/// The arrow prefab path in Resources that shoould be used for pooling.
	/// </summary>
	static string arrowPrefabPath = "Prefabs/Projectile/Projectile_Arrow";
	/// <summary>
	/// The bullet prefab path in Resources that shoould be used for pooling.
	/// </summary>
	static string bulletPrefabPath = "Prefabs/Projectile/Projectile_Bullet";
	/// <summary>
	/// The pellet prefab path in Resources that shoould be used for pooling.
	/// </summary>
	static string pelletPrefabPath = "Prefabs/Projectile/Projectile_Pellet";

	/// <summary>
	/// The maximum amount of blood objects that may be instantiated at one time.
	/// </summary>
	public static short maxBloodObjectAmount = 30000;

	/// <summary>
	/// The arrow objectLogic that is instantiated for pooling.
	/// </summary>
	public GameObject arrowPrefab
	{
		get;
		private set;
	}
	/// <summary>
	/// The bullet objectLogic that is instantiated for pooling.
	/// </summary>
	public GameObject bulletPrefab
	{
		get;
		private set;
	}
	/// <summary>
	/// The pellet objectLogic that is instantiated for pooling.
	/// </summary>
	public GameObject pelletPrefab
	{
		get;
		private set;
	}

	/// <summary>
	/// The queue of arrow objects.
	/// </summary>
	[HideInInspector]
	public Queue<GameObject> queueArrow;
	/// <summary>
	/// The queue of bullet objects.
	/// </summary>
	[HideInInspector]
	public Queue<GameObject> queueBullet;
	/// <summary>
	/// The queue of pellet objects.
	/// </summary>
	[HideInInspector]
	public Queue<GameObject> queuePellet;

	/// <summary>
	/// All of the current projectiles in the game sorted by their sorting order.
	/// </summary>
	[HideInInspector]
	public ObjectLogic[] allProjectilesBySortingOrder;

	/// <summary>
	/// The queue of blood particle system objects.
	/// </summary>
	[HideInInspector]
	public Queue<GameObject> bloodParticleSystems;
	/// <summary>
	/// The queue of blood objects.
	/// </summary>
	[HideInInspector]
	public Queue<GameObject> bloodObjects;

	/// <summary>
	/// The sorting order of the projectile at index 0 of allProjectilesBySortingOrder.
	/// </summary>
	public int arrayFirstOrderInLayerNumber
	{
		// Equals -32767, the order stored in slot 0 of allProjectilesBySortingOrder.
		get;
	} = short.MinValue + 1;

	/// <summary>
	/// The last projectile's sorting layer order.
	/// </summary>
	[HideInInspector]
	public short lastProjectileSortingLayerOrder = short.MinValue;

	/// <summary>
	/// The last blood object's sorting layer order.
	/// </summary>
	[HideInInspector]
	public short lastBloodObjectSortingLayerOrder = short.MinValue;
	/// <summary>
	/// The next arrow index in the queue of arrow objects.
	/// </summary>
	[HideInInspector]
	public int nextArrowIndex;
	/// <summary>
	/// The next bullet index in the queue of bullet objects.
	/// </summary>
	[HideInInspector]
	public int nextBulletIndex;
	/// <summary>
	/// The next pellet index in the queue of pellet objects.
	/// </summary>
	[HideInInspector]
	public int nextPelletIndex;
	/// <summary>
	/// The next blood particle system index in the queue of blood particle system objects.
	/// </summary>
	[HideInInspector]
	public int nextBloodParticleSystemIndex;

	/// <summary>
	/// An enumerator to map specific projectile type index.
	/// </summary>
	public enum ProjectileTypes
	{
		Arrow, Bullet, Pellet,
	}

	/// <summary>
	/// Called when set to active.
	/// </summary>
	void Awake()
	{
		// singleton setup
		if (instance == null)
		{
			// A duplicate only logs but still builds its own queues; instance keeps the first one.
			instance = this;
		}
		else
		{
			Debug.Log("<color=#FFAA00FF>Singleton \"PoolingLogic\" was instantiated multiple times.</color>");
		}

		queueBullet = new Queue<GameObject>();
		queuePellet = new Queue<GameObject>();
		queueArrow = new Queue<GameObject>();

		bloodParticleSystems = new Queue<GameObject>();
		bloodObjects = new Queue<GameObject>();

		lastBloodObjectSortingLayerOrder = short.MinValue;
		// One slot per short order from -32767 to 32767, which is 65535 values. Slot = order -
		// short.MinValue - 1, so order -32767 maps to slot 0.
		allProjectilesBySortingOrder = new ObjectLogic[ushort.MaxValue];

		// get all of the detecteted projectile prefabs from the resources
		GetPrefabs();
	}

	/// <summary>
	/// Gets all of the projectile prefabs that are loaded from the resources.
	/// </summary>
	void GetPrefabs()
	{
		// The null checks make repeated calls cheap; a path missing from Resources leaves the
		// prefab null.
		if (arrowPrefab == null)
			arrowPrefab = (GameObject)Resources.Load(arrowPrefabPath);

		if (bulletPrefab == null)
			bulletPrefab = (GameObject)Resources.Load(bulletPrefabPath);

		if (pelletPrefab == null)
			pelletPrefab = (GameObject)Resources.Load(pelletPrefabPath);
	}

	/// <summary>
	/// Resets the sorting layers of all blood objects.
	/// </summary>
	public void ReorderBloodObjects()
	{
		// so first object gets 1
		short bloodObjectSortingLayerOrder = short.MinValue;

		// get all objects in bloodObject queue
		foreach (GameObject bloodObject in bloodObjects)
		{
			// Incremented before use, so the first object gets -32767. With maxBloodObjectAmount
			// (30000) objects, the last gets -2768, well within short range.
			bloodObjectSortingLayerOrder++;

			// set their layer order based on queue order
			bloodObject.GetComponent<SpriteRenderer>().sortingOrder = bloodObjectSortingLayerOrder;
		}
		// Stored so newly added blood objects can continue numbering after the last one.
		lastBloodObjectSortingLayerOrder = bloodObjectSortingLayerOrder;
	}

	/// <summary>
	/// Resets the sorting layers of all projectiles.
	/// </summary>
	public void ReorderProjectiles()
	{
		// so first projectile gets slot 0
		short projectileSortingLayerOrder = short.MinValue;

		// go through all non-null ObjectLogics
		for (int i = 0; i < allProjectilesBySortingOrder.Length; i++)
		{
			ObjectLogic projectileObjectLogic = allProjectilesBySortingOrder[i];

			// increase order number by one and shift their index back for each non-null ObjectLogic
			if (projectileObjectLogic != null)
			{
				projectileSortingLayerOrder++;

				projectileObjectLogic.SetSortingOrder(projectileSortingLayerOrder);

				// reset pervious slot to null and write object into new slot
				allProjectilesBySortingOrder[i] = null;
				// The target slot is never beyond i, so compaction never overwrites an entry not
				// yet visited. Clearing slot i before writing keeps the object when the target
				// slot is i itself.
				allProjectilesBySortingOrder[projectileSortingLayerOrder - short.MinValue - 1] = projectileObjectLogic;
			}
		}
		// Stays short.MinValue when no projectiles exist.
		lastProjectileSortingLayerOrder = projectileSortingLayerOrder;
	}
}
