/*
 * Keeps counts for multiplayer games created, businesses and challenges completed, and three kinds
 * of purchase. The counts live in static fields backed by PlayerPrefs, and each change is turned
 * into platform achievement reports. Each counting event method bumps its counter, saves it, and
 * calls a matching check. That check walks an inspector-configured GameAchievement array and
 * reports full progress for every entry whose value the count has reached. The arrays are read
 * through the instance stored in Start, so the static methods depend on that instance existing.
 * Level achievements use the level passed in, and three sustainability achievements are reported
 * directly under fixed IDs.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Counts milestones in PlayerPrefs and reports platform achievements whose configured value the
/// new count has reached.
/// </summary>
public class GameAchievements : MonoBehaviour
{
	const string CREATED_MULTIPLAYER = "created_multiplayer";
	const string BUSINESS_COMPLETED = "business_completed";
	const string CHALLENGE_COMPLETED = "challenge_completed";
	const string BOUGHT_STARTER = "bought_starter";
	const string BOUGHT_ENDER = "bought_ender";
	const string BOUGHT_PREMIUM_AVATAR = "bought_avatar";

	/// <summary>
	/// First instance to run Start; every check method reads its achievement arrays through it, so
	/// the public event methods must not be called before Start has run.
	/// </summary>
	private static GameAchievements _instance;

	/// <summary>
	/// These counters mirror the PlayerPrefs keys above; they are loaded in Start and written back
	/// on every increment.
	/// </summary>
	private static int _createdMultiplayer;
	private static int _businessCompleted;
	private static int _challengesCompleted;
	private static int _boughtStarter;
	private static int _boughtEnder;
	private static int _boughtAvatarPremium;

	[SerializeField]
	private GameAchievement[] _createdMultiplayerAchievements;

	[SerializeField]
	private GameAchievement[] _completeBusinessAchievements;

	[SerializeField]
	private GameAchievement[] _completeChallengeAchievements;

	[SerializeField]
	private GameAchievement[] _levelAchievements;

	[SerializeField]
	private GameAchievement[] _boughtStarterAchievements;

	[SerializeField]
	private GameAchievement[] _boughtEnderAchievements;

	[SerializeField]
	private GameAchievement[] _boughtAvatarAchievements;

	/// <summary>
	/// Returns false during the tutorial whether or not the user is signed in, so nothing is
	/// reported while it runs; otherwise it follows the active social platform's local user.
	/// </summary>
	private static bool AndroidSocialAuthenticated
	{
		get
		{
			if(ProjectParadise.PersistentData.Instance.IsTutorial)
			{
				return false;
			}
			return Social.Active.localUser.authenticated;
		}
	}

	void Start()
	{
		// A later duplicate destroys its whole GameObject, keeping _instance pointing at the first
		// one.
		if(_instance == null){
			_instance = this;
		}else if(_instance != this){
			Destroy(this.gameObject);
		}
		
		// A count starts at 0 when its key has never been saved.
		LoadData();
	}

	static void LoadData()
	{
		_createdMultiplayer = PlayerPrefs.GetInt(CREATED_MULTIPLAYER, 0);
		_businessCompleted = PlayerPrefs.GetInt(BUSINESS_COMPLETED, 0);
		_challengesCompleted = PlayerPrefs.GetInt(CHALLENGE_COMPLETED, 0);
		_boughtStarter = PlayerPrefs.GetInt(BOUGHT_STARTER, 0);
		_boughtEnder = PlayerPrefs.GetInt(BOUGHT_ENDER, 0);
		_boughtAvatarPremium = PlayerPrefs.GetInt(BOUGHT_PREMIUM_AVATAR, 0);
	}

	public static void CreatedMultiplayerGame()
	{
		// The count is incremented and stored even when unauthenticated; a threshold reached
		// offline is reported at the next change, as checks match any count at or past it.
		_createdMultiplayer++;
		PlayerPrefs.SetInt(CREATED_MULTIPLAYER, _createdMultiplayer);
		CheckCreateGameAchieviments();
	}

	public static void BusinessComplete()
	{
		_businessCompleted++;
		// The new total is posted as a score before it is saved.
		PlayServiceConnect.PostScore((long)_businessCompleted);
		PlayerPrefs.SetInt(BUSINESS_COMPLETED, _businessCompleted);
		CheckBusinessAchieviments();
	}

	public static void ChallengeComplete()
	{
		_challengesCompleted++;
		Prime31.FlurryAnalytics.logEvent("[gameplay] Concluir desafio");
		PlayerPrefs.SetInt(CHALLENGE_COMPLETED, _challengesCompleted);
		CheckChallengeAchieviments();
	}

	/// <summary>
	/// Level is not stored here; achievements fire for each configured value the passed level has
	/// reached.
	/// </summary>
	public static void LevelUp(int level)
	{
		CheckLevelAchieviments(level);
		// The event is logged on every call with a level of 20 or above, not only on reaching 20.
		if(level >= 20)
			Prime31.FlurryAnalytics.logEvent("[gameplay] Level 20");
	}

	public static void BoughtStarter()
	{
		_boughtStarter++;
		PlayerPrefs.SetInt(BOUGHT_STARTER, _boughtStarter);
		CheckStarterAchieviments();
	}

	public static void BoughtEnder()
	{
		_boughtEnder++;
		PlayerPrefs.SetInt(BOUGHT_ENDER, _boughtEnder);
		CheckEnderAchieviments();
	}

	public static void BoughtPremiumAvatar()
	{
		_boughtAvatarPremium++;
		PlayerPrefs.SetInt(BOUGHT_PREMIUM_AVATAR, _boughtAvatarPremium);
		CheckAvatarAchieviments();
	}

	public static void TerritorySustainable()
	{
		if(AndroidSocialAuthenticated)
		{
			// Progress 100 marks the achievement complete; the callback result is ignored.
			Social.ReportProgress("ACHIEVEMENT_TERRITORY_SUSTAINABLE_ID", 100.0f, (bool successAchi) =>{});
		}
	}

	public static void WorldSustainable()
	{
		if(AndroidSocialAuthenticated)
		{
			Social.ReportProgress("ACHIEVEMENT_WORLD_SUSTAINABLE_ID", 100.0f, (bool successAchi) =>{});
		}
	}

	public static void AllTerritoriesSustainable()
	{
		if(AndroidSocialAuthenticated)
		{
			Social.ReportProgress("ACHIEVEMENT_ALL_TERRITORIES_SUSTAINABLE_ID", 100.0f, (bool successAchi) =>{});
		}
	}

	static void CheckCreateGameAchieviments()
	{
		// Every entry at or below the count is reported again on each call, not just the one just
		// crossed. With values 1, 5 and 10 and a count of 5, both the 1 and 5 entries are
		// reported.
		foreach(GameAchievement achievement in _instance._createdMultiplayerAchievements)
		{
			if(_createdMultiplayer >= achievement.value)
			{
				// The authentication check sits inside the loop, so an unauthenticated or tutorial
				// call walks the array without reporting anything.
				if(AndroidSocialAuthenticated) Social.ReportProgress(achievement.key, 100.0f, (bool successAchi) =>{});
			}
		}
	}

	static void CheckBusinessAchieviments()
	{
		foreach(GameAchievement achievement in _instance._completeBusinessAchievements)
		{
			if(_businessCompleted >= achievement.value)
			{
				if(AndroidSocialAuthenticated) Social.ReportProgress(achievement.key, 100.0f, (bool successAchi) =>{});
			}
		}
	}

	static void CheckChallengeAchieviments()
	{
		foreach(GameAchievement achievement in _instance._completeChallengeAchievements)
		{
			if(_challengesCompleted >= achievement.value)
			{
				if(AndroidSocialAuthenticated) Social.ReportProgress(achievement.key, 100.0f, (bool successAchi) =>{});
			}
		}
	}

	static void CheckLevelAchieviments(int level)
	{
		// This uses the same threshold rule as the counters, but against the level passed in, so a
		// lower level than before reports fewer entries.
		foreach(GameAchievement achievement in _instance._levelAchievements)
		{
			if(level >= achievement.value)
			{
				if(AndroidSocialAuthenticated) Social.ReportProgress(achievement.key, 100.0f, (bool successAchi) =>{});
			}
		}
	}

	static void CheckStarterAchieviments()
	{
		foreach(GameAchievement achievement in _instance._boughtStarterAchievements)
		{
			if(_boughtStarter >= achievement.value)
			{
				if(AndroidSocialAuthenticated) Social.ReportProgress(achievement.key, 100.0f, (bool successAchi) =>{});
			}
		}
	}

	static void CheckEnderAchieviments()
	{
		foreach(GameAchievement achievement in _instance._boughtEnderAchievements)
		{
			if(_boughtEnder >= achievement.value)
			{
				if(AndroidSocialAuthenticated) Social.ReportProgress(achievement.key, 100.0f, (bool successAchi) =>{});
			}
		}
	}

	static void CheckAvatarAchieviments()
	{
		foreach(GameAchievement achievement in _instance._boughtAvatarAchievements)
		{
			if(_boughtAvatarPremium >= achievement.value)
			{
				if(AndroidSocialAuthenticated) Social.ReportProgress(achievement.key, 100.0f, (bool successAchi) =>{});
			}
		}
	}
}
