/*
 * Runs the avatar (entrepreneur) selection screen and then sends the player into a game along one
 * of three paths: load the gameplay scene for single-player, join a room named by an accepted
 * invite, or create a new multiplayer room. OnEnable seeds the selection from preChosedAvatar and
 * asks the backend for owned items. ChangeAvatarImage, SetupEntrepreneurCard and SelectAvatarNewUI
 * then store the choice in PersistentData and redraw the resource card. Setup or BorinPopUp picks
 * the path. For friend games the chain is PlayGame, then the Facebook app request, then
 * OnAppRequestSent, then backend CreateGame, then CreateRoomCallbackWithFriends, then the
 * CreateRoomPhotonWithFriends coroutine. The fields isOpened, avatarInfo, newRoomName, idsToCall
 * and numberOfPlayersInvited carry state between these steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using System.Runtime;
using SimpleJSON;
using Facebook.Unity;
using ProjectParadise;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon.LoadBalancing;

namespace ProjectParadise {
    public class AvatarChoseScreen : Screen {
        
        /// <summary>
        /// Every avatar entry that OpenAvatar can unlock by SKU.
        /// </summary>
        [SerializeField()]
        private List<Avatar> avatarList = new List<Avatar>();
        
        /// <summary>
        /// Screen shown instead of creating a room when PersistentData.AnotherPlayers is set and no
        /// invite was accepted.
        /// </summary>
        [SerializeField()]
        private Screen anotherPlayers;
        
        /// <summary>
        /// Avatar selected and treated as opened each time the screen is enabled, with a price of
        /// "0".
        /// </summary>
        [SerializeField()]
        private Avatar preChosedAvatar;
        
        [SerializeField()]
        private Screen lobbyScreen;
        
        [SerializeField()]
        private Text playerName;
        
        [SerializeField()]
        public Text playerLevel;
        
        [SerializeField()]
        public Text playerHardCurrency;
        
        [SerializeField()]
        public Image playerChosenImage;
        
        [SerializeField()]
        private Text avatarPhrase;
        
        [SerializeField()]
        private Text avatarJob;
        
        [SerializeField()]
        private Text avatarAge;
        
        [SerializeField()]
        private GameObject oneResourceGameObject;
        
        [SerializeField()]
        private GameObject twoResourcesGameObject;
        
        [SerializeField()]
        private Text playingCharacter;
        
        [SerializeField()]
        private AvatarTabs entrepreneurTab;
        
        [SerializeField()]
        private AvatarTabs skillsTab;
        
        [SerializeField()]
        private GameObject skillsOnlyContent;
        
        [SerializeField()]
        private GameObject avatarOnlyContent;
        
        [SerializeField()]
        private GameObject buy;
        
        [SerializeField()]
        private GameObject selected;
        
        [SerializeField()]
        private Text txt;
        
        [SerializeField()]
        private Text avatarName;
        
        /// <summary>
        /// Activated just before a scene load or room entry, and left active afterwards.
        /// </summary>
        [SerializeField()]
        private GameObject loading;
        
        [SerializeField()]
        private Text price;
        
        [SerializeField()]
        private Text arrowText;
        
        [SerializeField()]
        private Button confirm;
        
        [SerializeField()]
        private InputField nameInput;
        
        [SerializeField()]
        private GameObject restorePurchase;
        
        private string friendsInvitationTokens = string.Empty;
        
        [SerializeField()]
        private GameObject firstStep;
        
        [SerializeField()]
        private GameObject startersTabOn;
        
        [SerializeField()]
        private GameObject startersTabOff;
        
        [SerializeField()]
        private GameObject endersTabOn;
        
        [SerializeField()]
        private GameObject endersTabOff;
        
        [SerializeField()]
        private GameObject startersBackground;
        
        [SerializeField()]
        private GameObject endersBackground;
        
        /// <summary>
        /// Segment objects that TurnOnSkillSegment activates when their SkillSegment id is among
        /// the opened skills.
        /// </summary>
        [SerializeField()]
        private List<GameObject> startersAndEnder = new List<GameObject>();
        
        [SerializeField()]
        private List<GameObject> startersAndEnderSegments = new List<GameObject>();
        
        [SerializeField()]
        private Text techCount;
        
        [SerializeField()]
        private Text knowCount;
        
        [SerializeField()]
        private Text peopleCount;
        
        [SerializeField()]
        private Text moneyCount;
        
        [SerializeField()]
        private Text naturalCount;
        
        [SerializeField()]
        private Image avatarPortrait;
        
        private List<string> startersAndEnderSegmentsSaved = new List<string>();
        
        /// <summary>
        /// Type shown by the previous resource group while SelectAvatarNewUI fills the two-resource
        /// card, so the next group shows a different type; it is reset to NONE after each pass.
        /// </summary>
        private ResourceType resourceTypeAlreadyDisplayed = ResourceType.NONE;
        
        private int resourceGroupAlreadyDisplayed = -1;
        
        [SerializeField()]
        private Screen callOtherPlayers;
        
        [SerializeField()]
        private Text goldText;
        
        [SerializeField()]
        private StoreCollider storeCollider;
        
        /// <summary>
        /// Number of seconds UpdateCreateTime keeps adding frame time to createRoomTime before it
        /// ends.
        /// </summary>
        private int createRoomTimeout = 10;
        
        /// <summary>
        /// Parsed result of the last Facebook app request, read by OnAppRequestSent for its "to"
        /// field.
        /// </summary>
        private SimpleJSON.JSONNode apprequestsJSON;
        
        private float createRoomTime;
        
        /// <summary>
        /// Avatar from the last ChangeAvatarImage call; BorinPopUp reads it to label the analytics
        /// event.
        /// </summary>
        private Avatar avatarInfo;
        
        /// <summary>
        /// Room name built by ChoseAvatar or PlayGame and reused by the backend CreateGame call,
        /// the invite message and the turn-based room creation, so all of them refer to the same
        /// room.
        /// </summary>
        private string newRoomName;
        
        /// <summary>
        /// Set once a resource icon has been shown in the current group of the two-resource card,
        /// so that group shows at most one icon; cleared before the next group.
        /// </summary>
        private bool flag;
        
        /// <summary>
        /// Whether the current avatar may be played; when false, BorinPopUp and GoToSkills call Buy
        /// instead of going on.
        /// </summary>
        private bool isOpened;
        
        /// <summary>
        /// Count of recipients in the last app request; it sizes the backend game and is saved once
        /// the friends room is created.
        /// </summary>
        private int totalInvites;
        
        private int numberOfPlayersInvited;
        
        public string avatarChoseSKU;
        
        /// <summary>
        /// Running totals shown by UpdateQuantLabels, each raised in steps of 100.
        /// </summary>
        private int quantTech;

        private int quantKnow;

        private int quantPeople;

        private int quantMoney;

        private int quantNatural;
        
        /// <summary>
        /// Ids already added to the totals, so a repeated id is not counted twice.
        /// </summary>
        private List<string> alreadyConsidered = new List<string>();
        
        private Sprite pictureAvatarChosed;
        
        /// <summary>
        /// Comma-terminated list of invited recipient ids, sent with the room invite message after
        /// the backend game is created.
        /// </summary>
        private string idsToCall;
        
        /// <summary>
        /// Each mentor tip loads its text from the GameTip section of LanguageManager and passes
        /// 20f and MentorType.HELP to MentorManager.
        /// </summary>
        public void ShowMentorTip() {
            SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "CreateRoom", "Step3"), 20f, MentorType.HELP);
        }
        
        public void ShowMentorTipSecondStep() {
            SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "CreateRoom", "Step4"), 20f, MentorType.HELP);
        }
        
        /// <summary>
        /// Starters and enders each have an on tab, an off tab and a background, and exactly one
        /// side is active; ShowStarters sets the opposite pattern.
        /// </summary>
        public void ShowEnders() {
            this.startersTabOn.SetActive(false);
            this.startersTabOff.SetActive(true);
            this.endersTabOn.SetActive(true);
            this.endersTabOff.SetActive(false);
            this.startersBackground.SetActive(false);
            this.endersBackground.SetActive(true);
        }
        
        public void ShowStarters() {
            this.startersTabOn.SetActive(true);
            this.startersTabOff.SetActive(false);
            this.endersTabOn.SetActive(false);
            this.endersTabOff.SetActive(true);
            this.startersBackground.SetActive(true);
            this.endersBackground.SetActive(false);
        }
        
        private void Update() {
        }
        
        public void ShowMentorTipStarters() {
            SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "Skills", "Starter"), 20f, MentorType.HELP);
        }
        
        public void ShowMentorTipEnders() {
            SingletonMonoBehaviour<MentorManager>.Instance.OpenMentorTip(LanguageManager.LoadText("GameTip", "Skills", "Ender"), 20f, MentorType.HELP);
        }
        
        /// <summary>
        /// Runs each time the screen becomes active, so the selection returns to preChosedAvatar on
        /// every visit. The item request runs in the background and reaches OnGetItens through a
        /// callback.
        /// </summary>
        private void OnEnable() {
            NetworkConnection.Instance.GetItens(new Action<string>(this.OnGetItens));
            this.DisableBuyButton();
            // Passing true marks the preset avatar as opened, which makes the confirm button
            // interactable and lets BorinPopUp proceed without Buy.
            this.ChangeAvatarImage(this.preChosedAvatar.MyImage, this.preChosedAvatar, true, "0");
            this.avatarChoseSKU = this.preChosedAvatar.SKU;
            SingletonMonoBehaviour<PersistentData>.Instance.AvatarPicture = this.preChosedAvatar.MyImage.sprite;
            SingletonMonoBehaviour<PersistentData>.Instance.SelectedAvatarID = this.preChosedAvatar.ID;
            // In single-player, gender is saved as Male here no matter what the preset avatar's
            // gender is, and this runs after ChangeAvatarImage has saved the avatar's own gender.
            if ((SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer == false)) {
                SingletonMonoBehaviour<PersistentData>.Instance.SaveImage(this.playerChosenImage);
                SingletonMonoBehaviour<PersistentData>.Instance.SaveGender(Gender.Male);
                SingletonMonoBehaviour<PersistentData>.Instance.SaveAvatar(this.preChosedAvatar);
            }
            this.restorePurchase.SetActive(false);
        }
        
        /// <summary>
        /// Routes a player who is already logged in to Facebook without showing a confirmation.
        /// Child 0 is shown when logged out and child 1 when logged in. A logged-out player only
        /// gets the toggle. A logged-in player goes to the invite room, the other-players screen,
        /// room creation or the single-player scene.
        /// </summary>
        public void Setup() {
            Debug.Log("TESTE: AVATAR SCREEN SETUP");
            this.transform.GetChild(0).gameObject.SetActive((Facebook.Unity.FB.IsLoggedIn == false));
            this.transform.GetChild(1).gameObject.SetActive(Facebook.Unity.FB.IsLoggedIn);
            if ((Facebook.Unity.FB.IsLoggedIn == true)) {
                Debug.Log("TESTE: Logged in and isOpened");
                if ((SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer == true)) {
                    Debug.Log("TESTE: Logged is multiplayer");
                    // A null AcceptedInviteRoomName means no invite was accepted, so a room is
                    // created or the player is sent elsewhere; otherwise the named room is joined
                    // through EnterRoomCallback.
                    if ((SingletonMonoBehaviour<PersistentData>.Instance.AcceptedInviteRoomName == null)) {
                        if ((SingletonMonoBehaviour<PersistentData>.Instance.Worldwide == true)) {
                            this.ChoseAvatar();
                        } else if ((SingletonMonoBehaviour<PersistentData>.Instance.AnotherPlayers == true)) {
                            SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                            SingletonMonoBehaviour<ScreenManager>.Instance.ChangeScreen(this.anotherPlayers);
                        } else {
                            this.ChoseAvatar();
                        }
                    } else {
                        SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
                        NetworkConnection.Instance.EnterGame(SingletonMonoBehaviour<PersistentData>.Instance.AcceptedInviteRoomName, new Action<string>(this.EnterRoomCallback));
                    }
                } else {
                    Debug.Log("TESTE: NOT MULTIPLAYER, LOAD");
                    this.loading.SetActive(true);
                    // WillLoad is cleared before the scene change so the gameplay scene does not
                    // treat the session as a saved game to load.
                    SingletonMonoBehaviour<PersistentData>.Instance.WillLoad = false;
                    SceneManager.LoadScene("02_Gameplay_Scene");
                }
            }
        }
        
        /// <summary>
        /// The backend reply is opened only when result.code is 0; any other code leaves the opened
        /// skills unchanged.
        /// </summary>
        private void OnGetItens(string data) {
            JSONNode json = JSON.Parse(data);
            if ((json["result"]["code"].AsInt == 0)) {
                for (int i = 0; (i < json["result"]["data"].Count); i = (i + 1)) {
                    // ToString on a SimpleJSON string node includes the surrounding quotes, so
                    // they are removed here: a node printing as "\"X1\"" registers X1.
                    Database.Instance.SetOpenedSkill(json["result"]["data"][i]["code"].ToString().Replace("\"", string.Empty));
                }
            }
        }
        
        /// <summary>
        /// Adds 100 to one of five counters for each id not seen before, then refreshes all five
        /// labels. For example, "hc6" adds 100 to tech, and a second "hc6" changes nothing. Any id
        /// outside the four listed groups, such as "hc5" or "hc20", goes to the natural counter.
        /// </summary>
        public void UpdateQuantLabels(string id) {
            if ((alreadyConsidered.Contains(id) == false)) {
                if (((id == "hc1") 
                            || ((id == "hc6") 
                            || ((id == "hc11") 
                            || (id == "hc16"))))) {
                    quantTech = (quantTech + 100);
                }
                else if (((id == "hc2") 
                            || ((id == "hc7") 
                            || ((id == "hc12") 
                            || (id == "hc17"))))) {
                    quantKnow = (quantKnow + 100);
                }
                else if (((id == "hc3") 
                            || ((id == "hc8") 
                            || ((id == "hc13") 
                            || (id == "hc18"))))) {
                    quantMoney = (quantMoney + 100);
                }
                else if (((id == "hc4") 
                            || ((id == "hc9") 
                            || ((id == "hc14") 
                            || (id == "hc19"))))) {
                    quantPeople = (quantPeople + 100);
                }
                else {
                    quantNatural = (quantNatural + 100);
                }
                techCount.text = quantTech.ToString();
                knowCount.text = quantKnow.ToString();
                moneyCount.text = quantMoney.ToString();
                peopleCount.text = quantPeople.ToString();
                naturalCount.text = quantNatural.ToString();
                alreadyConsidered.Add(id);
            }
        }
        
        /// <summary>
        /// Only turns segments on and never off, so a segment activated earlier stays active even
        /// if its id is no longer among the opened skills.
        /// </summary>
        public void TurnOnSkillSegment() {
            for (int i = 0; (i < startersAndEnderSegments.Count); i = (i + 1)) {
                for (int j = 0; (j < Database.Instance.GetOpenedSkills().Length); j = (j + 1)) {
                    if ((Database.Instance.GetOpenedSkills()[j] == startersAndEnderSegments[i].GetComponent<SkillSegment>().id)) {
                        this.startersAndEnderSegments[i].SetActive(true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Clears the level and hard-currency labels.
        /// </summary>
        public void Init() {
            this.playerLevel.text = string.Empty;
            this.playerHardCurrency.text = string.Empty;
        }
        
        /// <summary>
        /// Compares GameObjects, not components. The entrepreneur tab shows the avatar content and
        /// deselects the skills tab; any other tab hides the avatar content and deselects the
        /// entrepreneur tab. skillsOnlyContent is not touched here.
        /// </summary>
        public void ChangeTab(AvatarTabs actualTab) {
            if ((actualTab.gameObject == entrepreneurTab.gameObject)) {
                avatarOnlyContent.SetActive(true);
                skillsTab.Deselect();
            } else {
                avatarOnlyContent.SetActive(false);
                entrepreneurTab.Deselect();
            }
        }
        
        /// <summary>
        /// Records isOpened and avatarInfo for the later BorinPopUp and GoToSkills calls, then
        /// refreshes the persisted selection and the card.
        /// </summary>
        public void ChangeAvatarImage(Image playerImage, Avatar avatarInfo, bool isOpened, string price) {
            Debug.Log(("ChangeAvatarImage: " + isOpened));
            this.isOpened = isOpened;
            this.avatarInfo = avatarInfo;
            this.SetupEntrepreneurCard(avatarInfo);
            // In single-player this SaveImage runs after the ones inside SetupEntrepreneurCard, so
            // playerChosenImage is the last image saved.
            if ((SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer == false)) {
                SingletonMonoBehaviour<PersistentData>.Instance.SaveImage(this.playerChosenImage);
            }
        }
        
        /// <summary>
        /// Calls OpenMe on every avatar whose SKU matches, duplicates included, then sets isOpened
        /// to true even when nothing matched.
        /// </summary>
        public void OpenAvatar(string sku) {
            for (int i = 0; (i < this.avatarList.Count); i = (i + 1)) {
                if ((sku == this.avatarList[i].SKU)) {
                    this.avatarList[i].OpenMe();
                }
            }
            isOpened = true;
        }
        
        /// <summary>
        /// The confirm button mirrors the avatar's isOpened flag; SelectAvatarNewUI applies the
        /// same rule.
        /// </summary>
        public void CheckConfirmButton(Avatar avatarInfo) {
            if (avatarInfo.isOpened) {
                this.confirm.interactable = true;
            } else {
                this.confirm.interactable = false;
            }
        }
        
        /// <summary>
        /// Saves the avatar's image, gender, sprite and ID to PersistentData, then redraws the card
        /// through SelectAvatarNewUI.
        /// </summary>
        public void SetupEntrepreneurCard(Avatar avatarInfo) {
            SingletonMonoBehaviour<PersistentData>.Instance.SaveImage(avatarInfo.MyImage);
            SingletonMonoBehaviour<PersistentData>.Instance.SaveGender(avatarInfo.MyGender);
            SingletonMonoBehaviour<PersistentData>.Instance.AvatarPicture = avatarInfo.MyImage.sprite;
            SingletonMonoBehaviour<PersistentData>.Instance.SelectedAvatarID = avatarInfo.ID;
            if ((SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer == false)) {
                SingletonMonoBehaviour<PersistentData>.Instance.SaveImage(avatarInfo.MyImage);
            }
            this.SelectAvatarNewUI(avatarInfo);
        }
        
        /// <summary>
        /// Chooses a card layout from the avatar's number of resources. With 2 the two-group card
        /// is used, with 1 the single-group card, and with 0 both are hidden along with the
        /// playing-character label. Any other count leaves the card as it was.
        /// </summary>
        public void SelectAvatarNewUI(Avatar avatarInfo) {
            if (avatarInfo.isOpened) {
                this.confirm.interactable = true;
            } else {
                this.confirm.interactable = false;
            }
            this.pictureAvatarChosed = avatarInfo.MyImage.sprite;
            if ((avatarInfo.Resources.Count == 2)) {
                this.playingCharacter.gameObject.SetActive(true);
                this.twoResourcesGameObject.gameObject.SetActive(true);
                this.oneResourceGameObject.gameObject.SetActive(false);
                // All icons in every group are hidden first, so icons left from a previously
                // selected avatar do not stay visible.
                for (int i = 0; (i < this.twoResourcesGameObject.transform.childCount); i = (i + 1)) {
                    for (int k = 0; (k < this.twoResourcesGameObject.transform.GetChild(i).GetComponent<AvatarResourcesGroup>().resourcesOnThisGroup.Count); k = (k + 1)) {
                        this.twoResourcesGameObject.transform.GetChild(i).GetComponent<AvatarResourcesGroup>().resourcesOnThisGroup[k].gameObject.SetActive(false);
                    }
                }
                // Gives each group one resource type, in the order the resources are enumerated.
                // With resources {A:2, B:1}, group 0 shows A with "+2" and stores A as already
                // displayed. Group 1 skips A because it matches the stored type, and shows B with
                // "+1".
                for (int h = 0; (h < this.twoResourcesGameObject.transform.childCount); h = (h + 1)) {
                    foreach (KeyValuePair<ResourceType, int> pair in avatarInfo.Resources) {
                        for (int a = 0; (a < this.twoResourcesGameObject.transform.GetChild(h).GetComponent<AvatarResourcesGroup>().resourcesOnThisGroup.Count); a = (a + 1)) {
                            if (((this.twoResourcesGameObject.transform.GetChild(h).GetComponent<AvatarResourcesGroup>().resourcesOnThisGroup[a].GetComponent<AvatarResources>().myType != this.resourceTypeAlreadyDisplayed) 
                                        && ((this.twoResourcesGameObject.transform.GetChild(h).GetComponent<AvatarResourcesGroup>().resourcesOnThisGroup[a].GetComponent<AvatarResources>().myType == pair.Key) 
                                        && (this.flag == false)))) {
                                this.resourceTypeAlreadyDisplayed = pair.Key;
                                this.flag = true;
                                this.twoResourcesGameObject.transform.GetChild(h).GetComponent<AvatarResourcesGroup>().resourcesOnThisGroup[a].gameObject.SetActive(true);
                                this.twoResourcesGameObject.transform.GetChild(h).GetComponent<AvatarResourcesGroup>().quantity.text = ("+" + pair.Value.ToString());
                                // Turns the enum name into a localization key: only the first
                                // letter stays upper case, so a value named ABC looks up "Abc" in
                                // the General section.
                                char[] arr = pair.Key.ToString().ToLower().ToCharArray();
                                arr[0] = Convert.ToChar(arr[0].ToString().ToUpper());
                                string resourceName = new string(arr);
                                this.twoResourcesGameObject.transform.GetChild(h).GetComponent<AvatarResourcesGroup>().resourceName.text = LanguageManager.LoadText("General", resourceName);
                            }
                        }
                    }
                    this.flag = false;
                }
                // Reset so the next call does not skip the type shown by this avatar's last group.
                this.resourceTypeAlreadyDisplayed = ResourceType.NONE;
            } else if ((avatarInfo.Resources.Count == 1)) {
                this.playingCharacter.gameObject.SetActive(true);
                this.oneResourceGameObject.gameObject.SetActive(true);
                this.twoResourcesGameObject.gameObject.SetActive(false);
                // Each icon in the single group is shown only when its type matches the one
                // resource and hidden otherwise. The quantity here has spaces around the plus
                // sign, as in " + 3".
                foreach (KeyValuePair<ResourceType, int> pair in avatarInfo.Resources) {
                    for (int j = 0; (j < this.oneResourceGameObject.GetComponent<AvatarResourcesGroup>().resourcesOnThisGroup.Count); j = (j + 1)) {
                        if ((this.oneResourceGameObject.GetComponent<AvatarResourcesGroup>().resourcesOnThisGroup[j].GetComponent<AvatarResources>().myType == pair.Key)) {
                            this.oneResourceGameObject.GetComponent<AvatarResourcesGroup>().resourcesOnThisGroup[j].gameObject.SetActive(true);
                            this.oneResourceGameObject.GetComponent<AvatarResourcesGroup>().quantity.text = (" + " + pair.Value.ToString());
                            char[] arr = pair.Key.ToString().ToLower().ToCharArray();
                            arr[0] = Convert.ToChar(arr[0].ToString().ToUpper());
                            string resourceName = new string(arr);
                            this.oneResourceGameObject.GetComponent<AvatarResourcesGroup>().resourceName.text = LanguageManager.LoadText("General", resourceName);
                        } else {
                            this.oneResourceGameObject.GetComponent<AvatarResourcesGroup>().resourcesOnThisGroup[j].gameObject.SetActive(false);
                        }
                    }
                }
            } else if ((avatarInfo.Resources.Count == 0)) {
                this.playingCharacter.gameObject.SetActive(false);
                this.twoResourcesGameObject.gameObject.SetActive(false);
                this.oneResourceGameObject.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// Confirm action for the chosen avatar. An avatar that is not opened goes to Buy. For an
        /// opened avatar it logs an analytics event, then joins the accepted invite room, opens the
        /// other-players screen, asks the player to confirm before ChoseAvatar, or loads the
        /// single-player scene. It then destroys the ad banner.
        /// </summary>
        public void BorinPopUp() {
            if ((this.isOpened == true)) {
                // The implicit bool test is false when avatarInfo is unset, and the event then
                // uses the free1 label.
                if (avatarInfo) {
                    Prime31.FlurryAnalytics.logEvent(("[avatar] Avatar " + this.avatarInfo.SKU));
                } else {
                    Prime31.FlurryAnalytics.logEvent("[avatar] Avatar free1");
                }
                if ((SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer == true)) {
                    if ((SingletonMonoBehaviour<PersistentData>.Instance.AcceptedInviteRoomName == null)) {
                        if ((SingletonMonoBehaviour<PersistentData>.Instance.Worldwide == true)) {
                            // OK runs ChoseAvatar; No runs an empty handler, so the popup closes
                            // and the player stays on this screen.
                            SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("InitialScreen", "LetsStart"), new System.Action(this.ChoseAvatar), LanguageManager.LoadText("General", "Ok"), new System.Action(this.IamReallyDumbAndIdontWantToPlay), LanguageManager.LoadText("General", "No"), PopupType.Generic);
                        } else if ((SingletonMonoBehaviour<PersistentData>.Instance.AnotherPlayers == true)) {
                            SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                            SingletonMonoBehaviour<ScreenManager>.Instance.ChangeScreen(anotherPlayers);
                        } else {
                            SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("InitialScreen", "LetsStart"), new System.Action(this.ChoseAvatar), LanguageManager.LoadText("General", "Ok"), new System.Action(this.IamReallyDumbAndIdontWantToPlay), LanguageManager.LoadText("General", "No"), PopupType.Generic);
                        }
                    } else {
                        SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
                        NetworkConnection.Instance.EnterGame(SingletonMonoBehaviour<PersistentData>.Instance.AcceptedInviteRoomName, new Action<string>(this.EnterRoomCallback));
                    }
                } else {
                    this.loading.SetActive(true);
                    SingletonMonoBehaviour<PersistentData>.Instance.WillLoad = false;
                    SceneManager.LoadScene("02_Gameplay_Scene");
                }
                SingletonMonoBehaviour<AdMobAdsManager>.Instance.destroyBanner();
            } else {
                Buy();
            }
        }
        
        public void IamReallyDumbAndIdontWantToPlay() {
        }
        
        /// <summary>
        /// With Worldwide set, a backend game is created for PersistentData.NumberOfPlayers players
        /// and the result goes to CreateRoomCallback. With AnotherPlayers set, it only logs.
        /// Otherwise PlayGame starts the friend-invite flow.
        /// </summary>
        public void ChoseAvatar() {
            Debug.Log("TESTE: Chose Avatar");
            if ((SingletonMonoBehaviour<PersistentData>.Instance.Worldwide == true)) {
                Debug.Log("TESTE: Worldwide");
                // The name is RoomName, "&", PlayerName, "-" and a random number below 100000
                // padded to six digits. For RoomName "R", PlayerName "P" and a random 42, it gives
                // "R&P-000042".
                this.newRoomName = ((((SingletonMonoBehaviour<PersistentData>.Instance.RoomName + "&") 
                            + (SingletonMonoBehaviour<PersistentData>.Instance.PlayerName + "-")) 
                            + UnityEngine.Random.Range(0, 100000).ToString("D6")));
                NetworkConnection.Instance.CreateGame(this.newRoomName, Utils.GetGameMaxRounds(SingletonMonoBehaviour<PersistentData>.Instance.ChosenGameType), SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers, new System.Action<string>(this.CreateRoomCallback));
            } else if ((SingletonMonoBehaviour<PersistentData>.Instance.AnotherPlayers == true)) {
                Debug.Log("TESTE: Another Players");
            } else {
                this.PlayGame();
            }
        }
        
        /// <summary>
        /// Refuses to continue while the name field is empty or still holds the localized "Name"
        /// placeholder. An opened avatar switches to the skills view; a locked one goes to Buy.
        /// </summary>
        public void GoToSkills() {
            if (((string.IsNullOrEmpty(this.nameInput.text) == true) 
                        || ((this.nameInput.text == LanguageManager.LoadText("General", "Name")) == true))) {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "ChooseName"), "Ok", PopupType.Generic);
            } else {
                if ((this.isOpened == true)) {
                    this.arrowText.text = LanguageManager.LoadText("General", "Skills");
                    this.skillsOnlyContent.SetActive(true);
                    this.avatarOnlyContent.SetActive(false);
                } else {
                    this.Buy();
                }
            }
        }
        
        /// <summary>
        /// Switches back from the skills view to the avatar view and relabels the arrow.
        /// </summary>
        public void GoToAvatars() {
            this.arrowText.text = LanguageManager.LoadText("General", "Entrepreneur");
            this.skillsOnlyContent.SetActive(false);
            this.avatarOnlyContent.SetActive(true);
        }
        
        /// <summary>
        /// Builds a fresh room name in the same format as ChoseAvatar, resets the create timer and
        /// opens a Facebook app request whose data field carries the room name. Its result arrives
        /// in OnAppRequestSent.
        /// </summary>
        public void PlayGame() {
            Debug.Log("TESTE: PLAY GAME");
            string roomName = GameMultiplayerClient.Instance.Client.NewRoomName;
            this.newRoomName = ((((SingletonMonoBehaviour<PersistentData>.Instance.RoomName + "&") 
                            + (SingletonMonoBehaviour<PersistentData>.Instance.PlayerName + "-")) 
                            + UnityEngine.Random.Range(0, 100000).ToString("D6")));
            this.createRoomTime = 0f;
            Facebook.Unity.FB.AppRequest("Deed - The Game", null, null, null, null, newRoomName, "Deed - The Game", this.OnAppRequestSent);
        }
        
        /// <summary>
        /// Adds frame time to createRoomTime once per frame until createRoomTimeout seconds have
        /// passed; StopAllCoroutines in CreateRoomCallbackWithFriends also ends it.
        /// </summary>
        private IEnumerator UpdateCreateTime() {
            while ((this.createRoomTime < this.createRoomTimeout)) {
                this.createRoomTime = (this.createRoomTime + Time.deltaTime);
                yield return 0;
            }
        }
        
        /// <summary>
        /// Handles the backend reply to CreateGame for the invite flow. On code 0 it sends message
        /// code "5" to idsToCall with the room name and the current Facebook user id, then creates
        /// the turn-based room. Other codes show a connection-problem popup.
        /// </summary>
        private void CreateRoomCallbackWithFriends(string data) {
            JSONNode node = JSON.Parse(data);
            SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
            // Stopping coroutines before StartCoroutine ends the running create timer without
            // cancelling the room coroutine started next.
            this.StopAllCoroutines();
            if ((node["result"]["code"].AsInt == 0)) {
                NetworkConnection.Instance.SendMessageByCode(this.idsToCall, "5", new Action<string>(this.SendMessageByCodeCallback), this.newRoomName, Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
                this.StartCoroutine(this.CreateRoomPhotonWithFriends());
            } else {
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }
        
        /// <summary>
        /// Reads the recipients from the raw app-request result and sizes the backend game from
        /// them. For a "to" value of 11,22 it sets numberOfPlayersInvited to 2 and idsToCall to
        /// "11,22,". Without a "to" field, a public match uses NumberOfPlayers and a private match
        /// returns to GameModeScreen with an error popup.
        /// </summary>
        private void OnAppRequestSent(Facebook.Unity.IAppRequestResult result) {
            Debug.Log("TESTE: OnAppRequestSent");
            this.idsToCall = string.Empty;
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
            apprequestsJSON = JSON.Parse(result.RawResult);
            string requestIdsString = ((string)(apprequestsJSON["to"]));
            if ((requestIdsString != null)) {
                string[] arr = requestIdsString.Split(new char[] {
                            ','});
                this.numberOfPlayersInvited = arr.Length;
                string ids = string.Empty;
                for (int i = 0; (i < numberOfPlayersInvited); i = (i + 1)) {
                    // Quotes are removed from each id, and every id, the last one included, is
                    // followed by a comma.
                    ids = (ids + (arr[i].ToString().Replace("\"", string.Empty) + ","));
                }
                this.idsToCall = ids;
                // A private match always sizes the game by the number of invited recipients.
                if ((SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch == true)) {
                    SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
                    this.StartCoroutine(this.UpdateCreateTime());
                    NetworkConnection.Instance.CreateGame(this.newRoomName, Utils.GetGameMaxRounds(SingletonMonoBehaviour<PersistentData>.Instance.ChosenGameType), numberOfPlayersInvited, new Action<string>(this.CreateRoomCallbackWithFriends));
                } else {
                    SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
                    this.StartCoroutine(this.UpdateCreateTime());
                    if ((ids != string.Empty)) {
                        NetworkConnection.Instance.CreateGame(this.newRoomName, Utils.GetGameMaxRounds(SingletonMonoBehaviour<PersistentData>.Instance.ChosenGameType), numberOfPlayersInvited, new Action<string>(this.CreateRoomCallbackWithFriends));
                    } else {
                        NetworkConnection.Instance.CreateGame(this.newRoomName, Utils.GetGameMaxRounds(SingletonMonoBehaviour<PersistentData>.Instance.ChosenGameType), SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers, new Action<string>(this.CreateRoomCallbackWithFriends));
                    }
                }
            } else {
                if ((SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch == false)) {
                    SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
                    this.StartCoroutine(this.UpdateCreateTime());
                    NetworkConnection.Instance.CreateGame(this.newRoomName, Utils.GetGameMaxRounds(SingletonMonoBehaviour<PersistentData>.Instance.ChosenGameType), SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers, new Action<string>(this.CreateRoomCallbackWithFriends));
                } else {
                    SingletonMonoBehaviour<ScreenManager>.Instance.ChangeScreen(SingletonMonoBehaviour<ScreenManager>.Instance.GetScreenTypeOf(typeof(GameModeScreen)));
                    SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
                }
            }
            // Runs at the end of every path, after each CreateGame call has been issued.
            SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
        }
        
        private void SendMessageByCodeCallback(string data) {
            Debug.Log(("SEND MESSAGE BY CODE data: " + data));
        }
        
        private void AbandonGameCallback(string data) {
            Debug.Log(("GAME ABANDON data: " + data));
        }
        
        /// <summary>
        /// Connects the multiplayer client if needed, then polls once per frame until it reaches
        /// JoinedLobby; the loop has no other exit. Success saves the invited count. On failure a
        /// popup's Yes action starts the coroutine again, which repeats the connect and wait.
        /// </summary>
        private IEnumerator CreateRoomPhotonWithFriends() {
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(120f);
            if ((GameMultiplayerClient.Instance.Client.IsConnected == false)) {
                GameMultiplayerClient.Instance.Connect();
            }
            while ((GameMultiplayerClient.Instance.ClientState != ClientState.JoinedLobby)) {
                yield return 0;
            }
            // The room size is PersistentData.NumberOfPlayers, not the invite count, and the third
            // argument is true only for a non-private match.
            if ((GameMultiplayerClient.Instance.Client.CreateTurbasedRoom(this.newRoomName, SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers, (SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch == false)) == true)) {
                SingletonMonoBehaviour<PersistentData>.Instance.SaveNumberOfPlayersInvited(numberOfPlayersInvited);
                GameAchievements.CreatedMultiplayerGame();
            } else {
                SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("AvatarChoseScreen", "EnterRoomError"), () => {
                    this.StartCoroutine(this.CreateRoomPhotonWithFriends());
                }, "Yes", true, PopupType.Generic);
            }
        }
        
        /// <summary>
        /// Handles the backend reply for a Worldwide game: code 0 starts the room coroutine, and
        /// any other code shows a connection-problem popup.
        /// </summary>
        private void CreateRoomCallback(string data) {
            JSONNode node = JSON.Parse(data);
            if ((node["result"]["code"].AsInt == 0)) {
                SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
                this.StartCoroutine(this.CreateRoomPhoton());
            } else {
                SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }
        
        /// <summary>
        /// Same connect, wait and create steps as the friends version. On success it shows the
        /// loading object, saves NumberOfPlayers as the invited count and clears WillLoad; failure
        /// offers a retry the same way.
        /// </summary>
        private IEnumerator CreateRoomPhoton() {
            SingletonMonoBehaviour<PleaseWait>.Instance.Show(120f);
            if ((GameMultiplayerClient.Instance.Client.IsConnected == false)) {
                GameMultiplayerClient.Instance.Connect();
            }
            while ((GameMultiplayerClient.Instance.ClientState != ClientState.JoinedLobby)) {
                yield return 0;
            }
            if ((GameMultiplayerClient.Instance.Client.CreateTurbasedRoom(this.newRoomName, SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers, (SingletonMonoBehaviour<PersistentData>.Instance.CreatePrivateMatch == false)) == true)) {
                this.loading.SetActive(true);
                SingletonMonoBehaviour<PersistentData>.Instance.SaveNumberOfPlayersInvited(SingletonMonoBehaviour<PersistentData>.Instance.NumberOfPlayers);
                SingletonMonoBehaviour<PersistentData>.Instance.WillLoad = false;
                GameAchievements.CreatedMultiplayerGame();
            } else {
                SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("AvatarChoseScreen", "EnterRoomError"), () => {
                    this.StartCoroutine(this.CreateRoomPhoton());
                }, "Yes", true, PopupType.Generic);
            }
        }
        
        /// <summary>
        /// On code 0 it enters the accepted invite room, passing the backend's result.user_id as a
        /// string. Any other code shows a connection-problem popup.
        /// </summary>
        private void EnterRoomCallback(string data) {
            JSONNode node = JSON.Parse(data);
            if ((node["result"]["code"].AsInt == 0)) {
                SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                this.loading.SetActive(true);
                SingletonMonoBehaviour<PersistentData>.Instance.WillLoad = false;
                GameMultiplayerClient.Instance.EnterRoom(SingletonMonoBehaviour<PersistentData>.Instance.AcceptedInviteRoomName, node["result"]["user_id"].AsInt.ToString());
                Debug.Log(("Backend: " + node["result"]["message"].ToString()));
            } else {
                SingletonMonoBehaviour<PleaseWait>.Instance.Hide();
                SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
            }
        }
        
        public void EnableSelectButton() {
        }
        
        public void EnableBuyButton() {
            
        }
        
        public void DisableBuyButton() {
            
        }

        /// <summary>
        /// Shows a wait overlay for every SKU except free1 and free2; the free SKUs pass through
        /// with no visible change.
        /// </summary>
        public void Buy() {
            if (this.avatarChoseSKU != "free1" && this.avatarChoseSKU != "free2") {
                SingletonMonoBehaviour<PleaseWait>.Instance.Show(false);
            }
        }
        
        /// <summary>
        /// Hands the current avatar selection to the store collider.
        /// </summary>
        public void NextStep() {
            storeCollider.SelectAvatar();
        }
        
        public void FirstStep() {
            firstStep.SetActive(true);
        }
    }
}
