/*
 * Drives one card in a collection album. Setup stores the card's text and id, loads its sprite
 * from a shared asset bundle and calls SetMe. SetMe opens the card if the business is completed or
 * show mode is on, and otherwise dims it, unlocking it for a logged-in player whose bought list
 * holds the id. A locked card can be bought with hard currency after a confirmation popup. An open
 * card can be enlarged on the album screen or shared to Facebook, where the first share of each
 * card pays one gold and is remembered in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

namespace ProjectParadise
{
	public class AlbumCard : MonoBehaviour 
	{

		#region Enum
		/// <summary>
		/// NOT_OPEN cards show the overlay and, for logged-in players, the buy button; MaximizeMe
		/// only acts on OPEN cards.
		/// </summary>
		enum AlbumCardState
		{
			NOT_OPEN,
			OPEN
		}
		#endregion

		#region Serialize Parameters
		[SerializeField] private Image image;
		[SerializeField] private Text titleText;
		[SerializeField] private GameObject descriptionBox;
		[SerializeField] private Text descriptionText;
		[SerializeField] private GameObject alpha;
		[SerializeField] private GameObject buyButton;
		/// <summary>
		/// Hard-currency cost, compared in BuyThisItem and subtracted in Purchased.
		/// </summary>
		[SerializeField] private int price;
		[SerializeField] private GameObject unlockedAlpha;
		#endregion

		#region Private Parameters
		private string title;
		private string description;
		private string id;
		private int order;
		/// <summary>
		/// True while the card's children are active; ShowContent and HideContent check it to skip
		/// repeated calls.
		/// </summary>
		private bool visible = false;
		/// <summary>
		/// When true, SetMe opens the card even if the business is not completed.
		/// </summary>
		private bool showMode = false;
		private AlbumCardState myState = AlbumCardState.NOT_OPEN;
		/// <summary>
		/// Whether the next successful share pays one gold; cleared when the id is found in the
		/// stored shared list or after a rewarded share.
		/// </summary>
		private bool giveGold = true;
		#endregion
		
		#region Getters And Setters
		public int Order
		{
			get{return this.order;}
		}
		#endregion

		#region Setup Functions
		/// <summary>
		/// Needs the shared business-card asset bundle to be loaded. If no sprite matches the id
		/// plus the fixed suffix, a second lookup prepends "0", so an id of "7" is retried as "07".
		/// </summary>
		public void Setup(string title, string description, string id, int order)
		{
			this.title = title;
			this.description = description;
			this.id = id;
			this.order = order;
			titleText.text = this.title;
			descriptionText.text = this.description;

			image.sprite = SingletonMonoBehaviour<PersistentData>.Instance.AssetBundleBusinessCard.LoadAsset(this.id + "_negocio", typeof(Sprite)) as Sprite;
			if(image.sprite == null)
			{
				image.sprite = SingletonMonoBehaviour<PersistentData>.Instance.AssetBundleBusinessCard.LoadAsset("0" + this.id + "_negocio", typeof(Sprite)) as Sprite;
			}
			SetMe();
			this.visible = true;
		}
		
		/// <summary>
		/// Same as the other overload but also sets showMode before SetMe, so it counts in the open
		/// check; the four-argument version leaves showMode as it was.
		/// </summary>
		public void Setup(string title, string description, string id, int order, bool showMode)
		{
			this.title = title;
			this.description = description;
			this.id = id;
			this.order = order;
			this.showMode = showMode;
			titleText.text = this.title;
			descriptionText.text = this.description;

			image.sprite = SingletonMonoBehaviour<PersistentData>.Instance.AssetBundleBusinessCard.LoadAsset(this.id + "_negocio", typeof(Sprite)) as Sprite;
			if(image.sprite == null)
			{
				image.sprite = SingletonMonoBehaviour<PersistentData>.Instance.AssetBundleBusinessCard.LoadAsset("0" + this.id + "_negocio", typeof(Sprite)) as Sprite;
			}
			SetMe();
			this.visible = true;
		}

		/// <summary>
		/// Resets to the locked look first, then opens the card if it qualifies. The bought-list
		/// branch sets the state and white colours and hides the buy button and overlay, but,
		/// unlike Open, leaves the description box hidden.
		/// </summary>
		private void SetMe()
		{
			NotOpen();
			if (SingletonMonoBehaviour<PersistentData>.Instance.IsBusinessCompleted(this.id) || showMode)
			{
				if(PlayerPrefs.HasKey("BUSINESS_SHARED"))
				{
					string sharedBusiness = PlayerPrefs.GetString("BUSINESS_SHARED");
					// Splitting "3,12" gives {"3","12"}; an id of "12" matches exactly, while an
					// id of "1" does not.
					string[] businessVector = sharedBusiness.Split(',');
					for(int i = 0; i < businessVector.Length; i++)
					{
						if(id == businessVector[i])
						{
							giveGold = false;
						}
					}
				}
				Open();
			}
			else
			{
				titleText.color = Color.gray;
				descriptionText.color = Color.gray;

				// Only logged-in players have a bought list checked; on a match the gray colours
				// set above are restored to white.
				if (FB.IsLoggedIn) 
				{
					for (int i = 0; i < SingletonMonoBehaviour<PersistentData>.Instance.BusinessBoughtList.Length; i++) 
					{
						if (SingletonMonoBehaviour<PersistentData>.Instance.BusinessBoughtList[i] == id) 
						{
							myState = AlbumCardState.OPEN;
							buyButton.SetActive (false);
							alpha.SetActive (false);
							titleText.color = Color.white;
							descriptionText.color = Color.white;
						}	
					}
				}
			}	

			this.visible = true;
		}
		#endregion

		#region Open Card
		private void Open()
		{
			myState = AlbumCardState.OPEN;
			descriptionBox.SetActive(true);
			buyButton.SetActive(false);
			alpha.SetActive(false);		
		}
		
		/// <summary>
		/// The buy button appears only while logged in to Facebook; the description box is hidden
		/// and the overlay shown either way.
		/// </summary>
		private void NotOpen()
		{
			myState = AlbumCardState.NOT_OPEN;

			if (FB.IsLoggedIn) {
				buyButton.SetActive (true);
			} else {
				buyButton.SetActive (false);
			}

			descriptionBox.SetActive(false);
			alpha.SetActive(true);
		}
		#endregion
		
		#region Screen movement
		/// <summary>
		/// Re-enables every direct child and reruns SetMe, so ownership changes made while hidden
		/// are picked up.
		/// </summary>
		public void ShowContent()
		{
			if(!this.visible)
			{
				for(int i = 0; i < this.transform.childCount; i++)
				{
					this.transform.GetChild(i).gameObject.SetActive(true);
				}
				SetMe();
				this.visible = true;
			}
		}

		/// <summary>
		/// Deactivates only the children, not the card object itself, so this component stays
		/// active.
		/// </summary>
		public void HideContent()
		{
			if(this.visible)
			{
				for(int i = 0; i < this.transform.childCount; i++)
				{
					this.transform.GetChild(i).gameObject.SetActive(false);
				}
				this.visible = false;
			}
		}
		#endregion
		
		#region Share Business
		/// <summary>
		/// Posts a share whose picture link is built from the card id and whose caption is the
		/// localized concluded text plus the title; the result arrives in CallbackFacebookShare.
		/// </summary>
		public void FacebookShare()
		{
			System.Uri linkName = new System.Uri("http://www.studio.example/games/");
			System.Uri linkPicture = new System.Uri("https://cards-storage.example/cards/" + this.id + "_negocio.png");
			FB.FeedShare(string.Empty, linkName, LanguageManager.LoadText("Album","Concluded") + ": " + this.title,LanguageManager.LoadText("Album","Download"), string.Empty, linkPicture, string.Empty, CallbackFacebookShare);
		}

		/// <summary>
		/// Parses the result's string form as JSON. Unless its cancelled field is "true", a share
		/// pays one gold while giveGold holds, then appends the id to the comma-separated
		/// PlayerPrefs list so the reward is not paid again after a restart; a stored "3" becomes
		/// "3,12" after sharing card 12.
		/// </summary>
		private void CallbackFacebookShare(IShareResult data)
		{
			if (data.ToString() != string.Empty)
			{
				var json = SimpleJSON.JSON.Parse (data.ToString ());

				string cancelled = (string)json["cancelled"];

				if (cancelled != "true" && giveGold) 
				{
					Prime31.FlurryAnalytics.logEvent("[album] first share: " + id);
					int myShareGold = Database.Instance.GetHardCurrency () + 1;
					Database.Instance.SetHardCurrency (myShareGold);

					SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty,string.Format(LanguageManager.LoadText("Popup" , "EarnedGold") , 1), GoldCallback, "OK" , PopupType.Generic , true);

					SingletonMonoBehaviour<TopLayer>.Instance.UpdateDataOnTop();

					if(PlayerPrefs.HasKey("BUSINESS_SHARED"))
					{
						string businessShared = PlayerPrefs.GetString("BUSINESS_SHARED");
						PlayerPrefs.SetString("BUSINESS_SHARED", businessShared + "," + id);
					}
					else
					{
						PlayerPrefs.SetString("BUSINESS_SHARED", id);
					}
					giveGold = false;
				}
				else
				{
					Prime31.FlurryAnalytics.logEvent("[album] share again: " + id);
				}
			}
		}

		/// <summary>
		/// Empty handler passed to the reward popup.
		/// </summary>
		private void GoldCallback()
		{
			
		}
		#endregion
		
		#region Open Business Card
		/// <summary>
		/// Locked cards ignore this; the album screen is found by its object name on each call.
		/// </summary>
		public void MaximizeMe()
		{	
			if(myState == AlbumCardState.OPEN)
			{
				GameObject.Find("AlbumScreen").GetComponent<AlbumScreen>().MaximizeCard(image, giveGold, id, title);
			}
		}

		public void ShowPopUp()
		{
			SingletonMonoBehaviour<PopUpManager>.Instance.Open(LanguageManager.LoadText("Album", "PopupOpenBusinessTitle"), LanguageManager.LoadText("Album", "PopUpOpenBusiness"), "OK", PopupType.Generic);
		}
		#endregion

		#region Purchase
		/// <summary>
		/// Only checks the balance; the currency is deducted in Purchased, which runs when the
		/// player confirms the popup.
		/// </summary>
		public void BuyThisItem()
		{
			if (Database.Instance.GetHardCurrency() >= price) 
			{
				Prime31.FlurryAnalytics.logEvent ("[album] wanted to buy the card: " + id);
				SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, string.Format(LanguageManager.LoadText("Album" , "Popup") , price), Purchased, LanguageManager.LoadText("General","Yes"), true, PopupType.Album);
			} 
			else 
			{
				Prime31.FlurryAnalytics.logEvent ("[album] do not have money for buy the card: " + id);
				SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup" , "BuyGold"), GoToBuyGold , "OK"  , PopupType.Generic);
			}
		}

		/// <summary>
		/// For logged-in players, builds a list from the current non-empty bought entries, each
		/// followed by a comma, then appends a comma and this id and sends it to the server. The
		/// same string, empty when logged out, is passed to PersistentData. The card is then
		/// unlocked, price is subtracted from hard currency, the business is marked completed, and
		/// the top bar and album values are refreshed.
		/// </summary>
		private void Purchased()
		{
			string newBusinessBought = string.Empty;

			if (FB.IsLoggedIn) 
			{
				for (int i = 0; i < SingletonMonoBehaviour<PersistentData>.Instance.BusinessBoughtList.Length; i++)
				{
					if (SingletonMonoBehaviour<PersistentData>.Instance.BusinessBoughtList [i] != string.Empty)
					{
						newBusinessBought += SingletonMonoBehaviour<PersistentData>.Instance.BusinessBoughtList [i] + ",";
					}
				}
				newBusinessBought += "," + id;
				NetworkConnection.Instance.SetBusinessBought(newBusinessBought);
			}
			myState = AlbumCardState.OPEN;
			SingletonMonoBehaviour<PersistentData>.Instance.GetBusinessBoughtList(newBusinessBought);
			buyButton.SetActive(false);
			alpha.SetActive(false);
			titleText.color = Color.white;
			descriptionBox.SetActive(true);
			descriptionText.color = Color.white;
			Prime31.FlurryAnalytics.logEvent("[album] buy card: " + id);
			AudioController.Play("0045_cash_register_9");

			int myCoins = Database.Instance.GetHardCurrency() - price;
			Database.Instance.SetHardCurrency(myCoins);

			SingletonMonoBehaviour<PersistentData>.Instance.AddBusinessCompleted(this.id);
			SingletonMonoBehaviour<TopLayer>.Instance.UpdateDataOnTop();
			SingletonMonoBehaviour<AlbumManager>.Instance.UpdateCardsValue();
		}

		private void GoToBuyGold()
		{
			GameObject.Find("AlbumScreen").GetComponent<AlbumScreen>().GoToBuyGold();
		}
		#endregion

		#region Private functions
		/// <summary>
		/// Enlarges the card to 1.2 scale and hides its dark overlay.
		/// </summary>
		public void SelectCard()
		{
			if(unlockedAlpha != null)
			{
				unlockedAlpha.SetActive(false);
				unlockedAlpha.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			}
			this.gameObject.transform.localScale = new Vector3 (1.2f, 1.2f, 1.2f);
		}

		/// <summary>
		/// Restores scale 1 and shows the overlay as a 70% opaque dark gray.
		/// </summary>
		public void UnselectCard()
		{
			if(unlockedAlpha != null)
			{
				unlockedAlpha.SetActive(true);
				unlockedAlpha.GetComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f, 0.7f);
			}
			this.gameObject.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);

		}
		#endregion
	}
}
