/*
 * Holds references to an offer window, its preset offers, a tutorial hand and a custom-offer
 * callback, with no behaviour.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ProjectParadise {
    public class PresetScreen : MonoBehaviour {
        [SerializeField]
        private GameObject _window;
        [SerializeField]
        private PresetOffer[] _presets;
        [SerializeField]
        private GameObject _customOfferTutorialHand;

        private UnityAction _customOfferAction;
    }
}
