/*
 * Holds one resource's two-sided trade offer: what this side gives or asks (MyValue) and the other
 * side's amount (OtherValue). OfferValue and AskValue shift the two values in opposite directions
 * by _fillAmount. The setters clamp each value, refresh the texts and drive the optional meters.
 * In the tutorial, changes are ignored unless CanBeUpdated is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    class CustomOfferController : MonoBehaviour
    {
        public WorldResource resource;

        [SerializeField]
        bool _percentageValue;

        //My Value
        [SerializeField]
        Text _myValueText;

        [SerializeField]
        Text _myValueMaxText;

        int _myValue;

        int _myMaxValue;

        //Other Value
        [SerializeField]
        Text _otherValueText;

        [SerializeField]
        Text _otherValueMaxText;

        int _otherValue;

        int _otherMaxValue;

        [SerializeField]
        GameObject _particle;

        [SerializeField]
        BusinessCardMeter _myMeter;

        [SerializeField]
        BusinessCardMeter _otherMeter;

        [SerializeField]
        bool _limitless;

        [SerializeField]
        GameObject[] _myDisableImages;

        [SerializeField]
        GameObject[] _otherDisableImages;

        /// <summary>
        /// Step size for one Offer or Ask press.
        /// </summary>
        [SerializeField]
        int _fillAmount = 10;

        public string FillAmountAsString
        {
            get { return _fillAmount + string.Empty; }
        }

        public int FillAmount
        {
            get { return _fillAmount; }
        }

        public bool IsPercentageValue
        {
            get { return _percentageValue; }
        }

        public bool CanBeUpdated { get; set; }

        public GameObject ParticleObject
        {
            get { return _particle; }
        }

        public BusinessCardMeter MyMeter
        {
            get { return _myMeter; }
        }

        public BusinessCardMeter OtherMeter
        {
            get { return _otherMeter; }
        }

        public bool Limitless
        {
            get { return _limitless; }
        }

        public int MyValue
        {
            get { return _myValue; }
            set
            {
                // While the tutorial lock is on, assignments are silently dropped, so the value
                // and the display stay unchanged.
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial && !CanBeUpdated)
                {
                    return;
                }

                _myValue = value;

                // The value stays within [-MyMaxValue, OtherMaxValue]: this side can give at most
                // its own maximum and ask at most the other side's. With OtherMaxValue 20 and step
                // 10, three asks give 10, 20, 20.
                if (_myValue > OtherMaxValue)
                {
                    _myValue = OtherMaxValue;
                }

                if (_myValue < -MyMaxValue)
                {
                    _myValue = -MyMaxValue;
                }

                UpdateText();

                if (_myMeter != null)
                {
                    // The meter gets max + value. For example, MyMaxValue 30 and MyValue -10 give
                    // 20, a fill of 20/100/18.
                    _myMeter.UpdateMeter(_myMaxValue + _myValue);
                }
            }
        }

        public int OtherValue
        {
            get { return _otherValue; }
            set
            {
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial && !CanBeUpdated)
                {
                    return;
                }

                _otherValue = value;

                // These bounds mirror MyValue's bounds. If both values start mirrored, for example
                // both at 0, OtherValue stays equal to -MyValue after any number of Offer and Ask
                // presses.
                if (_otherValue > MyMaxValue)
                {
                    _otherValue = MyMaxValue;
                }

                if (_otherValue < -OtherMaxValue)
                {
                    _otherValue = -OtherMaxValue;
                }

                UpdateText();

                if (_otherMeter != null)
                {
                    _otherMeter.UpdateMeter(_otherMaxValue + _otherValue);
                }
            }
        }

        public int MyMaxValue
        {
            get { return _myMaxValue; }
            // Changing a maximum only refreshes the max labels; current values are not re-clamped
            // until their next assignment.
            set
            {
                _myMaxValue = value;

                UpdateMaxText();
            }
        }

        public int OtherMaxValue
        {
            get { return _otherMaxValue; }
            set
            {
                _otherMaxValue = value;

                UpdateMaxText();
            }
        }

        public void OfferValue()
        {
            MyValue -= _fillAmount;

            OtherValue += _fillAmount;

            UpdateText();
        }

        public void AskValue()
        {
            MyValue += _fillAmount;

            OtherValue -= _fillAmount;

            UpdateText();
        }

        public void UpdateMaxText()
        {
            var percentageValue = _percentageValue ? "%" : string.Empty;

            if (_myValueMaxText != null)
            {
                _myValueMaxText.text = _myMaxValue + string.Empty + percentageValue;
            }

            if (_otherValueMaxText != null)
            {
                _otherValueMaxText.text = _otherMaxValue + string.Empty + percentageValue;
            }
        }

        public void UpdateText()
        {
            var percentageValue = _percentageValue ? "%" : string.Empty;

            _myValueText.text = MyValue + string.Empty;

            _otherValueText.text = OtherValue + string.Empty;
        }

        /// <summary>
        /// The images are shown when the value is exactly 0 and hidden otherwise.
        /// </summary>
        public void SetMyValueDisable()
        {
            foreach (var myDisable in _myDisableImages)
            {
                if (MyValue == 0)
                {
                    myDisable.SetActive(true);
                }
                else
                {
                    myDisable.SetActive(false);
                }
            }
        }

        public void SetOtherValueDisable()
        {
            foreach (var myOtherDisable in _otherDisableImages)
            {
                if (OtherValue == 0)
                {
                    myOtherDisable.SetActive(true);
                }
                else
                {
                    myOtherDisable.SetActive(false);
                }
            }
        }
    }
}
