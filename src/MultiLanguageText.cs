using UnityEngine;
using UnityEngine.UI;

//this script is used in texts to give ability to display the text in any language, according to the currently selected
[RequireComponent(typeof(Text))]
public class MultiLanguageText : MonoBehaviour
{
	[SerializeField] string		_firstParent;
	[SerializeField] string		_secondParent;
	[SerializeField] string		_node;
	[SerializeField] bool		_formatedString;
	[SerializeField] string[]	_args;

    /// <summary>
    /// Text is set once here. Call SetupLanguage again after changing language.
    /// </summary>
    void Start()
	{
		SetupLanguage();
	}

	public void SetupLanguage()
	{
		string m_text = string.Empty;
		if(string.IsNullOrEmpty(_firstParent))
		{
			Debug.LogError(gameObject.name + " first parent is null or empty");
			return;
		}

		if(string.IsNullOrEmpty(_secondParent))
		{
			m_text = LanguageManager.LoadText(_firstParent, _node);
		}
		else
		{
			m_text = LanguageManager.LoadText(_firstParent, _secondParent, _node);
		}
		// The looked-up text must match _args, e.g. "Level {0}" with ["3"] gives "Level 3".
		if(_formatedString)
			m_text = string.Format(m_text, _args);

		GetComponent<Text>().text = m_text;
	}
}
