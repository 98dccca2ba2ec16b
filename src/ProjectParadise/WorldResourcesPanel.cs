/*
 * Toggles a world resources overlay. PanelResourcesOn, which does nothing in the tutorial,
 * disables camera selection, shows the overlay objects, shifts the gameplay UI 10000 units up out
 * of view and reveals each WorldResourcesUI in turn from a coroutine. PanelResourcesOff puts the
 * gameplay UI back at its initial anchor, re-enables selection and hides the overlay after a short
 * delay. The Set* methods flip a check image and forward the toggle to every entry of _listUI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class WorldResourcesPanel : SingletonMonoBehaviour<WorldResourcesPanel>
    {
        [SerializeField]
        private List<WorldResourcesUI> _listUI;

        [SerializeField]
        private GameObject _gamePlayUI;

        [SerializeField]
        private GameObject _worldResourcesPanel;

        [SerializeField]
        private GameObject _worldResources;

        [SerializeField]
        private GameCamera _gameCamera;

        [SerializeField]
        private Image _okTechnology;

        [SerializeField]
        private Image _okKnowledge;

        [SerializeField]
        private Image _okTalent;

        [SerializeField]
        private Image _okPeople;

        [SerializeField]
        private Image _okNatural;

        [SerializeField]
        private GameObject _floorAlpha;

        [SerializeField]
        private GameObject _territoriesDivision;

        [SerializeField]
        private Transform _initialPositionGameUI;

        private void Start()
        {
            // The anchor is the absolute position that PanelResourcesOff restores, undoing the
            // upward Translate in PanelResourcesOn.
            _gamePlayUI.transform.position = _initialPositionGameUI.position;
        }

        public void PanelResourcesOff()
        {
            _gamePlayUI.transform.position = _initialPositionGameUI.position;
            // Unlike PanelResourcesOn, this method has no tutorial guard.
            StartCoroutine(HideAllTerritoryResources());
            GameManager.Instance.GameCamera.EnableSelection();
        }

        public void PanelResourcesOn()
        {
            if (PersistentData.Instance.IsTutorial)
            {
                return;
            }
            GameManager.Instance.GameCamera.DisableSelection();
            AudioController.Play("0024_ui_feedback_13");
            _floorAlpha.SetActive(true);

            _gameCamera.ShowResources();
            _worldResources.SetActive(true);
            _worldResourcesPanel.SetActive(true);
            // Translate is relative, so two calls would move the UI 20000 up; PanelResourcesOff
            // still restores it, because it sets an absolute position.
            _gamePlayUI.transform.Translate(0f, 10000f, 0f);
            _territoriesDivision.SetActive(false);
            StartCoroutine(ShowAllTerritoryResources());
        }

        private IEnumerator ShowAllTerritoryResources()
        {
            // The first entry appears after 0.2s and each next one 0.1s later; with five entries
            // the last appears at 0.6s.
            yield return new WaitForSeconds(0.2f);
            foreach (WorldResourcesUI resource in _listUI)
            {
                resource.ShowResources();
                resource.ShowEFX();
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Effects are hidden immediately, and the camera, floor and panels follow 0.2s later.
        /// </summary>
        private IEnumerator HideAllTerritoryResources()
        {
            foreach (WorldResourcesUI resource in _listUI)
            {
                resource.HideEFX();
            }

            yield return new WaitForSeconds(0.2f);
            _gameCamera.HideResources();
            _floorAlpha.SetActive(false);
            _worldResourcesPanel.SetActive(false);
            _worldResources.SetActive(false);
            _territoriesDivision.SetActive(true);
        }

        /// <summary>
        /// IsActive is false when the image is disabled or a parent is inactive; in that case the
        /// check object is set active. Every list entry is notified the same way, whichever way the
        /// check flipped.
        /// </summary>
        public void SetTechnology()
        {
            if (_okTechnology.IsActive())
            {
                _okTechnology.gameObject.SetActive(false);
            }
            else
            {
                _okTechnology.gameObject.SetActive(true);
            }

            foreach (WorldResourcesUI item in _listUI)
            {
                item.ActiveTechnology();
            }
        }

        /// <summary>
        /// Same toggle as SetTechnology, for the knowledge check and each entry's knowledge layer.
        /// </summary>
        public void SetKnowledge()
        {
            if (_okKnowledge.IsActive())
            {
                _okKnowledge.gameObject.SetActive(false);
            }
            else
            {
                _okKnowledge.gameObject.SetActive(true);
            }

            foreach (WorldResourcesUI item in _listUI)
            {
                item.ActiveKnowledge();
            }
        }

        /// <summary>
        /// Same toggle as SetTechnology, for the talent check and each entry's talent layer.
        /// </summary>
        public void SetTalent()
        {
            if (_okTalent.IsActive())
            {
                _okTalent.gameObject.SetActive(false);
            }
            else
            {
                _okTalent.gameObject.SetActive(true);
            }

            foreach (WorldResourcesUI item in _listUI)
            {
                item.ActiveTalent();
            }
        }

        /// <summary>
        /// Same toggle as SetTechnology, for the people check and each entry's people layer.
        /// </summary>
        public void SetPeople()
        {
            if (_okPeople.IsActive())
            {
                _okPeople.gameObject.SetActive(false);
            }
            else
            {
                _okPeople.gameObject.SetActive(true);
            }

            foreach (WorldResourcesUI item in _listUI)
            {
                item.ActivePeople();
            }
        }

        /// <summary>
        /// Same toggle as SetTechnology, for the natural check and each entry's natural layer.
        /// </summary>
        public void SetNatural()
        {
            if (_okNatural.IsActive())
            {
                _okNatural.gameObject.SetActive(false);
            }
            else
            {
                _okNatural.gameObject.SetActive(true);
            }

            foreach (WorldResourcesUI item in _listUI)
            {
                item.ActiveNatural();
            }
        }
    }
}
