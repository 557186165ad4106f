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
		/// The specification of the object's type, or empty if it has none.
		/// </summary>
		public string specification;
		/// <summary>
		/// Model amount of object.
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
