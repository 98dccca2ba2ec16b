/*
 * Downloads English, Portuguese and Spanish XML text tables one after another, caches each in
 * PlayerPrefs, then parses the table for the player's language so strings can be looked up by
 * element path. LoadLanguage is a coroutine that must reach SetLanguageData before LoadText is
 * used, because LoadText reads the static root node it sets. A failed download falls back on the
 * cached copy, and the failure callback fires only when no copy exists. All state is static, and
 * one GameObject created on demand hosts the component.
 */
using System.Collections;
using System.Xml;
using ProjectParadise;
using UnityEngine;

public class LanguageManager : MonoBehaviour
{
	/// <summary>
	/// Set by Awake, either on a scene instance or on the object Setup creates.
	/// </summary>
	private static LanguageManager m_instance;

	private static string _localData;
	private static string _localDataEN;
	private static string _localDataPT;
	private static string _localDataES;
	private static XmlDocument _languageDoc;
	private static XmlNode _rootNode;
	private static DataEvent _loadCompleted;
	private static DataEvent _loadFailed;

	public delegate void DataEvent();

	/// <summary>
	/// These callbacks are replaced with the empty LoadCompleted and LoadFailed handlers by
	/// ResetListeners, so a caller's handler lasts for one load only.
	/// </summary>
	public static DataEvent OnLoadCompleted { get { return _loadCompleted; } set { _loadCompleted = value; } }
	public static DataEvent OnLoadFailed { get { return _loadFailed; } set { _loadFailed = value; } }

	private void Awake()
	{
		//Singleton
		if(m_instance == null)
		{
			m_instance = this;
		}
		else if(m_instance != this)
		{
			Destroy(gameObject);
		}
		DontDestroyOnLoad(gameObject);

		// AddComponent in Setup runs this Awake at once, so handlers assigned before the first
		// LoadLanguage are overwritten here.
		ResetListeners();
	}

	static void Setup()
	{
		if(m_instance != null)
			return;

		GameObject m_object = new GameObject("_Language Manager");
		m_instance = m_object.AddComponent<LanguageManager>();
	}

	static void ResetListeners()
	{
		_loadCompleted	= new DataEvent(LoadCompleted);
		_loadFailed		= new DataEvent(LoadFailed);
	}

	public static IEnumerator LoadLanguage()
	{
		Setup();
		// Resolved first; on a first launch this also stores the "SavedLanguage" code picked from
		// the system language.
		string _curLanguage = GetLanguage();

		// Loads the cached copies so each download below can tell whether a fallback already
		// exists.
		LoadLocalData();

		WWW _www;
		if(PersistentData.Instance.DevelopmentMode == true)
		{
			_www = new WWW("https://lang-dev.example/resources/lang/" + "new2/" + "English.xml");
		}
		else
		{
			_www = new WWW("https://lang.example/resources/lang/" + "new2/" + "English.xml");
		}
		yield return _www;

		// A failed request does not stop the coroutine; the next language is still fetched, and
		// _loadFailed fires only if this language has no cached text.
		if(!string.IsNullOrEmpty(_www.error))
		{
			if(string.IsNullOrEmpty(_localDataEN))
				_loadFailed();
		}
		else
		{
			_localDataEN	= _www.text;
			PlayerPrefs.SetString("Language_Data_" + "English", _www.text);
		}

		if(PersistentData.Instance.DevelopmentMode == true)
		{
			_www = new WWW("https://lang-dev.example/resources/lang/" + "new2/" + "Portuguese.xml");
		}
		else
		{
			_www = new WWW("https://lang.example/resources/lang/" + "new2/" + "Portuguese.xml");
		}
		yield return _www;

		if(!string.IsNullOrEmpty(_www.error))
		{
			if(string.IsNullOrEmpty(_localDataPT))
				_loadFailed();
		}
		else
		{
			_localDataPT	= _www.text;
			PlayerPrefs.SetString("Language_Data_" + "Portuguese", _www.text);
		}

		if(PersistentData.Instance.DevelopmentMode == true)
		{
			_www = new WWW("https://lang-dev.example/resources/lang/" + "new2/" + "Spanish.xml");
		}
		else
		{
			_www = new WWW("https://lang.example/resources/lang/" + "new2/" + "Spanish.xml");
		}
		yield return _www;

		if(!string.IsNullOrEmpty(_www.error))
		{
			if(string.IsNullOrEmpty(_localDataES))
				_loadFailed();
		}
		else
		{
			_localDataES	= _www.text;
			PlayerPrefs.SetString("Language_Data_" + "Spanish", _www.text);
		}

		// Reads the chosen language back from PlayerPrefs, getting a fresh download or an older
		// cache. Example: saved code "pt" gives "Portuguese", so the key is
		// "Language_Data_Portuguese".
		_localData = PlayerPrefs.GetString("Language_Data_" + _curLanguage, string.Empty);
		if(string.IsNullOrEmpty(_localData))
			_loadFailed();
		else
		{
			SetLanguageData(_localData);
		}

		// Restores the default handlers once the load has finished, whether it succeeded or
		// failed.
		ResetListeners();
		_www.Dispose();
	}

