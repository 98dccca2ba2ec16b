/*
 * Plays the challenge-completed celebration. The screen opens and moves to the front, and the
 * wings scale up to full size in 0.2 s. iTween then calls ExitScreen, which punches the wings,
 * plays a fireworks sound and spawns two particle effects. After 6 seconds the screen is hidden
 * and the callback supplied when the screen was shown runs once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

namespace ProjectParadise
{
    public class ChallengeCongratulations : SingletonMonoBehaviour<ChallengeCongratulations>
    {
        [SerializeField]
        GameObject _parentScreen;

        [SerializeField]
        GameObject _challengeScreen;

        [SerializeField]
        GameObject _background;

        [SerializeField]
        GameObject _wings;
        
        [SerializeField]
        GameObject _particles;

        [SerializeField]
        Transform _anchorParticle1;

        [SerializeField]
        Transform _anchorParticle2;

        [SerializeField]
        Canvas _canvas;

        UnityAction _action;

        public void ShowChallengeCongratulations(UnityAction action)
        {
            _action = action;

            _background.SetActive(true);

            _challengeScreen.SetActive(true);

            _parentScreen.transform.SetAsLastSibling();

            var scaleAction = new Hashtable();
            scaleAction.Add("x", 1f);
            scaleAction.Add("y", 1f);
            scaleAction.Add("z", 1f);
            scaleAction.Add("easeType", "linear");
            scaleAction.Add("time", 0.2f);
            scaleAction.Add("oncompletetarget", gameObject);
            scaleAction.Add("oncomplete", "ExitScreen");
            // When the scale-up finishes, ExitScreen is called by name on this object, so that
            // method must stay public and keep its name.
            iTween.ScaleTo(_wings, scaleAction);
        }

        public void ExitScreen()
        {
            StartCoroutine(WaitToExit());
        }

        IEnumerator WaitToExit()
        {
            iTween.PunchScale(_wings, new Vector3(1.1f, 1.1f, 1.1f), 1.5f);

            AudioController.Play("46327__sound_author__fireworks-loop-15-st");

            var particle = (GameObject)Instantiate(_particles, _anchorParticle1.position, transform.rotation);
            particle.transform.SetParent(_canvas.transform);
            particle.transform.localScale = transform.localScale;
            // The particle is offset -50 along its own z axis, the same offset CardSendResource
            // uses for its particles.
            particle.transform.Translate(0f, 0f, -50f);

            var particleB = (GameObject)Instantiate(_particles, _anchorParticle2.position, transform.rotation);
            particleB.transform.SetParent(_canvas.transform);
            particleB.transform.localScale = transform.localScale;
            particleB.transform.Translate(0f, 0f, -50f);

            // The screen stays up for 6 s, while the punch animation on the wings lasts 1.5 s.
            yield return new WaitForSeconds(6f);

            // The wings are reset to a small scale, so the next showing grows them from small
            // again.
            _wings.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            
            _challengeScreen.SetActive(false);

            _background.SetActive(false);

            if (_action != null)
            {
                _action();
            }
            // Cleared so a later ExitScreen call cannot run the same callback again.
            _action = null;
        }
    }
}
