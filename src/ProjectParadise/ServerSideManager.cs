/*
 * Builds the player list for an offline game and looks up avatar assets. AddPlayerServer creates
 * the local player from playerPrefab with the avatar chosen in PersistentData, adds it to
 * listPlayers, and then calls FillPlayerList, which adds CPU players from cpuPrefab with random
 * avatars. Avatar lookups scan _maleList and then _femaleList by id and return null when nothing
 * matches. In multiplayer, the player-building methods return without doing anything.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

namespace ProjectParadise
{
public class ServerSideManager : SingletonMonoBehaviour<ServerSideManager> 
{
	public List<Player> listPlayers;

	[SerializeField]
	GameObject playerPrefab;
	[SerializeField]
	GameObject cpuPrefab;

    #region AVATARS
    /// <summary>
    /// Replaced by SetupAvatar with the avatar most recently drawn for a CPU.
    /// </summary>
    private AvatarInfo _avatarInfo = new AvatarInfo();
    [SerializeField]
    private List<AvatarInfo> _maleList;
    [SerializeField]
    private List<AvatarInfo> _femaleList;

    public Sprite GetAvatarImage(int avatarID)
    {
        // The male list is searched first, so if both lists share an id, the male entry is
        // returned; GetAvatarPine and GetAvatar follow the same order.
        foreach (AvatarInfo avatar in _maleList)
        {
            if (avatar.Id == avatarID)
                return avatar.AvatarImage;
        }
        foreach (AvatarInfo avatar in _femaleList)
        {
            if (avatar.Id == avatarID)
                return avatar.AvatarImage;
        }
        return null;
    }

    public Transform GetAvatarPine(int avatarID)
    {
        foreach (AvatarInfo avatar in _maleList)
        {
            if (avatar.Id == avatarID)
                return avatar.Pine;
        }
        foreach (AvatarInfo avatar in _femaleList)
        {
            if (avatar.Id == avatarID)
                return avatar.Pine;
        }
        return null;
    }

    public AvatarInfo GetAvatar(int avatarID)
    {
        foreach (AvatarInfo avatar in _maleList)
        {
            if (avatar.Id == avatarID)
                return avatar;
        }
        foreach (AvatarInfo avatar in _femaleList)
        {
            if (avatar.Id == avatarID)
                return avatar;
        }
        return null;
    }

    #endregion

    void Start()
    {
        // Start replaces listPlayers with an empty list, so any players added before Start would
        // be lost.
        listPlayers = new List<Player>();
    }

    //Intancia o player e add na Lista
    public void AddPlayerServer(Sprite pic, string id, string name, int turn, int talent)
    {
        if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer) 
        	return;

        GameObject obj = (GameObject)Instantiate(playerPrefab);

        Player _player = obj.GetComponent<Player>();

        // GetAvatar returns the list entry itself, so the name and gender written next change that
        // shared AvatarInfo; an avatar id with no entry leaves avatarInfo null.
        AvatarInfo avatarInfo = GetAvatar(SingletonMonoBehaviour<PersistentData>.Instance.SelectedAvatarID);
        avatarInfo.Name = SingletonMonoBehaviour<PersistentData>.Instance.AvatarName;
        avatarInfo.GenderAvatar = SingletonMonoBehaviour<PersistentData>.Instance.Gender;

        // When logged in to Facebook, the picture from PersistentData is used and the pic argument
        // is ignored.
        if(FB.IsLoggedIn)
            _player.Setup(SingletonMonoBehaviour<PersistentData>.Instance.PlayerPicture, id, name, turn, talent, GameManager.Instance.GetColor(), avatarInfo);
        else
            _player.Setup(pic, id, name, turn, talent, GameManager.Instance.GetColor(), avatarInfo);
        
        listPlayers.Add(_player);
        // The local player is added before any CPU, which SetupAvatar's tutorial branch relies on
        // when it reads listPlayers[0].
        FillPlayerList();
    } //End AddPlayerServer()

    //Preenche a lista com o numero de jogadores selecionados sobrando para os CPUS
    private void FillPlayerList()
    {
        if(SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            return;

        // The tutorial always adds exactly two CPUs; otherwise the loop runs NumberOfPlayers
        // times, and a value of zero or less adds none.
        if(SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
        {
            for(int i=0; i<2; i++)
            {
                
                SetupAvatar();
            }
        }
        else
        {
            for(int i=0; i<SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers; i++)
            {
               
                SetupAvatar();
            }
        }
    } //End FillPlayerList

    private void OpenAvatars()
    {
        foreach (AvatarInfo item in _maleList)
        {
            item.Open();
        }
        foreach (AvatarInfo item in _femaleList)
        {
            item.Open();
        }
    }

    public AvatarInfo GetRandomAvatar()
    {
        // Open is called on every avatar in both lists before the draw.
        OpenAvatars();

        AvatarInfo avatar;
        // Random.Range with int bounds excludes the upper bound, so gender is 0 or 1 with equal
        // chance.
        int gender = UnityEngine.Random.Range(0, 2);

        if(gender == 0)
        {
            // Draws repeatedly until it hits an entry whose Opened is true. Entries are not
            // removed, so separate calls, including those for different CPUs, can return the same
            // AvatarInfo object, and the name set here replaces that object's previous name.
            while (true)
            {
                avatar = _maleList[Random.Range(0, _maleList.Count)];
                if(avatar.Opened)
                    break;
            }
            avatar.GenderAvatar = Gender.Male;
            avatar.Name = Utils.GetRandomName(Gender.Male); 
        }
        else
        {
            while(true)
            {
                avatar = _femaleList[Random.Range(0, _femaleList.Count)];
                if(avatar.Opened)
                    break;
            }
            avatar.GenderAvatar = Gender.Female;
            avatar.Name = Utils.GetRandomName(Gender.Female); 
        }

        return avatar;
    }

    private void SetupAvatar()
    {
        int gender = UnityEngine.Random.Range(0, 2); //0 male 1 female

        _avatarInfo = GetRandomAvatar();
        GameObject obj = (GameObject)Instantiate(cpuPrefab);
        PlayerCPU _player = obj.GetComponent<PlayerCPU>();

        if(SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
        {
            // The tutorial CPU turn is 6 unless that is not below the local player's turn; in that
            // case it is one less than that turn, with a floor of 1. For example, a local turn of
            // 4 gives 3, a local turn of 1 gives 0 and then 1, and a local turn of 9 keeps 6.
            int turn = 6;
            if(turn >= listPlayers[0].TurnNumber)
                turn = listPlayers[0].TurnNumber - 1;
            if(turn<1)
                turn = 1;

            _player.Setup(_avatarInfo.AvatarImage, "IdExample", _avatarInfo.Name, turn, 300, GameManager.Instance.GetColor(), _avatarInfo);
        }
        else
        {
            // Outside the tutorial, every CPU gets turn 6 and talent 300.
            _player.Setup(_avatarInfo.AvatarImage, "IdExample", _avatarInfo.Name, 6, 300, GameManager.Instance.GetColor(), _avatarInfo);
        }

        listPlayers.Add(_player);
    }

}
}