	static void LoadLocalData()
	{
		_localDataEN	= PlayerPrefs.GetString("Language_Data_" + "English", string.Empty);
		_localDataPT	= PlayerPrefs.GetString("Language_Data_" + "Portuguese", string.Empty);
		_localDataES	= PlayerPrefs.GetString("Language_Data_" + "Spanish", string.Empty);
	}

	static void SetLanguageData(string data)
	{
		_languageDoc	= new XmlDocument();
		// With no resolver, no external DTDs or entities are fetched while parsing.
		_languageDoc.XmlResolver = null;
		try
		{
			_languageDoc.LoadXml(data);
		}
		catch(XmlException)
		{
			// Text that cannot be parsed is dropped from the cache so a later launch downloads it again.
			PlayerPrefs.DeleteKey("Language_Data_" + GetLanguage());
			OnLoadFailed();
			return;
		}

		// LastChild is the document element when nothing follows it; a leading XML declaration is
		// skipped this way.
		_rootNode		= _languageDoc.LastChild;
		
		OnLoadCompleted();
	}

	/// <summary>
	/// The following region of method is responsible to request texts from xml file
	/// </summary>

	public static string LoadText(string parentName, string nodeName)
	{
		parentName		= parentName.RemoveEmptySpace();
		nodeName		= nodeName.RemoveEmptySpace();

		// A missing element yields a readable message rather than an exception, so the gap shows
		// up in the displayed text.
		XmlElement _parentNode = _rootNode[parentName] as XmlElement;
		if(_parentNode == null)
		{
			return "Parent Node " + parentName + " not found";
		}

		XmlElement _curNode = _parentNode[nodeName] as XmlElement;
		if(_curNode == null)
		{
			return "Node " + parentName + "/" + nodeName + " not found";
		}

		return _curNode.ChildNodes.Item(0).InnerText;
	}

	/// <summary>
	/// Same lookup one level deeper: root, then first parent, then second parent, then the node.
	/// </summary>
	public static string LoadText(string firstParentName, string secondParentName, string nodeName)
	{
		firstParentName		= firstParentName.RemoveEmptySpace();
		secondParentName	= secondParentName.RemoveEmptySpace();
		nodeName			= nodeName.RemoveEmptySpace();

		XmlElement _firstParentNode	= _rootNode[firstParentName] as XmlElement;
		if(_firstParentNode == null)
		{
			return "Parent Node " + firstParentName + " not found";
		}

		secondParentName		= secondParentName.Replace(" ", string.Empty);
		XmlElement _sceParentNode	= _firstParentNode[secondParentName] as XmlElement;
		if(_sceParentNode == null)
		{
			return "Parent Node " + secondParentName + " not found";
		}

		nodeName				= nodeName.Replace(" ", string.Empty);
		XmlElement _curNode		= _sceParentNode[nodeName] as XmlElement;
		if(_curNode == null)
		{
			return "Node " + firstParentName + "/" + secondParentName + "/" + nodeName + " not found";
		}

		return _curNode.ChildNodes.Item(0).InnerText;
	}

	static void LoadCompleted()
	{

	}

	static void LoadFailed()
	{

	}

	public static string GetLanguage()
	{
		// The stored value is a short code; the returned value is the full language name used in
		// the PlayerPrefs cache keys.
		var language = PlayerPrefs.GetString("SavedLanguage", null);
		if (string.IsNullOrEmpty(language))
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.English :
				    PlayerPrefs.SetString("SavedLanguage", "en");
				    return SystemLanguage.English.ToString();
				case SystemLanguage.Portuguese :
				    PlayerPrefs.SetString("SavedLanguage", "pt");
				    return SystemLanguage.Portuguese.ToString();
				case SystemLanguage.Spanish :
				    PlayerPrefs.SetString("SavedLanguage", "es");
				    return SystemLanguage.Spanish.ToString();
                // Any other system language is saved and returned as English.
                default :
				    PlayerPrefs.SetString("SavedLanguage", "en");
				    return SystemLanguage.English.ToString();
            }
		}
		switch (language)
		{
			case "pt" :
				return "Portuguese";
			case "en" :
				return "English";
			case "es" :
				return "Spanish";
		}
		// A saved code other than "pt", "en" or "es" also resolves to English.
		return "English";
	}
}
