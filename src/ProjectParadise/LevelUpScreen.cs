/*
 * Shows a level-up popup when applying a player's business XP results in a level-up; otherwise the
 * caller's callback runs at once. Control passes along iTween completion callbacks, which are
 * called by method name. The panel slides to _anchor, then PunchFX grows the wings, then
 * ExitScreen starts a coroutine that spawns particles, grants gold and slides the panel away.
 * Finally SendGold hides everything and invokes the stored callback. _player and _action are
 * shared along this chain and are set before the first tween starts.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;
using DG.Tweening;

namespace ProjectParadise
{
	public class LevelUpScreen : SingletonMonoBehaviour<LevelUpScreen>
	{
		[SerializeField]	private GameObject	_panel;
		[SerializeField]	private Image		_avatarImage;
		[SerializeField]	private GameObject	_wings;
		[SerializeField]	private Text		_levelUp;
		[SerializeField]	private Text		_levelValue;

		[SerializeField]	private GameObject	_background;
		[SerializeField]	private GameObject	_particle;
		[SerializeField]	private GameObject	_canvas;
		[SerializeField]	private Transform	_anchorParticle1;
		[SerializeField]	private Transform	_anchorParticle2;
		[SerializeField]	private Transform	_goldTransform;
		[SerializeField]	private Transform	_anchor;
		[SerializeField]	private Transform	_panelPlayerInfo;
		[SerializeField]	private Transform	_goldDestination;


		private Player				_player;
		/// <summary>
		/// Callback held until SendGold and cleared after it runs, so it fires only once per
		/// display.
		/// </summary>
		private UnityAction			_action;

		public void ShowLevelUpScreen(Player player, UnityAction action)
		{
			// XP is applied before LeveledUp is checked, and that check picks between the
			// animation and an immediate callback.
			player.ApplyBusinessXp();

			if(player.LeveledUp())
			{
				// Moves this screen last among its siblings so it draws above them.
				transform.SetAsLastSibling();

				_panel.SetActive(true);

				_background.SetActive(true);

				_action = action;

                _player = player;

				// The cached Facebook picture is used only while logged in and when one exists;
				// otherwise the player's own picture is shown.
				if (Facebook.Unity.FB.IsLoggedIn && PersistentData.Instance.PlayerPicture != null)
				{
					_avatarImage.sprite = PersistentData.Instance.PlayerPicture;
				}
				else
				{
					_avatarImage.sprite = _player.Picture;
				}

				_levelUp.text = LanguageManager.LoadText("Gameplay", "LevelUp");
				_levelValue.text = "" + _player.Level;

				// Moves the panel to _anchor over one second, then calls PunchFX on this object by
				// name, so renaming PunchFX silently breaks the sequence.
				Hashtable pop = new Hashtable ();
				pop.Add ("position", _anchor.position);
				pop.Add ("time", 1f);
				pop.Add ("oncompletetarget", gameObject);
				pop.Add ("oncomplete", "PunchFX");
				iTween.MoveTo (_panel.gameObject, pop);

				AudioController.Play("0038_credit_card_pick_2");
			}
			else
			{
				action.Invoke();
			}
		}

        /// <summary>
        /// This functions shows the LevelUp screen for the local player, using the picture of the given player id
        /// </summary>
        public void ShowLevelUpScreen(int playerId, UnityAction action)
        {
            // _player is set to the local player even when no level-up follows; playerId only
            // chooses whose picture is shown.
            _player = GameManager.Instance.LocalPlayer;
            GameManager.Instance.LocalPlayer.ApplyBusinessXp();

            if (GameManager.Instance.LocalPlayer.LeveledUp())
            {
                transform.SetAsLastSibling();

                // The new level is passed to the multiplayer client before the screen appears.
                GameMultiplayerClient.Instance.SetLocalPlayerLevel(GameManager.Instance.LocalPlayer.Level);

                _panel.SetActive(true);

                _background.SetActive(true);

                _action     = action;

                var avatarId = GameMultiplayerClient.Instance.GetPlayerAvatarId(playerId);

                // The sprite arrives through a callback, so it may be set after the panel has
                // begun moving.
                GameManager.Instance.GetPlayerPicture(playerId, (sprite) => _avatarImage.sprite = sprite);

                _levelUp.text   = LanguageManager.LoadText("Gameplay", "LevelUp");
                _levelValue.text = "" + GameManager.Instance.LocalPlayer.Level;

                Hashtable pop = new Hashtable();
                pop.Add("position", _anchor.position);
                pop.Add("time", 1f);
                pop.Add("oncompletetarget", gameObject);
                pop.Add("oncomplete", "PunchFX");
                iTween.MoveTo(_panel.gameObject, pop);

                AudioController.Play("0038_credit_card_pick_2");
            }
            else
            {
                action.Invoke();
            }



        }

		/// <summary>
		/// Scales the wings linearly to 1 over 0.2 seconds, then calls ExitScreen by name.
		/// </summary>
		private void PunchFX()
		{
			Hashtable hashAnim = new Hashtable();
			hashAnim.Add ("x", 1f);
			hashAnim.Add ("y", 1f);
			hashAnim.Add ("z", 1f);
			hashAnim.Add ("easeType", "linear");
			hashAnim.Add ("time", 0.2f);
			hashAnim.Add ("oncompletetarget", gameObject);
			hashAnim.Add ("oncomplete", "ExitScreen");
			iTween.ScaleTo (_wings, hashAnim);
		}

		public void ExitScreen()
		{
			AudioController.Play("0031_pinball_free_round_sfx_03");
			StartCoroutine(WaitToExit());
		}

		private IEnumerator WaitToExit()
		{
			iTween.PunchScale (_wings, new Vector3 (1.1f, 1.1f, 1.1f), 1.5f);
			AudioController.Play("46327__delphidebrain__delphis-fireworks-loop-15-st");

			// Each particle starts at its anchor, is parented to _canvas, takes this object's
			// local scale and is shifted -50 along its local z.
			GameObject particle = Instantiate (_particle, _anchorParticle1.position, transform.rotation) as GameObject;
			particle.transform.SetParent(_canvas.transform);
			particle.transform.localScale = transform.localScale;
			particle.transform.Translate (0, 0, -50);

			GameObject particleB = Instantiate (_particle, _anchorParticle2.position, transform.rotation) as GameObject;
			particleB.transform.SetParent(_canvas.transform);
			particleB.transform.localScale = transform.localScale;
			particleB.transform.Translate (0, 0, -50);

			// The popup stays visible for five seconds before the reward is paid.
			yield return new WaitForSeconds (5f);
			_panelPlayerInfo.SetAsLastSibling ();

			// Adds the configured level-up gold, then refreshes the gold display from the
			// database's hard-currency value.
			_player.AddGold(PersistentData.Instance.XpValues.GoldOnLevelUp);
			GUIManager.Instance.SetGold(Database.Instance.GetHardCurrency());

			Hashtable hashAnim = new Hashtable();
			// Relative move of 3000 units down over two seconds, which then calls SendGold.
			hashAnim.Add ("y", -3000);
			hashAnim.Add ("time", 2f);
			hashAnim.Add ("oncompletetarget", gameObject);
			hashAnim.Add ("oncomplete", "SendGold");
			iTween.MoveAdd (_panel.gameObject, hashAnim);

			AudioController.Play("0038_credit_card_pick_2");
		}

		private void SendGold()
		{
			// Resets the wings to 0.1 so the next PunchFX grows them from small to full size
			// again.
			_wings.transform.localScale = new Vector3 (0.1f, 0.1f, 0.1f);
			_panel.SetActive (false);

			_background.SetActive(false);

			if(_action != null)
				_action.Invoke();
			_action = null;
		}
	}
}
