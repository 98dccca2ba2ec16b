/*
 * Holds one friend entry in a list: the name shown in its label, a token stored by Init, and a
 * selected flag that Select flips each time it is called.
 */
using UnityEngine;
using UnityEngine.UI;
using ProjectParadise;

public class FriendContent : MonoBehaviour
{
    #region Serialize Variables
    [SerializeField] private Text name;
    #endregion

    #region Private Variables
    private string token;
    private bool isSelected = false;
    #endregion

    #region Getters And Setters
    public string Name
    {
        get { return name.text; }
    }

    public bool IsSelected
    {
        get { return isSelected; }
    }

    public string Token
    {
        get { return token; }
    }
    #endregion

    #region Private functions
    public void Init(string token)
    {
        this.token = token;
    }

    /// <summary>
    /// Toggles the flag, so two calls in a row leave it where it started; nothing on screen changes
    /// here.
    /// </summary>
    public void Select()
    {
        if (!isSelected)
        {
            isSelected = true;
        }
        else
        {
            isSelected = false;
        }
    }
    #endregion
}
