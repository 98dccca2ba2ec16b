/*
 * A singleton screen that grants each enabled ender's value as extra resources. At Start it builds
 * the list of ender ids. In multiplayer it reads them from the local player's stored enders, or
 * else collects the opened skills and stores them. Offline it always uses the opened skills.
 * SendTerritoryResources goes through the enabled cells in order, flies an icon to the matching
 * TerritoryPanel counter and adds the cell's value to that resource in every player's territory.
 * It then slides the panel away and ends in CloseEnders, which runs the callback saved by
 * ShowEndersScreen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

namespace ProjectParadise{
	public class EndersScreen : SingletonMonoBehaviour<EndersScreen> {
		[SerializeField]
		private List<EnderCell> _listCell = new List<EnderCell>();

		[SerializeField]
		private GameObject _panelEnders;
		
		[SerializeField]
        private GameObject _talentObject;

		[SerializeField]
        private Canvas _canvas;
		[SerializeField]
		private Sprite _resourceTechnology;
		[SerializeField]
		private Sprite _resourceNatural;
		[SerializeField]
		private Sprite _resourceKnowledge;
		[SerializeField]
		private Sprite _resourceTalent;
		[SerializeField]
		private Sprite _resourcePeople;
		[SerializeField]
		private Transform _anchor;
		[SerializeField]
		private Transform _territoryPanel;
		[SerializeField]
		private GameObject _backgroundTerritory;
		/// <summary>
		/// These are the ids whose cells EnableEnders switches on. FillEndersToTest keeps them free
		/// of duplicates.
		/// </summary>
		private List<string> _listIds = new List<string> ();
		/// <summary>
		/// A one-shot continuation, cleared by CloseEnders after it runs.
		/// </summary>
		private UnityAction _nextAction;

		public List<EnderCell> Enders{ get{return _listCell;} }

		void Start(){
			if ( PersistentData.Instance.IsMultiplayer ) {
				string endersList = GameMultiplayerClient.Instance.GetLocalPlayerEnders();
				// Null means this player has nothing stored yet. The list is built from opened
				// skills and saved, so later reads return the same ids.
				if ( endersList == null ){
					FillEndersToTest();
					GameMultiplayerClient.Instance.SetLocalPlayerEnders(Utils.SerializeClass(_listIds));
				}
				else {
					_listIds = Utils.DeserializeClass<List<string>>(endersList);
				}
			}
			else {
				FillEndersToTest();
			}
		}

		private void FillEndersToTest(){
            foreach( string id in Database.Instance.GetOpenedSkills() ) {
                if ( _listIds.Contains(id) ) continue;

                _listIds.Add(id);
            }
		}

		public void ShowEndersScreen(UnityAction action){
			_nextAction = action;

			CloseEnders();
		}

		/// <summary>
		/// It clears every cell first. In the tutorial only the first cell is enabled, which
		/// assumes the list holds at least one cell. Otherwise every cell whose IdEnder appears in
		/// _listIds is enabled.
		/// </summary>
		private void EnableEnders(){
			DisableEnders();
			if ( PersistentData.Instance.IsTutorial ) {
				_listCell[0].EnableEnder();
				return;
			}
			
			foreach(string id in _listIds){
				foreach(EnderCell cell in _listCell){
					if ( cell.IdEnder == id ){
						cell.EnableEnder();
					}
				}
			}
		}

		private void DisableEnders(){
			foreach(EnderCell cell in _listCell){
				cell.DisableEnder();	
			}
		}
		
		private void CallSendResources(){
			if ( !PersistentData.Instance.IsTutorial ) {
				StartCoroutine(SendTerritoryResources());
			}
		}

		public void TutorialSendTerritoryResources () {
			StartCoroutine(SendTerritoryResources());
		}
		
		private IEnumerator SendTerritoryResources(){
			yield return new WaitForSeconds(2f);
			foreach(EnderCell enderCell in _listCell){
				if (enderCell.IsEnabledEnder){

	                GameObject resource = (GameObject)Instantiate(_talentObject, enderCell.IconReource.transform.position, enderCell.IconReource.transform.rotation);	
	                resource.transform.SetParent(_canvas.transform);
	                AudioController.Play("0038_wire_whoosh");

					// The icon is chosen by lowercase substring in a fixed order. A name matching
					// none of the five gets no flight, but the value is still added below by exact
					// name.
					if(enderCell.ResourceName.ToLower().Contains("technology")){					
						resource.GetComponent<Image>().sprite = _resourceTechnology;
						resource.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<TerritoryPanel>.Instance.Technology.transform.position, 3, "+"+  enderCell.ValueEnder);
					} else if(enderCell.ResourceName.ToLower().Contains("knowledge")){
						resource.GetComponent<Image>().sprite = _resourceKnowledge;
						resource.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<TerritoryPanel>.Instance.Knowledge.transform.position, 3, "+" + enderCell.ValueEnder);
					} else if(enderCell.ResourceName.ToLower().Contains("talent")){
						resource.GetComponent<Image>().sprite =	_resourceTalent;
						resource.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<TerritoryPanel>.Instance.Talent.transform.position, 3, "+"+ enderCell.ValueEnder);
					} else if(enderCell.ResourceName.ToLower().Contains("people")){
						resource.GetComponent<Image>().sprite = _resourcePeople;
						resource.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<TerritoryPanel>.Instance.People.transform.position, 3, "+" + enderCell.ValueEnder);
					} else if(enderCell.ResourceName.ToLower().Contains("natural")){		
						resource.GetComponent<Image>().sprite =	_resourceNatural;
						resource.GetComponent<CardSendResource>().Send(SingletonMonoBehaviour<TerritoryPanel>.Instance.Natural.transform.position, 3, "+" + enderCell.ValueEnder);
					}
					if ( PersistentData.Instance.IsMultiplayer ) {
						// For each player in the room it resolves that player's territory, adds
						// the value to the resource whose name matches case-insensitively and
						// saves the territory online.
						List<ExitGames.Client.Photon.LoadBalancing.Player> list = GameMultiplayerClient.Instance.PlayersListInRoom();
                		foreach ( ExitGames.Client.Photon.LoadBalancing.Player p in list ) {
							string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(p.ID);
							Territory territory = GameManager.Instance.GameMap.GetTerritory(territoryId);
							foreach(TerritoryResource resources in territory.Resources) {
								if(resources.R.N.ToLower() == enderCell.ResourceName.ToLower()) {
									resources.Q += enderCell.ValueEnder;
								}
							}
							territory.SaveOnlineData();
						}
	                }
	                else {
						// Offline the same addition is made on each local player's MyTerritory,
						// with no save call.
						var listPlayer = GameManager.Instance.PlayersListOffline;
	                    foreach (Player playerIndex in listPlayer ) {
							foreach(TerritoryResource resources in playerIndex.MyTerritory.Resources) {
								if(resources.R.N.ToLower() == enderCell.ResourceName.ToLower()) {
									resources.Q += enderCell.ValueEnder;
								}
							}
						}
	                }
					
					// ShowValue waits 0.79 s, just under the 0.8 s pause below, so the panel
					// refreshes before the next cell starts. With 3 enabled cells the loop ends at
					// 2 + 3 × 0.8 = 4.4 s, and the panel starts to slide 3 s later.
					CallToShowValue();
	                yield return new WaitForSeconds(0.8f);
				}	
			}
            StartCoroutine( WaitToNextAction () );
		}

		private void CallToShowValue () {
            StartCoroutine(ShowValue());
		}

		private IEnumerator ShowValue(){
            yield return new WaitForSeconds(0.79f);
            SingletonMonoBehaviour<TerritoryPanel>.Instance.SetTerritoryPanelValues();
        }

        private IEnumerator WaitToNextAction () {
            yield return new WaitForSeconds(3f);
			
			Hashtable animationProperties = new Hashtable();
			animationProperties.Add("oncompletetarget", this.gameObject);
			// When the move to local y -4000 ends, iTween calls CloseEnders.
			animationProperties.Add("oncomplete", "CloseEnders");		
			animationProperties.Add("y", -4000);
			animationProperties.Add("islocal", true);
			animationProperties.Add("time", 0.5f);
			iTween.MoveTo(_panelEnders, animationProperties);
            
			AudioController.Play("0038_credit_card_pick_2");
        }

		private void CloseEnders () {
			_backgroundTerritory.SetActive(false);
            // Clearing the callback after it runs means a second CloseEnders call does nothing.
            if( _nextAction != null) _nextAction();
			_nextAction = null;
		}
	}
}
