/*
 * Plays the end-of-business sequence for the current player. Init flies the map camera to that
 * player's territory, and when the tween ends iTween calls BackResourcesToTerritory, which starts
 * the SendResources coroutine. The coroutine drops one token per territory resource and reveals
 * the business on the map. It then shows a result screen based on the player's completed state,
 * saves that state and applies its bonus, and returns the camera to the game camera's start pose.
 * The last tween calls NextAction, which hands the player and Init's callback to the mentor; the
 * player, territory and callback fields carry state between these steps, so Init must run first.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace ProjectParadise
{
	public class BackTerritory : SingletonMonoBehaviour<BackTerritory>
	{
		[SerializeField]
		private Camera _cameraMap;
		[SerializeField]
		private GameObject _prefab;
		[SerializeField]
		private Canvas _canvas;
		[SerializeField]
		Sprite _resourceTechnology;
		[SerializeField]
		Sprite _resourceNatural;
		[SerializeField]
		Sprite _resourceKnowledge;
		[SerializeField]
		Sprite _resourceTalent;
		[SerializeField]
		Sprite _resourcePeople;

		[SerializeField]
		GameObject _backTerritoryScreen;
		[SerializeField]
		Text _territorySustentable;
		[SerializeField]
		Text _textValue;
		[SerializeField]
		Image _territoryFace;

		[SerializeField]
		private Sprite _smileKeep;
		[SerializeField]
		private Sprite _sadKeep;
		[SerializeField]
		private Sprite _smileMade;
		[SerializeField]
		private Sprite _sadMade;

		/// <summary>
		/// Callback passed to Init; it is kept through the whole sequence and handed to the mentor
		/// in NextAction.
		/// </summary>
		private System.Action _nextAction;

		private Player _player;
		private Transform _resourceStartPosition;
		private Vector3 _cameraDestination;
		private Vector3 _cameraRotation;
		private Territory _territory;

		public void Init(System.Action nextAction)
		{
			DiceManager.Instance.EnableDiceCollider();
			GUIManager.Instance.HideGamePlayUIChooseTerritory();

			_nextAction = nextAction;
			_cameraMap.gameObject.SetActive(true);

			// In multiplayer the local player's territory is shown; otherwise the human player's
			// territory is shown.
			if (PersistentData.Instance.IsMultiplayer)
			{
				_player = GameManager.Instance.LocalPlayer;
			}
			else
			{
				_player = GameManager.Instance.HumanPlayer;
			}
		
			_cameraDestination = _player.MyTerritory.CameraDestination.position;
			_cameraRotation = _player.MyTerritory.CameraDestination.rotation.eulerAngles;
			// The view sits 0.7 lower and 1.6 further back on z than the territory's camera
			// marker, and it looks at a point 0.6 above the spawn point. For example, a marker at
			// (0, 5, 10) gives a destination of (0, 4.3, 8.4).
			_cameraDestination.y = _cameraDestination.y - 0.7f;
			_cameraDestination.z = _cameraDestination.z - 1.6f;
			_territory = _player.MyTerritory;
			_resourceStartPosition = _player.MyTerritory.SpawnPoint;

			Vector3 auxPositionRotation = _player.MyTerritory.SpawnPoint.position;
			auxPositionRotation.y = auxPositionRotation.y + 0.6f;

			Hashtable rotate = new Hashtable();
			rotate.Add("rotation", _cameraRotation);
			rotate.Add("time", 3f);
			iTween.MoveTo(_cameraMap.gameObject, rotate);

			Hashtable hashAnimation = new Hashtable ();
			hashAnimation.Add ("position", _cameraDestination);
			hashAnimation.Add("looktarget", auxPositionRotation);
			hashAnimation.Add ("time", 3f);
			// iTween calls the oncomplete method by its name on this object, so renaming
			// BackResourcesToTerritory breaks the chain.
			hashAnimation.Add ("oncompletetarget", this.gameObject);
			hashAnimation.Add ("oncomplete", "BackResourcesToTerritory");

			iTween.MoveTo (_cameraMap.gameObject, hashAnimation);
		}

		private void BackResourcesToTerritory()
		{
			StartCoroutine(SendResources());
		}

		private IEnumerator SendResources()
		{
			foreach (TerritoryResource resourceTerritory in _territory.Resources)
			{
				// Each token starts 2 above the spawn point and 0.2 back on z; the quantity is
				// passed as text, so a Q of 3 becomes "3".
				Vector3 positionResource = _resourceStartPosition.position;
				positionResource.y = positionResource.y + 2f;
				positionResource.z = positionResource.z - 0.2f;
				GameObject resource = Instantiate(_prefab, positionResource, _resourceStartPosition.rotation) as GameObject;

				resource.GetComponent<ResourcesMovement>().SetCamera(_cameraMap);
				resource.GetComponent<ResourcesMovement>().SendResourceDown(positionResource, resourceTerritory.R.N, string.Empty + resourceTerritory.Q);
				AudioController.Play("0038_wire_whoosh");
				// Tokens are spaced 0.5 s apart, so five resources take 2.5 s before the pause
				// below.
				yield return new WaitForSeconds(0.5f);
			}

			yield return new WaitForSeconds(0.5f);
			_player.MyTerritory.SetBusinessOnMap(true);

			yield return new WaitForSeconds(3f);
		
			// This first face and text come from IsSustainable. The switch below replaces the face
			// in the four named states, so only the default case keeps this face.
			if (_player.MyTerritory.IsSustainable)
			{
				_territoryFace.GetComponent<Image>().sprite = _smileKeep;
				_territorySustentable.text = LanguageManager.LoadText("Gameplay", "SustainableTerritory");
				AudioController.Play("0013_mission_complete_08");
			}
			else
			{
				_territoryFace.GetComponent<Image>().sprite = _sadKeep;
				_territorySustentable.text = LanguageManager.LoadText("Gameplay", "UnsustainableTerritory");
                AudioController.Play("0024_ui_selection_20");
			}

			// Moving the screen to the last sibling draws it above the other children of its
			// parent.
			_backTerritoryScreen.transform.SetAsLastSibling();
			_backTerritoryScreen.SetActive(true);

			// The completed state is computed and saved before the switch reads it and before the
			// bonus is applied.
			_player.MyBusinessCard.CompletedState = _player.GetCompletedBusinessState();

			_player.MyBusinessCard.SaveOnlineData();

			switch (_player.MyBusinessCard.CompletedState)
			{
				case CompletedState.Keep_Sustainable:
					_textValue.gameObject.SetActive(true);
					_textValue.text = "+100";
					_territoryFace.GetComponent<Image>().sprite = _smileKeep;
					break;
				case CompletedState.Keep_Unsustainable:
					_textValue.gameObject.SetActive(false);
					_textValue.text = string.Empty;
					_territoryFace.GetComponent<Image>().sprite = _sadKeep;
					break;
				case CompletedState.Made_Sustainable:
					_textValue.gameObject.SetActive(true);
					_textValue.text = "+200";
					_territoryFace.GetComponent<Image>().sprite = _smileMade;
					break;
				case CompletedState.Made_Unsustainable:
					_textValue.gameObject.SetActive(true);
					_textValue.text = "-100";
					_territoryFace.GetComponent<Image>().sprite = _sadMade;
					break;
				default:
					_textValue.gameObject.SetActive(false);
					_textValue.text = string.Empty;
					break;
			}

			_player.SetCompletedBusinessStateBonus();

			iTween.PunchScale(_territoryFace.gameObject, new Vector3(2f, 2f, 2f), 1f);

			yield return new WaitForSeconds(4f);

			// After 4 s the screen closes, and the camera tweens back to the game camera's initial
			// rotation and position over 1 s.
			_backTerritoryScreen.SetActive(false);

			Hashtable rotate = new Hashtable();
			rotate.Add("rotation", GameManager.Instance.GameCamera.InitialRotation.eulerAngles);
			rotate.Add("time", 1f);
			iTween.RotateTo(_cameraMap.gameObject, rotate);

			Hashtable hashAnimation = new Hashtable ();
			hashAnimation.Add ("position", GameManager.Instance.GameCamera.InitialPosition);
			hashAnimation.Add ("time", 1f);
			hashAnimation.Add ("oncompletetarget", this.gameObject);
			// NextAction is also reached by name through iTween.
			hashAnimation.Add ("oncomplete", "NextAction");
			iTween.MoveTo (_cameraMap.gameObject, hashAnimation);
		}

		private void NextAction()
		{
			CompleteBusinessMentor.ShowMentor(_player, _nextAction);
			// The callback is cleared once it has been handed on, so each run needs a fresh Init.
			_nextAction = null;
		}
	}
}
