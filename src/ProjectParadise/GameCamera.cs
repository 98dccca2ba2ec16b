/*
 * Drives the main map camera. Taps are raycast onto territories, and selecting one tweens the
 * camera to that territory's CameraDestination with iTween. The tween's completion callback then
 * either shows the choose-territory buttons or offers an exchange. Zooming out tweens back to the
 * position and rotation captured in Awake. _inTransiction blocks touch input while a tween runs;
 * LookToResource, ShowResources, HideResources and ResetCamera handle the resource-sending view
 * separately.
 */
namespace ProjectParadise
{
	using System.Collections;
	using UnityEngine;
	
	public class GameCamera : MonoBehaviour
	{
		[SerializeField] private float _zoomTime = 1;
		[SerializeField] private LayerMask _touchMask;
		[SerializeField] private GameObject _selectTerritoryBackground;
		[SerializeField] private ChooseTerritoryScreen _chooseTerritoryScreen;
		[SerializeField] private GameObject _panelTerritory;
		[SerializeField] private GameObject _ChooseTerritoryScreen;
		[SerializeField] private GameObject _chooseTerritoryButtons;
		[SerializeField] private GameObject _buttonGlobalView;
		[SerializeField] private Transform _positionCameraResources;

		Camera _camera;
		
		/// <summary>
		/// _inTransiction is shared by the zoom tweens and by DisableSelection/EnableSelection.
		/// Whichever sets or clears it last decides whether taps are handled.
		/// </summary>
		private bool _movingCamera = false;
		private Vector3 _initialPosition;
		private Quaternion _initialRotation;
		private bool _inTransiction;
		private bool _sendingResources;
		private Transform _targetResource;

		#region PROPERTIES

		public Vector3 InitialPosition
		{
			get
			{
				return _initialPosition;
			}
		}

		public Quaternion InitialRotation
		{
			get
			{
				return _initialRotation;
			}
		}

		public GameObject SelectTerritoryButtons
		{
			get
			{
				return _chooseTerritoryButtons;
			}
		}

		public GameObject PanelTerritory
		{
			get
			{
				return _panelTerritory;
			}
		}
		#endregion

		/// <summary>
		/// Captures the home position and rotation that every zoom-out and ResetCamera return to.
		/// </summary>
		void Awake()
		{
			_camera = gameObject.GetComponent<Camera>();
			_initialPosition = transform.position;
			_initialRotation = transform.rotation;
			_selectTerritoryBackground.SetActive(false);
			_inTransiction = false;
		}

		void Update()
		{
			// Once the game has ended, no tracking or input is handled.
			if(GameManager.Instance && GameManager.Instance.GameEnded) return;
			// Once LookToResource is called the camera keeps facing that target every frame, until
			// it zooms, hides the resources or is reset.
			if(_sendingResources)
			{
				_camera.transform.LookAt(_targetResource);
			}
			CheckTouch();
		}

		/// <summary>
		/// Mouse counterpart of CheckTouch. It follows the same selection rules, but reads the left
		/// mouse button instead of the first touch.
		/// </summary>
		private void CheckClick() //Used for PC input
		{
			if(_inTransiction) return;
			if(Input.GetMouseButtonDown(0))
			{
				if(UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
				{
					return;
				}
				Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				if(Physics.Raycast(ray, out hit, Mathf.Infinity, (int)_touchMask))
				{
					if(hit.transform.tag == "ClickableTerritory")
					{
						Territory territory = hit.transform.GetComponent<Territory>();
						if(territory != null)
						{
							if(SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
							{
								if(territory.Id == "Territory06") //You can only select Isabel Island in the tutorial
								{
									GameManager.Instance.SelectTerritory(territory);
									territory.OnTouch();
									ZoomIn();
								}
								return;
							}
							if (territory.CanBeSelected)
							{
								GameManager.Instance.SelectTerritory(territory);
								territory.OnTouch();
								ZoomIn();
							} else
							{
								SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "CantSelectTerritory"),"Ok", PopupType.Generic);
							}
						}
					}
				}
			}
		}

		private void CheckTouch()
		{
			if (_inTransiction) return;

			// Only the first touch, and only in its Began phase, can select. Touches over UI
			// elements are ignored.
			if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				if (touch.phase != TouchPhase.Began) return;
				if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touch.fingerId)) return;
				
