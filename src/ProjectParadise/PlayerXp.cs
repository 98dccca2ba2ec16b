/*
 * Tracks the player's level and experience. Init loads per-level thresholds from the XP data in
 * PersistentData and reads the saved level and XP from Database. ApplyXP adds experience and
 * levels up as many times as the total allows, then saves the result and refreshes the XP bar and
 * the level display.
 */
using UnityEngine;
using SimpleJSON;

namespace ProjectParadise
{
	[System.Serializable]
	public class PlayerXp  
	{
		private int _level;
		private int _xp;
		private int _xpToDraw;
		/// <summary>
		/// This value is used only until Init replaces it with the threshold for the saved level.
		/// </summary>
		private int _xpToLevelUp = 100;
		[SerializeField]
		private int[] _xpEvolutionRange;

		public int Level { get { return _level; } }
		public int Xp { get { return _xp; } }
		public int XpToLevelUp { get { return _xpToLevelUp; } }

		public bool LeveledUp { get; set; }

		public void Init()
		{
			
			JSONNode jsonNode = JSON.Parse(PersistentData.Instance.XpData);

			_xpEvolutionRange = new int[jsonNode["result"]["data"]["next_level_xp"].Count];

			for (int index = 0; index < _xpEvolutionRange.Length; index++)
			{
				_xpEvolutionRange[index] = jsonNode["result"]["data"]["next_level_xp"][index]["value"].AsInt;
			}

			_level = Database.Instance.GetLevel();
			_xp = Database.Instance.GetExperience();
			_xpToDraw = 0;
			// Thresholds are indexed by level, so level 2 needs _xpEvolutionRange[2] XP.
			_xpToLevelUp = _xpEvolutionRange[_level];
		}

		public void AddXp(int amount)
		{
			ApplyXP(amount);
		}

		private void LevelUp()
		{
			_level++;
			// Excess experience carries over into the new level.
			_xp = _xp - _xpToLevelUp;
			_xpToLevelUp = _xpEvolutionRange[_level];
			Database.Instance.SetLevel(_level);

			GameAchievements.LevelUp(_level);

			// This flag is set on every level-up and is not reset here.
			LeveledUp = true;
		}

		public void ApplyXP(int amount)
		{
			// Example with thresholds 100, 250, 400, starting at level 0 with 90 XP: adding 300
			// gives 390, then level 1 with 290, then level 2 with 40 against a threshold of 400.
			_xp += amount;

			// A large award gains every level whose threshold it covers.
			while (_xp >= _xpToLevelUp)
			{
				LevelUp();
			}

			Database.Instance.SetExperience(_xp);
			GUIManager.Instance.UpdateXpBar(_xp, _xpToLevelUp);
			GUIManager.Instance.SetPlayerLevel(_level);
		}

		public override string ToString()
		{
			string log = "Level: " + _level + " XP: " + _xp + " XP Next Level: " + _xpToLevelUp;
			return log;
		}
	}
}
