/*
 * Holds the name label and picture image for one invited-player entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class InvitesPopupPlayerInfo : MonoBehaviour {


    public Text playerName;
    public Image playerPic;

}
