/*
 * Holds the string constants the game shares: storage key names, language codes, and base
 * addresses for downloadable content, with each content address paired with a development-server
 * twin. The language codes here are what LoadingScreenAssets stores under SAVED_LANGUAGE and
 * switches on when it picks its loading phrases. Most entries are compile-time const, so their
 * values are copied into every place that uses them, and changing one needs those callers rebuilt.
 * The USER region instead holds static string fields.
 */
namespace ProjectParadise
{
	public static class DatabaseConstants
	{
		#region Business
		
		/// <summary>
		/// This is a different string from COMPLETED_BUSINESS_LIST further down, so the two name
		/// separate entries.
		/// </summary>
		public const string BUSINESS_COMPLETED = "business_completed";
		
		#endregion
		
		#region Language
		
		/// <summary>
		/// Base address for language resources. It and its dev twin share the same path and differ
		/// only in host, as every address pair in this class does.
		/// </summary>
		public const string LANGUAGE_URL = "https://content.example/resources/lang/";
		public const string LANGUAGE_DEV_URL = "https://content-dev.example/resources/lang/";
		/// <summary>
		/// Two-letter codes stored under SAVED_LANGUAGE and matched by the switch in
		/// LoadingScreenAssets.LoadPhrases. Being const is what lets them serve as case labels
		/// there.
		/// </summary>
		public const string ENGLISH = "en";
		public const string PORTUGUESE = "pt";
		public const string SPANISH = "es";
		
		#endregion
		
		#region XPData
		
		/// <summary>
		/// Each data kind has two addresses: one whose path ends in a current-version segment and
		/// one for the data itself. Both end with a slash.
		/// </summary>
		public const string XP_DATA_VERSION_URL = "https://content.example/game-data/index.php/games/xpdatacurrentversion/";
		public const string XP_DATA_URL = "https://content.example/game-data/index.php/games/xpdata/";
		public const string XP_DATA_VERSION_DEV_URL = "https://content-dev.example/game-data/index.php/games/xpdatacurrentversion/";
		public const string XP_DATA_DEV_URL = "https://content-dev.example/game-data/index.php/games/xpdata/";
		/// <summary>
		/// Plain key names for the experience data and its version number, not addresses.
		/// </summary>
		public const string XP_DATA_KEY = "xpData";
		public const string XP_DATA_VERSION_KEY = "xpDataVersion";
		
		#endregion
		
		#region Card
		
		/// <summary>
		/// Business, insight and challenge decks each get a version address and a data address, and
		/// the set is repeated below for the dev host.
		/// </summary>
		public const string BUSINESS_CARDS_VERSION_URL = "https://content.example/game-data/index.php/cards/businesscurrentversion/";
		public const string BUSINESS_CARDS_URL = "https://content.example/game-data/index.php/cards/business/";
		
		public const string INSIGHT_CARDS_VERSION_URL = "https://content.example/game-data/index.php/cards/insightcurrentversion/";
		public const string INSIGHT_CARDS_URL = "https://content.example/game-data/index.php/cards/insight/";
		
		public const string CHALLENGE_CARDS_VERSION_URL = "https://content.example/game-data/index.php/cards/challengecurrentversion/";
		public const string CHALLENGE_CARDS_URL = "https://content.example/game-data/index.php/cards/challenge/";
		
		public const string BUSINESS_CARDS_VERSION_DEV_URL = "https://content-dev.example/game-data/index.php/cards/businesscurrentversion/";
		public const string BUSINESS_CARDS_DEV_URL = "https://content-dev.example/game-data/index.php/cards/business/";
		
		public const string INSIGHT_CARDS_VERSION_DEV_URL = "https://content-dev.example/game-data/index.php/cards/insightcurrentversion/";
		public const string INSIGHT_CARDS_DEV_URL = "https://content-dev.example/game-data/index.php/cards/insight/";
		
		public const string CHALLENGE_CARDS_VERSION_DEV_URL = "https://content-dev.example/game-data/index.php/cards/challengecurrentversion/";
		public const string CHALLENGE_CARDS_DEV_URL = "https://content-dev.example/game-data/index.php/cards/challenge/";
		
		/// <summary>
		/// Each deck kind has a base key plus EN, ES and PT variants, so one entry per language can
		/// be kept side by side. The suffix is upper-case on every deck key.
		/// </summary>
		public const string BUSINESS_CARD_KEY = "businessDeck";
		public const string BUSINESS_CARD_KEY_EN = "businessDeckEN";
		public const string BUSINESS_CARD_KEY_ES = "businessDeckES";
		public const string BUSINESS_CARD_KEY_PT = "businessDeckPT";
		/// <summary>
		/// Version keys follow the same base-plus-language layout as the deck keys above.
		/// </summary>
		public const string BUSINESS_CARD_VERSION_KEY = "businessCardVersion";
		public const string BUSINESS_CARD_VERSION_KEY_EN = "businessCardVersionEN";
		public const string BUSINESS_CARD_VERSION_KEY_ES = "businessCardVersionES";
		public const string BUSINESS_CARD_VERSION_KEY_PT = "businessCardVersionPT";
		/// <summary>
		/// Language keys complete the set of three per deck kind: deck, version and language.
		/// </summary>
		public const string BUSINESS_CARD_LANGUAGE_KEY = "businessCardLanguage";
		public const string BUSINESS_CARD_LANGUAGE_KEY_EN = "businessCardLanguageEN";
		public const string BUSINESS_CARD_LANGUAGE_KEY_ES = "businessCardLanguageES";
		public const string BUSINESS_CARD_LANGUAGE_KEY_PT = "businessCardLanguagePT";
		