				var pos = new Vector3(touch.position.x, touch.position.y, 0);
				Ray ray = _camera.ScreenPointToRay(pos);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit, Mathf.Infinity, (int)_touchMask))
				{
					if (hit.transform.tag == "ClickableTerritory")
					{
						Territory territory = hit.transform.GetComponent<Territory>();
						if (territory != null)
						{
							// In the tutorial, any other territory is ignored with no popup.
							if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
							{
								if (territory.Id == "Territory06") //You can only select Isabel Island in the tutorial
								{
									GameManager.Instance.SelectTerritory(territory);
									territory.OnTouch();
									ZoomIn();
								}
								return;
							}

							Debug.Log("TESTE: " + territory.Name + " can be selected: " + territory.CanBeSelected );
							if (territory.CanBeSelected)
							{	
								GameManager.Instance.SelectTerritory(territory);
								territory.OnTouch();
								ZoomIn();
							}
							else
							{
								SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "CantSelectTerritory"), "Ok", PopupType.Generic);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Moves and rotates to the resources view over one second. No oncomplete method is set, so
		/// no finish callback runs.
		/// </summary>
		public void ShowResources()
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("position", _positionCameraResources.position);
			parameters.Add("islocal", false);
			parameters.Add("easetype", "easeOutCirc");
			parameters.Add("time", 1f);
			parameters.Add("oncompletetarget", gameObject);
			Hashtable parameters2 = new Hashtable();
			parameters2.Add("rotation", _positionCameraResources.rotation.eulerAngles);
			parameters2.Add("islocal", false);
			parameters2.Add("easetype", "easeOutCirc");
			parameters2.Add("time", 1f);

			iTween.MoveTo(gameObject, parameters);
			iTween.RotateTo(gameObject, parameters2);
		}

		/// <summary>
		/// Returns to the home pose like ZoomOut, without updating the territory panel.
		/// ZoomOutFinished still runs and clears _inTransiction.
		/// </summary>
		public void HideResources()
		{
			_sendingResources = false;
			Hashtable parameters = new Hashtable();
			parameters.Add("position", _initialPosition);
			parameters.Add("islocal", false);
			parameters.Add("easetype", "easeOutCirc");
			parameters.Add("time", _zoomTime);
			parameters.Add("oncomplete", "ZoomOutFinished");
			parameters.Add("oncompletetarget", gameObject);
			Hashtable parameters2 = new Hashtable();
			parameters2.Add("rotation", _initialRotation.eulerAngles);
			parameters2.Add("islocal", false);
			parameters2.Add("easetype", "easeOutCirc");
			parameters2.Add("time", _zoomTime);

			iTween.MoveTo(gameObject, parameters);
			iTween.RotateTo(gameObject, parameters2);
		}

		/// <summary>
		/// Blocks input until a finish callback runs. It also stops resource tracking so LookAt
		/// does not fight the tween.
		/// </summary>
		private void ZoomIn()
		{
			AudioController.Play("0024_ui_selection_20");
			_inTransiction = true;
			_sendingResources = false;
			Transform targetTransform = GameManager.Instance.SelectedTerritory.CameraDestination;

			if(_chooseTerritoryScreen.gameObject.activeSelf)
			{
				_buttonGlobalView.SetActive(false);

			}
			
			Hashtable parameters = new Hashtable();
			parameters.Add("position", targetTransform.position);
			parameters.Add("islocal", false);
			parameters.Add("easetype", "easeOutCirc");
			parameters.Add("time", _zoomTime);
			// iTween calls the method with this name on oncompletetarget when the move ends, so
			// renaming ZoomInFinished breaks the chain. Only the move carries it, so it fires
			// once.
			parameters.Add("oncomplete", "ZoomInFinished");
			parameters.Add("oncompletetarget", gameObject);
			Hashtable parameters2 = new Hashtable();
			parameters2.Add("rotation", targetTransform.rotation.eulerAngles);
			parameters2.Add("islocal", false);
			parameters2.Add("easetype", "easeOutCirc");
			parameters2.Add("time", _zoomTime);

			iTween.MoveTo(gameObject, parameters);
			iTween.RotateTo(gameObject, parameters2);
		}

		/// <summary>
		/// The player's own territory is the local player in multiplayer and the player whose turn
		/// it is offline. It is exchanged with the selected territory.
		/// </summary>
		private void DoExchange()
		{
			if(SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer) 
			{
				SingletonMonoBehaviour<GUIManager>.Instance.OpenExchangeScreen(GameManager.Instance.LocalPlayer.MyTerritory, GameManager.Instance.SelectedTerritory);
			} else
			{
				SingletonMonoBehaviour<GUIManager>.Instance.OpenExchangeScreen(GameManager.Instance.PlayerTurn.MyTerritory, GameManager.Instance.SelectedTerritory);
			}

			ZoomOut();
		}

		/// <summary>
		/// On the choose-territory screen, _inTransiction stays set, so taps remain blocked until a
		/// ZoomOut finishes. The popup's ZoomOut callback or the choose buttons end that state.
		/// </summary>
		private void ZoomInFinished()
		{
			_panelTerritory.GetComponent<TerritoryPanel>().SelectedTerritoryValues(GameManager.Instance.SelectedTerritory);
			if(_chooseTerritoryScreen.gameObject.activeSelf)
			{
				if(GameManager.Instance.SelectedTerritory.HaveOwner)
				{
					SingletonMonoBehaviour<PopUpManager>.Instance.Open(string.Empty, LanguageManager.LoadText("Popup", "TerritoryHaveOwner"), ZoomOut,"Ok", PopupType.Generic);

				}else
				{
					_chooseTerritoryButtons.SetActive(true);
				}
			}
			else
			{
				_inTransiction = false;
				_selectTerritoryBackground.SetActive(true);
				// An exchange is offered only for an unowned territory, and only to a human whose
				// turn it is. In multiplayer that means the local player's turn; offline it means
				// a player who is not CPU.
				if(!GameManager.Instance.SelectedTerritory.HaveOwner)
				{
					if(SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer) 
					{
						if(GameMultiplayerClient.Instance.IsLocalPlayerTurn()) 
						{
							SingletonMonoBehaviour<ExchangePopup>.Instance.Show(DoExchange, ZoomOut);
						}
					} else if(!GameManager.Instance.PlayerTurn.IsCPU) 
					{
						SingletonMonoBehaviour<ExchangePopup>.Instance.Show(DoExchange, ZoomOut);
					}
				}
			}
		}

		public void PlaySFXZoomOut()
		{
			AudioController.Play("0024_console_style_ui_05");
		}

		/// <summary>
		/// Refreshes or hides the territory panel, then tweens home. ZoomOutFinished clears
		/// _inTransiction when the move ends.
		/// </summary>
		public void ZoomOut()
		{			
			_chooseTerritoryButtons.SetActive(false);
			// The panel is disabled while choosing a territory and refreshed otherwise.
			if(_chooseTerritoryScreen.isActiveAndEnabled)
			{
				_panelTerritory.GetComponent<TerritoryPanel>().DisableTerritoryPanel();
			}
			else
			{
				_panelTerritory.GetComponent<TerritoryPanel>().SetTerritoryPanelValues();
			}

			_inTransiction = true;
			_sendingResources = false;
			GameManager.Instance.SelectTerritory(GameManager.Instance.SelectedTerritory);
			Hashtable parameters = new Hashtable();
			parameters.Add("position", _initialPosition);
			parameters.Add("islocal", false);
			parameters.Add("easetype", "easeOutCirc");
			parameters.Add("time", _zoomTime);
			parameters.Add("oncomplete", "ZoomOutFinished");
			parameters.Add("oncompletetarget", gameObject);
			Hashtable parameters2 = new Hashtable();
			parameters2.Add("rotation", _initialRotation.eulerAngles);
			parameters2.Add("islocal", false);
			parameters2.Add("easetype", "easeOutCirc");
			parameters2.Add("time", _zoomTime);

			iTween.MoveTo(gameObject, parameters);
			iTween.RotateTo(gameObject, parameters2);
		}

		/// <summary>
		/// Re-enables input, and brings back the global-view button hidden by ZoomIn on the choose
		/// screen.
		/// </summary>
		private void ZoomOutFinished()
		{
			_selectTerritoryBackground.SetActive(false);				
			_inTransiction = false;

			if(_chooseTerritoryScreen.gameObject.activeSelf)
			{
				_buttonGlobalView.SetActive(true);
			}
		}

		/// <summary>
		/// Ignored on the choose-territory screen and during any transition.
		/// </summary>
		public void DeselectTerritory()
		{
			if(_chooseTerritoryScreen.gameObject.activeSelf)
			{
				return;
			}

			if(_inTransiction)
			{
				return;
			}
			ZoomOut();
		}

		public void LookToResource(Transform resourceTransform)
		{
			_targetResource = resourceTransform;
			_sendingResources = true;
		}

		/// <summary>
		/// Snaps home instantly, with no tween. _inTransiction is left as it is.
		/// </summary>
		public void ResetCamera()
		{
			_sendingResources = false;
			_camera.transform.position = _initialPosition;
			_camera.transform.rotation = _initialRotation;
		}

		/// <summary>
		/// Sets the same flag the zoom tweens use. A zoom that finishes afterwards clears it again.
		/// </summary>
		public void DisableSelection()
		{
			_inTransiction = true;
		}

		public void EnableSelection()
		{
			_inTransiction = false;
		}
	}
}
