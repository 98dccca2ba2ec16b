/*
 * Makes an image pulse by moving its alpha between 0 and 1 every frame at one unit per second, so
 * one full cycle takes about two seconds. AlphaIn and AlphaOut form a separate iTween loop, each
 * starting a five-second fade and naming the other as its oncomplete callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class TurnIndicator : MonoBehaviour
    {
        [SerializeField]
        private Image _image;

        /// <summary>
        /// Selects the direction: true fades out, false fades in. It starts false with alpha at 1,
        /// so the first frame draws full alpha and the next frame switches to fading out.
        /// </summary>
        private bool _flagAlphaIn;

        private float _alpha = 1f;

        private void Update()
        {
            if (_flagAlphaIn)
            {
                if (_alpha >= 0f)
                {
                    // The color is written only while alpha is still in range, so the image never
                    // gets an alpha below 0 or above 1, even though _alpha overshoots by one
                    // frame's delta before the direction flips.
                    _image.color = new Color(1f, 1f, 1f, _alpha);

                    _alpha -= Time.deltaTime;
                }
                else
                {
                    _flagAlphaIn = false;
                }
            }
            else
            {
                if (_alpha <= 1f)
                {
                    _image.color = new Color(1f, 1f, 1f, _alpha);

                    _alpha += Time.deltaTime;
                }
                else
                {
                    _flagAlphaIn = true;
                }
            }
        }

        private void AlphaIn()
        {
            Debug.Log("ALPHA IN");
            var hash = new Hashtable
            {
                { "alpha", 0f },
                { "time", 5f},
                { "oncompletetarget", gameObject },
                { "oncomplete", "AlphaOut" }
            };

            iTween.FadeTo(gameObject, hash);
        }

        private void AlphaOut()
        {
            Debug.Log("ALPHA OUT");
            var hash = new Hashtable
            {
                { "alpha", 0f },
                { "time", 5f},
                { "oncompletetarget", gameObject },
                { "oncomplete", "AlphaIn" }
            };

            iTween.FadeTo(gameObject, hash);
        }
    }
}
