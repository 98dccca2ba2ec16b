/*
 * Plays a full-screen handshake celebration and then runs a callback supplied by the caller.
 * ShowHandShake slides the screen to the centre, and on arrival iTween calls ShowFX, which punches
 * the icon, spawns two particles and waits four seconds. NextAction then slides the screen away,
 * and when that move completes Disable runs the callback and hides the screen. Only one callback
 * is held, so a second call before the sequence ends replaces the first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectParadise
{
	public class CongratulationsBusiness : SingletonMonoBehaviour<CongratulationsBusiness>
	{
		[SerializeField]
		private GameObject _screen;
		[SerializeField]
		private GameObject _background;
		[SerializeField]
		private GameObject _iconHandShake;
		[SerializeField]
		private Transform _centerAnchor;
		[SerializeField]
		private GameObject _particle;
		[SerializeField]
		private Transform _anchorParticle1;
		[SerializeField]
		private Transform _anchorParticle2;
		[SerializeField] Canvas _canvas;
	
		private UnityAction _nextAction;

		public void ShowHandShake(UnityAction nextAction)
		{
			_nextAction = nextAction;

			_background.SetActive (true);
			_screen.SetActive (true);

			// Moves this object last among its siblings so it draws above the other UI.
			transform.SetAsLastSibling ();

			AudioController.Play ("0041_human_crowd_studio_3");

			Hashtable hash = new Hashtable ();

			hash.Add("position",_centerAnchor.position);
			hash.Add("time",0.5f);
			hash.Add("oncompletetarget",gameObject);
			hash.Add("oncomplete","ShowFX");

			iTween.MoveTo(_screen,hash);
		}

		private void ShowFX()
		{
			AudioController.Play ("46327__soundmaker__sample-fireworks-loop-15-st");

			iTween.PunchScale(_iconHandShake,new Vector3(1.5f,1.5f,1.5f),1f);
			var partilce1 = Instantiate (_particle, _anchorParticle1.position, transform.rotation) as GameObject;
			partilce1.transform.SetParent (_canvas.transform);
			partilce1.transform.localScale = transform.localScale;
			// Pulls each particle 50 units back along its own z axis from the anchor.
			partilce1.transform.Translate (0.0f, 0.0f, -50f);
			var partilce2 = Instantiate (_particle, _anchorParticle2.position, transform.rotation) as GameObject;
			partilce2.transform.SetParent (_canvas.transform);
			partilce2.transform.localScale = transform.localScale;
			partilce2.transform.Translate (0.0f, 0.0f, -50f);


			StartCoroutine (WaitToExit ());
		}

		IEnumerator WaitToExit()
		{
			yield return new WaitForSeconds (4f);

			NextAction ();
		}

		private void NextAction()
		{
			Hashtable hash = new Hashtable ();

			hash.Add("y",-2000f);
			hash.Add("time",0.5f);
			hash.Add("oncompletetarget",gameObject);
			hash.Add("oncomplete","Disable");

			iTween.MoveTo(_screen,hash);
		}

		/// <summary>
		/// The callback runs before the screen and background are hidden.
		/// </summary>
		private void Disable()
		{
			if(_nextAction != null)
				_nextAction.Invoke();

			_background.SetActive (false);
			_screen.SetActive (false);

		}

	}
}
