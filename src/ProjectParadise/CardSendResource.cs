/*
 * Moves a spawned UI marker to a target position with iTween, then replaces it with a value label
 * and a particle effect. Each Send variant stores the target, a direction code and a text, then
 * starts a linear MoveTo tween. The tween's completion message calls DestroyObject on this object
 * by name. DestroyObject spawns the label and particle, plays a sound, runs any stored callbacks,
 * and destroys the marker.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

namespace ProjectParadise
{
    public class CardSendResource : MonoBehaviour
    {
        [SerializeField]
        GameObject _valueObject;

        [SerializeField]
        GameObject _particle;

        string _spawnText = string.Empty;

        Vector3 _finalPosition;

        /// <summary>
        /// Direction code. -1 skips spawning. 0, 1, 3 and 4 pass the code to the label and offset
        /// the particle. Any other value spawns both objects without calling SpawValue2D or moving
        /// the particle.
        /// </summary>
        int _spawDirection;

        UnityAction _nextAction;

        UnityAction _nextAction2;

        /// <summary>
        /// One-second flight with no callbacks. On a fresh instance the callback fields are still
        /// null, so only the spawn and sound happen at the end.
        /// </summary>
        public void Send(Vector3 finalPosition, int spawDirection, string spawText)
        {
            _spawDirection = spawDirection;

            _finalPosition = finalPosition;

            _spawnText = spawText;

            var positionValue = new Hashtable();
            positionValue.Add("x", _finalPosition.x);
            positionValue.Add("y", _finalPosition.y);
            positionValue.Add("z", _finalPosition.z);
            positionValue.Add("easeType", "linear");
            positionValue.Add("time", 1f);
            positionValue.Add("oncompletetarget", gameObject);
            positionValue.Add("oncomplete", "DestroyObject");
            iTween.MoveTo(gameObject, positionValue);
        }

        /// <summary>
        /// Same as Send, but it waits 1 s before moving and then flies for 0.8 s, so it lands 1.8 s
        /// after the call.
        /// </summary>
        public void SendGold(Vector3 finalPosition, int spawDirection, string spawText)
        {
            _spawDirection = spawDirection;

            _finalPosition = finalPosition;

            _spawnText = spawText;

            var positionValue = new Hashtable();
            positionValue.Add("x", finalPosition.x);
            positionValue.Add("y", finalPosition.y);
            positionValue.Add("z", finalPosition.z);
            positionValue.Add("easeType", "linear");
            positionValue.Add("delay", 1f);
            positionValue.Add("time", 0.8f);
            positionValue.Add("oncompletetarget", gameObject);
            positionValue.Add("oncomplete", "DestroyObject");

            iTween.MoveTo(gameObject, positionValue);
        }

        /// <summary>
        /// The fastest variant, a 0.4 s flight. It stores up to two callbacks that DestroyObject
        /// runs, in order, once the marker arrives.
        /// </summary>
        public void Send(Vector3 finalPosition, int spawDirection, string spawText, UnityAction action, UnityAction action2)
        {
            _nextAction = action;

            _nextAction2 = action2;

            _spawDirection = spawDirection;

            _finalPosition = finalPosition;

            _spawnText = spawText;

            var positionValue = new Hashtable();
            positionValue.Add("x", finalPosition.x);
            positionValue.Add("y", finalPosition.y);
            positionValue.Add("z", finalPosition.z);
            positionValue.Add("easeType", "linear");
            positionValue.Add("time", 0.4f);
            positionValue.Add("oncompletetarget", gameObject);
            positionValue.Add("oncomplete", "DestroyObject");
            iTween.MoveTo(gameObject, positionValue);
        }

        /// <summary>
        /// The iTween oncomplete entries refer to this method by its name string, so renaming it
        /// stops the whole completion step.
        /// </summary>
        void DestroyObject()
        {
            if (_spawDirection != -1)
            {
                // The label and particle take the marker's parent and scale, so they appear in the
                // same canvas space as the marker.
                var valueObject = (GameObject)Instantiate(_valueObject, _finalPosition, transform.rotation);
                valueObject.transform.SetParent(transform.parent);
                valueObject.transform.localScale = transform.localScale;
                valueObject.gameObject.SetActive(true);

                var particle = (GameObject)Instantiate(_particle, _finalPosition, transform.rotation);
                particle.transform.SetParent(transform.parent);
                particle.transform.localScale = transform.localScale;

                if (_spawDirection == 0)
                {
                    valueObject.GetComponent<ResourceNumberQuantity>().SpawValue2D(_finalPosition, 0, _spawnText);

                    // The particle is moved 100 units left for direction 0 and right for direction
                    // 1, and -50 along its own z axis, in the transform's local space.
                    particle.transform.Translate(-100f, 0f, -50f);
                }
                else if (_spawDirection == 1)
                {
                    valueObject.GetComponent<ResourceNumberQuantity>().SpawValue2D(_finalPosition, 1, _spawnText);

                    particle.transform.Translate(100f, 0f, -50f);
                }
                else if (_spawDirection == 3)
                {
                    valueObject.GetComponent<ResourceNumberQuantity>().SpawValue2D(_finalPosition, 3, _spawnText);

                    particle.transform.Translate(0f, 0f, -50f);
                }
                else if (_spawDirection == 4)
                {
                    valueObject.GetComponent<ResourceNumberQuantity>().SpawValue2D(_finalPosition, 4, _spawnText);

                    particle.transform.Translate(0f, 0f, -50f);
                }
            }

            AudioController.Play("0019_a_time_low");

            if (_nextAction != null)
            {
                _nextAction();
            }

            if (_nextAction2 != null)
            {
                _nextAction2();
            }

            // Callbacks are cleared after running, so each one fires once per flight.
            _nextAction = null;

            _nextAction2 = null;

            Destroy(gameObject);
        }
    }
}
