/// <summary>
/// One platform achievement: its id on the platform and the count that unlocks it.
/// </summary>
[System.Serializable]
public class GameAchievement
{
	public string key;
	public int value;
}
