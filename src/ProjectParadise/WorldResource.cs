using UnityEngine;

namespace ProjectParadise
{
	/// <summary>
	/// Resource.
	/// </summary>
	public class WorldResource : ScriptableObject
	{
		/// <summary>
		/// Serialized so the name is set in the asset.
		/// </summary>
		[SerializeField]
		private string n;
		/// <summary>
		/// The resource name
		/// </summary>
		public string N
		{
			get { return n; }
			set { n = value; }
		}
	}
}
