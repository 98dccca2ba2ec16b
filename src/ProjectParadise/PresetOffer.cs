/*
 * Declares the state of a preset offer entry: its id, an Offer and an OfferOnline, business cards
 * and territories for both sides, serialized resource, entrepreneur and investor controllers, an
 * inactive mask and a button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class PresetOffer : MonoBehaviour
    {
        private int _id;
        private Offer _offlineOffer;
        private OfferOnline _onlineOffer;

        [SerializeField]
        private CustomOfferController[] _resourcesController;

        [SerializeField]
        private CustomOfferController _entrepreneurController, _investorController;

        private BusinessCard _fromCard, _toCard;
        private Territory _fromTerritory, _toTerritory;

        [SerializeField]
        private GameObject _inactiveMask;

        [SerializeField]
        private Button _button;
    }
}
