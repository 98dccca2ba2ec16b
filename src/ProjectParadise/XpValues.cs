/*
 * Parses the general_xp section of PersistentData.XpData into XP rewards. Single values cover the
 * tutorial, a no-deal game, sustainable territories, wheel turns and level-up gold, and arrays
 * hold game position, starter and ender XP. The JSON is parsed once, in the constructor, so
 * PersistentData.XpData must be filled before an instance is created.
 */
using UnityEngine;
using SimpleJSON;

namespace ProjectParadise
{
	public class XpValues
	{
		public int EndTutorial { get; private set; }
		public int EndGameNoDeal { get; private set; }
		public int AllTerritoriesSustainable { get; private set; }
		public int WealthWheelTurn { get; private set; }

		public int[] GamePositionXP { get; private set; }
		public int[] StarterXP { get; private set; }
		public int[] EnderXP { get; private set; }

		/// <summary>
		/// This value is not read from the JSON; it stays 0 until it is set through its public
		/// setter.
		/// </summary>
		public int CompletedBusiness { get; set; }
		public int GoldOnLevelUp { get; private set; }

		public XpValues()
		{
			JSONNode jsonNode = JSON.Parse(PersistentData.Instance.XpData);

			EndTutorial = jsonNode["result"]["data"]["general_xp"]["end_tutorial"].AsInt;
			EndGameNoDeal = jsonNode["result"]["data"]["general_xp"]["end_game_no_deal"].AsInt;
			AllTerritoriesSustainable = jsonNode["result"]["data"]["general_xp"]["12_territories_sustentable"].AsInt;
			WealthWheelTurn = jsonNode["result"]["data"]["general_xp"]["wealth_wheel_turn"].AsInt;

			// Each array takes the length of its JSON array and is then filled element by element,
			// so a three-entry list fills indices 0 to 2.
			GamePositionXP = new int[jsonNode["result"]["data"]["general_xp"]["game_position_xp"].Count];
			StarterXP = new int[jsonNode["result"]["data"]["general_xp"]["starter_xp"].Count];
			EnderXP = new int[jsonNode["result"]["data"]["general_xp"]["ender_xp"].Count];

			for (int index = 0; index < GamePositionXP.Length; index++)
			{
				GamePositionXP[index] = jsonNode["result"]["data"]["general_xp"]["game_position_xp"][index].AsInt;
			}

			for (int index = 0; index < StarterXP.Length; index++)
			{
				StarterXP[index] = jsonNode["result"]["data"]["general_xp"]["starter_xp"][index].AsInt;
			}

			for (int index = 0; index < EnderXP.Length; index++)
			{
				EnderXP[index] = jsonNode["result"]["data"]["general_xp"]["ender_xp"][index].AsInt;
			}

			GoldOnLevelUp = jsonNode["result"]["data"]["general_xp"]["gold_on_levelup"].AsInt;
		}
	}
}