		/// <summary>
		/// Insight and challenge decks repeat the business layout exactly, differing only in
		/// prefix.
		/// </summary>
		public const string INSIGHT_CARD_KEY = "insightDeck";
		public const string INSIGHT_CARD_KEY_EN = "insightDeckEN";
		public const string INSIGHT_CARD_KEY_ES = "insightDeckES";
		public const string INSIGHT_CARD_KEY_PT = "insightDeckPT";
		public const string INSIGHT_CARD_VERSION_KEY = "insightCardVersion";
		public const string INSIGHT_CARD_VERSION_KEY_EN = "insightCardVersionEN";
		public const string INSIGHT_CARD_VERSION_KEY_ES = "insightCardVersionES";
		public const string INSIGHT_CARD_VERSION_KEY_PT = "insightCardVersionPT";
		public const string INSIGHT_CARD_LANGUAGE_KEY = "insightCardLanguage";
		public const string INSIGHT_CARD_LANGUAGE_KEY_EN = "insightCardLanguageEN";
		public const string INSIGHT_CARD_LANGUAGE_KEY_ES = "insightCardLanguageES";
		public const string INSIGHT_CARD_LANGUAGE_KEY_PT = "insightCardLanguagePT";
		
		public const string CHALLENGE_CARD_KEY = "challengeDeck";
		public const string CHALLENGE_CARD_KEY_EN = "challengeDeckEN";
		public const string CHALLENGE_CARD_KEY_ES = "challengeDeckES";
		public const string CHALLENGE_CARD_KEY_PT = "challengeDeckPT";
		public const string CHALLENGE_CARD_VERSION_KEY = "challengeCardVersion";
		public const string CHALLENGE_CARD_VERSION_KEY_EN = "challengeCardVersionEN";
		public const string CHALLENGE_CARD_VERSION_KEY_ES = "challengeCardVersionES";
		public const string CHALLENGE_CARD_VERSION_KEY_PT = "challengeCardVersionPT";
		public const string CHALLENGE_CARD_LANGUAGE_KEY = "challengeCardLanguage";
		public const string CHALLENGE_CARD_LANGUAGE_KEY_EN = "challengeCardLanguageEN";
		public const string CHALLENGE_CARD_LANGUAGE_KEY_ES = "challengeCardLanguageES";
		public const string CHALLENGE_CARD_LANGUAGE_KEY_PT = "challengeCardLanguagePT";
		
		#endregion

		/// <summary>
		/// Values here equal their identifier names, so editing the string value, not just the
		/// identifier, changes which stored entry is addressed.
		/// </summary>
		public const string OPENED_ENTREPRENEURS = "OPENED_ENTREPRENEURS";
		public const string OPENED_SKILLS = "OPENED_SKILLS";
		public const string ACEPTED_TERMS = "ACEPTED_TERMS";
		/// <summary>
		/// Key that LoadingScreenAssets.GetLanguage reads and writes. It holds one of ENGLISH,
		/// PORTUGUESE or SPANISH.
		/// </summary>
		public const string SAVED_LANGUAGE = "SavedLanguage";
		/// <summary>
		/// These per-language variants use a mixed-case suffix (En, Es, Pt), unlike the upper-case
		/// suffixes of the deck keys.
		/// </summary>
		public const string SAVED_LANGUAGE_EN = "SavedLanguageEn";
		public const string SAVED_LANGUAGE_ES = "SavedLanguageEs";
		public const string SAVED_LANGUAGE_PT = "SavedLanguagePt";
		public const string COMPLETED_BUSINESS_LIST = "Completed_Business_List";
		public const string BUSINESS_SHARED = "BUSINESS_SHARED";
		
		/// <summary>
		/// Terms page addresses, one for each of the three supported languages.
		/// </summary>
		public const string LEGAL_EN = "http://www.studio.example/EULA/Deed/terms2-en.html";
		public const string LEGAL_ES = "http://www.studio.example/EULA/Deed/terms2-es.html";
		public const string LEGAL_PT = "http://www.studio.example/EULA/Deed/terms2-pt.html";
		#region USER
		/// <summary>
		/// Unlike the entries above, these are static fields rather than const. They are read at
		/// run time, cannot be switch case labels, and can be reassigned.
		/// </summary>
		public static string INITIAL_GOLD = "INITIAL_GOLD";
		public static string DAILY_BONUS_DATE = "DAILY_BONUS_DATE";
		public static string SOUND_STATE = "SOUND_STATE";
		public static string MUSIC_STATE = "MUSIC_STATE";
		public static string SFX_STATE = "SFX_STATE";
		public static string HARD_CURRENCY_ENCRYPT = "HARD_CURRENCY_ENCRYPT";
		public static string EXPERIENCE = "EXPERIENCE";
		public static string LEVEL = "LEVEL";
		public static string LIVES = "LIVES";
		public static string DICE_AGAIN = "DICE_AGAIN";
		#endregion
	}
}
