using System;



/// <summary>
/// Stores info about objects in the world generation json.
/// </summary>
[Serializable]
public class WorldGenerationObjectsInfo
{
	/// <summary>
	/// Holds details about an object.
	/// </summary>
	[Serializable]
	public class Entry
	{
		/// <summary>
		/// Name of object.
		/// </summary>
		public string name;
		/// <summary>
		/// Details of object.
		/// </summary>
		public details details;
	}

	/// <summary>
	/// Holds info about type and model details of an object.
	/// </summary>
	[Serializable]
	public class details
	{
		/// <summary>
		/// Type of object.
		/// </summary>
		public string type;
		/// <summary>
		/// The specification of night shade if the object is NIGHT_SHADE.
		/// </summary>
		public string specification;
		/// <summary>
		/// Model amount of if not NIGHT_SHADE.
		/// </summary>
		public int modelAmount;
		/// <summary>
		/// Colour amount of object.
		/// </summary>
		public int[] colourAmount;
	}

	/// <summary>
	/// All objects specified in json.
	/// </summary>
	public Entry[] entries;
}
