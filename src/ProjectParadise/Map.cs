/*
 * Holds the territories set in the inspector. It initializes each one, gives a random free
 * territory to a player, and looks territories up by id.
 */
using System.Linq;
using UnityEngine;

namespace ProjectParadise
{
	public class Map : MonoBehaviour
	{
		[SerializeField]
		private Territory[] _territoryList;

		public Territory[] TerritoryList { get { return _territoryList; } }

		public void Init()
		{
			foreach (Territory territory in _territoryList)
			{
				territory.Init();
			}
		}

		/// <summary>
		/// Retries random picks until a free territory is found; does nothing if every territory
		/// has an owner.
		/// </summary>
		public void GetRandomTerritory(Player toPlayer)
		{
			// This starts true only when no territory is free, which skips the loop; otherwise the
			// loop exits only through the break.
			bool assigned = !_territoryList.Any(territory => !territory.HaveOwner);

			while (!assigned)
			{
				int territoryIndex = Random.Range(0, _territoryList.Length);

				if (!_territoryList[territoryIndex].HaveOwner)
				{
					_territoryList[territoryIndex].TerrytoryOwner = toPlayer;
					break;
				}
			}
		}

		public Territory GetTerritory(string territoryId)
		{
			foreach (Territory territory in _territoryList)
			{
				// Linear search: if ids repeat, the first match wins, and null means no territory
				// has that id.
				if (territory.Id == territoryId)
				{
					return territory;
				}
			}

			return null;
		}
	}
}
