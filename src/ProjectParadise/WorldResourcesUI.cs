/*
 * Fills a territory panel from the serialized Territory: its name, a sustainable or unsustainable
 * face sprite, and a bar and number for each of five resources. ShowResources reads the
 * territory's current state on each call, so it must be called again after resources change.
 * ShowEFX and HideEFX animate the panel's canvas object in and out by scale. The Active methods
 * let buttons toggle each bar's visibility on its own.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class WorldResourcesUI : MonoBehaviour
    {
        [SerializeField]
        private Territory _territory;
        [SerializeField]
        private Image _technologyBar;
        [SerializeField]
        private Image _knowledgeBar;
        [SerializeField]
        private Image _talentBar;
        [SerializeField]
        private Image _peopleBar;
        [SerializeField]
        private Image _naturalBar;
        [SerializeField]
        private Text _technologyText;
        [SerializeField]
        private Text _knowledgeText;
        [SerializeField]
        private Text _talentText;
        [SerializeField]
        private Text _peopleText;
        [SerializeField]
        private Text _naturalText;
        [SerializeField]
        private Text _territoryName;
        [SerializeField]
        private GameObject _canvasObject;
        [SerializeField]
        private Image _smile;
        [SerializeField]
        private Sprite _sustentable;
        [SerializeField]
        private Sprite _unsustentable;

        private bool _technologyEnable = true;

        private bool _knowledgeEnable = true;

        private bool _talentEnable = true;

        private bool _peopleEnable = true;

        private bool _naturalEnable = true;

        public void ShowResources()
        {
            _territoryName.text = _territory.Name;
            if (_territory.IsSustainable)
            {
                _smile.sprite = _sustentable;
            }
            else
            {
                _smile.sprite = _unsustentable;
            }
            // Each resource is routed by a case-insensitive substring of its name, and the first
            // matching branch wins. A name containing both "technology" and "people" fills only
            // the technology bar, and names matching none are skipped. Bars with no matching
            // resource keep their previous values.
            foreach (TerritoryResource _resource in _territory.Resources)
            {
                if (_resource.R.N.ToLower().Contains("technology"))
                {
                    // The quantity is scaled so that 1800 fills the bar: 900 / 100 / 18 gives 0.5.
                    // Image clamps fillAmount to 0..1, so larger quantities show a full bar while
                    // the text still shows the real value.
                    _technologyBar.GetComponent<Image>().fillAmount = _resource.Q / 100f / 18f;
                    _technologyText.text = "" + _resource.Q; 
                }
                else if (_resource.R.N.ToLower().Contains("knowledge"))
                {
                    _knowledgeBar.GetComponent<Image>().fillAmount = _resource.Q / 100f / 18f;
                    _knowledgeText.text = "" + _resource.Q;
                }
                else if (_resource.R.N.ToLower().Contains("talent"))
                {
                    _talentBar.GetComponent<Image>().fillAmount = _resource.Q / 100f / 18f;
                    _talentText.text = "" + _resource.Q; 
                }
                else if (_resource.R.N.ToLower().Contains("people"))
                {
                    _peopleBar.GetComponent<Image>().fillAmount = _resource.Q / 100f / 18f;
                    _peopleText.text = "" + _resource.Q; 
                }
                else if (_resource.R.N.ToLower().Contains("natural"))
                {
                    _naturalBar.GetComponent<Image>().fillAmount = _resource.Q / 100f / 18f;
                    _naturalText.text = "" + _resource.Q; 
                }
            }
        }

        public void ShowEFX()
        {
            // The sound starts with the animation, and the canvas is scaled up to 1 on every axis
            // over 0.3 seconds.
            AudioController.Play("0038_wire_whoosh");
            Hashtable hash = new Hashtable();
            hash.Add("x", 1f);
            hash.Add("y", 1f);
            hash.Add("z", 1f);
            hash.Add("time", 0.3f); 
            hash.Add("oncompletetarget", this.gameObject); 
            iTween.ScaleTo(_canvasObject, hash);
        }

        public void HideEFX()
        {
            // Shrinks to a near-zero scale rather than deactivating, so the canvas stays active
            // and ShowEFX can scale it back up.
            iTween.ScaleTo(_canvasObject, new Vector3(.001f, .001f, .001f), .3f);
        }

        public void ActiveTechnology()
        {
            // IsActive checks both the GameObject's hierarchy state and the component's enabled
            // flag. A bar hidden by an inactive parent or a disabled Image therefore takes the
            // SetActive(true) branch.
            if (_technologyBar.IsActive())
            {
                _technologyBar.gameObject.SetActive(false);

            }
            else 
            {
                _technologyBar.gameObject.SetActive(true);
            }
        }


        public void ActiveKnowledge()
        {
            if (_knowledgeBar.IsActive())
            {
                _knowledgeBar.gameObject.SetActive(false);

            }
            else
            {
                _knowledgeBar.gameObject.SetActive(true);
            }
        }

        public void ActiveTalent()
        {
            if (_talentBar.IsActive())
            {
                _talentBar.gameObject.SetActive(false);

            }
            else
            {
                _talentBar.gameObject.SetActive(true);
            }
        }

        public void ActivePeople()
        {
            if (_peopleBar.IsActive())
            {
                _peopleBar.gameObject.SetActive(false);

            }
            else
            {
                _peopleBar.gameObject.SetActive(true);
            }
        }

        public void ActiveNatural()
        {
            if (_naturalBar.IsActive())
            {
                _naturalBar.gameObject.SetActive(false);

            }
            else
            {
                _naturalBar.gameObject.SetActive(true);
            }
        }
    }

}
