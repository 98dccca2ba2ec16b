/*
 * Shows another player's business card as a minimized panel and a maximized panel, filled either
 * from a local Player or from a networked Photon player. For a networked player, the card is
 * looked up through the multiplayer client and the business deck. Both Init overloads store the
 * card in _businessCard, fill the minimized view and slide it to _anchorShow. ShowMaximizedCard
 * then reads that stored card to fill the maximized view, so an Init call must come first. The
 * maximized view rebuilds its partner grids each time it opens, picking online or local partner
 * data by PersistentData.Instance.IsMultiplayer. It closes either at once through
 * HideMaximizedCard, or through HideMaximizedCardOnPlayerBusinessComplete, which shrinks it and
 * then finishes in DisableMaximized.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    /// <summary>
    /// Single scene instance, reached by other code through
    /// SingletonMonoBehaviour&lt;OtherBusinessCard&gt;.Instance.
    /// </summary>
    public class OtherBusinessCard : SingletonMonoBehaviour<OtherBusinessCard>
    {
        /// <summary>
        /// Minimized and maximized views of the same card; Init and the hide methods leave only one
        /// of the two active.
        /// </summary>
        [SerializeField] GameObject _cardMinimized;
        [SerializeField] GameObject _cardMaximized;
        [SerializeField] Text _nameBusiness;
        [SerializeField] Image _minimizedResource1;
        [SerializeField] Image _minimizedResource2;
        /// <summary>
        /// Resource icons handed out by GetResourceImage according to the text of a resource name.
        /// </summary>
        [SerializeField] Sprite _resourceTechnology;
        [SerializeField] Sprite _resourceNatural;
        [SerializeField] Sprite _resourceKnowledge;
        [SerializeField] Sprite _resourceTalent;
        [SerializeField] Sprite _resourcePeople;
        [SerializeField] Transform _anchorShow;
        [SerializeField] Transform _anchorHide;
        /// <summary>
        /// World position the maximized card moves to when FillMaximizedCard runs.
        /// </summary>
        [SerializeField] Transform _anchorCardMaximized;
        /// <summary>
        /// Its world position is passed to iTween.MoveAdd as a relative offset, not as a
        /// destination.
        /// </summary>
        [SerializeField] Transform _anchorCardMaximizedHide;
        /// <summary>
        /// Minimized "+N" requirement labels, blanked when the matching requirement is zero or
        /// less.
        /// </summary>
        [SerializeField] Text _valueRequired1;
        [SerializeField] Text _valueRequired2;

        Player _player;
        ExitGames.Client.Photon.LoadBalancing.Player _playerOnline;
        /// <summary>
        /// Card shown by both views; set by either Init overload and read again by
        /// FillMaximizedCard.
        /// </summary>
        BusinessCard _businessCard;
        [SerializeField] Text _businessName;
        [SerializeField] Text _businessDescription;
        /// <summary>
        /// Maximized requirement labels; indices 0 and 1 are written, so the array needs at least
        /// two entries.
        /// </summary>
        [SerializeField] Text[] _requirementsValues;
        /// <summary>
        /// Check marks: the maximized pair and the minimized pair are shown together when a
        /// requirement is already met.
        /// </summary>
        [SerializeField] Image _imageOk1;
        [SerializeField] Image _imageOk2;
        [SerializeField] Image _imageMinimizedOk1;
        [SerializeField] Image _imageMinimizedOk2;
        [SerializeField] Image _maximizedResource1;
        [SerializeField] Image _maximizedResource2;
        [SerializeField] Text _resultEntrepreneur;
        [SerializeField] Text _resultInvestor;
        [SerializeField] Text _diceMultiplyInvestor;
        [SerializeField] Text _diceMultiplyEntrepreneur;
        [SerializeField] Image _territoryReward1;
        /// <summary>
        /// Name grids and percentage grids are filled in step, so row k of a name grid lines up
        /// with row k of its percentage grid.
        /// </summary>
        [SerializeField] Transform _gridEntrepreneur;
        [SerializeField] Transform _gridEntrepreneurPorcentage;
        [SerializeField] Transform _gridInvestor;
        [SerializeField] Transform _gridInvestorPorcentage;
        /// <summary>
        /// Prefabs with a Text component, instantiated once per partner row.
        /// </summary>
        [SerializeField] GameObject _partnerName;
        [SerializeField] GameObject _partnerPorcentage;

        [SerializeField] Text _territoryReward;
        [SerializeField] Image _businessImageMinimized;
        [SerializeField] Image _businessImageMaximized;
        [SerializeField] GameObject _blockPanel;
        [SerializeField] GameObject _blockWorld;
        /// <summary>
        /// Moved to the end of its sibling list after this object when the maximized card opens.
        /// </summary>
        [SerializeField] Transform _otherManager;

        [SerializeField] Text _playerBusinessText;

        /// <summary>
        /// Linear scan of the territory's resources, matching R.N by exact, case-sensitive string
        /// equality; returns the first match's Q, or 0 when nothing matches or the list is empty.
        /// For example, with resources Natural=4 and People=2, "People" returns 2 and "people"
        /// returns 0.
        /// </summary>
        public int GetTerritoryResourceValue(Territory territory, string resource)
        {
            foreach (TerritoryResource tr in territory.Resources)
            {
                if (tr.R.N == resource)
                {
                    return tr.Q;
                }
            }

            return 0;
        }

        /// <summary>
        /// Fills the minimized view from a local player's business card. It indexes
        /// RequiredResources[0] and [1], so the card must have at least two required resources.
        /// </summary>
        public void Init(Player player)
        {
            _player = player;

            _businessCard = _player.MyBusinessCard;
            _nameBusiness.text = player.MyBusinessCard.Name;

            _minimizedResource1.sprite = GetResourceImage(_player.MyBusinessCard.RequiredResources[0].R.N);
            _minimizedResource2.sprite = GetResourceImage(_player.MyBusinessCard.RequiredResources[1].R.N);

            // Labels are written before the checks below, so a met requirement ends up blank
            // rather than showing "+0"; TotalRequired 3 gives "+3".
            _valueRequired1.text = "+" + _player.MyBusinessCard.RequiredResources[0].TotalRequired;
            _valueRequired2.text = "+" + _player.MyBusinessCard.RequiredResources[1].TotalRequired;

            _businessImageMinimized.sprite = _player.MyBusinessCard.Icon;

            _cardMinimized.SetActive(true);
            _cardMaximized.SetActive(false);

            // A requirement of 0 or less counts as met: the check marks appear and the label is
            // cleared.
            if (_player.MyBusinessCard.RequiredResources[0].TotalRequired > 0)
            {
                _imageOk1.gameObject.SetActive(false);
                _imageMinimizedOk1.gameObject.SetActive(false);
            }
            else
            {
                _imageOk1.gameObject.SetActive(true);
                _imageMinimizedOk1.gameObject.SetActive(true);
                _valueRequired1.text = string.Empty;
            }

            if (_player.MyBusinessCard.RequiredResources[1].TotalRequired > 0)
            {
                _imageOk2.gameObject.SetActive(false);
                _imageMinimizedOk2.gameObject.SetActive(false);
            }
            else
            {
                _imageOk2.gameObject.SetActive(true);
                _imageMinimizedOk2.gameObject.SetActive(true);
                _valueRequired2.text = string.Empty;
            }

            // Slides the minimized card to _anchorShow over 0.5 seconds.
            iTween.MoveTo(_cardMinimized, _anchorShow.position, 0.5f);
        }

        /// <summary>
        /// Networked counterpart of Init(Player): finds the card name by the Photon player's ID and
        /// fetches that card from the business deck.
        /// </summary>
        public void Init(ExitGames.Client.Photon.LoadBalancing.Player player)
        {
            _playerOnline = player;

            string businessCardName = GameMultiplayerClient.Instance.GetPlayerBusinessCard(_playerOnline.ID);
            _businessCard = GameManager.Instance.BusinessDeck.GetCard(businessCardName) as BusinessCard;
            // Runs before Name, Icon or RequiredResources are read below, so those reads see
            // whatever these two calls set.
            _businessCard.LoadOnlineData();
            _businessCard.LoadIcon();


            _nameBusiness.text = _businessCard.Name;

            _minimizedResource1.sprite = GetResourceImage(_businessCard.RequiredResources[0].R.N);
            _minimizedResource2.sprite = GetResourceImage(_businessCard.RequiredResources[1].R.N);

            _businessImageMinimized.sprite = _businessCard.Icon;

            _valueRequired1.text = "+" + _businessCard.RequiredResources[0].TotalRequired;
            _valueRequired2.text = "+" + _businessCard.RequiredResources[1].TotalRequired;

            if (_businessCard.RequiredResources[0].TotalRequired > 0)
            {
                _imageOk1.gameObject.SetActive(false);
                _imageMinimizedOk1.gameObject.SetActive(false);
            }
            else
            {
                _imageOk1.gameObject.SetActive(true);
                _imageMinimizedOk1.gameObject.SetActive(true);
                _valueRequired1.text = string.Empty;
            }

            if (_businessCard.RequiredResources[1].TotalRequired > 0)
            {
                _imageOk2.gameObject.SetActive(false);
                _imageMinimizedOk2.gameObject.SetActive(false);
            }
            else
            {
                _imageOk2.gameObject.SetActive(true);
                _imageMinimizedOk2.gameObject.SetActive(true);
                _valueRequired2.text = string.Empty;
            }

            _cardMinimized.SetActive(true);
            _cardMaximized.SetActive(false);

            string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(_businessCard.BusinessOwnerOnline.PId);
            Territory territory = GameManager.Instance.GameMap.GetTerritory(territoryId);

            iTween.MoveTo(_cardMinimized, _anchorShow.position, 0.5f);
        }

        /// <summary>
        /// Matches case-insensitive substrings in a fixed order, and the first hit wins, so
        /// "Technology Talent" maps to the technology sprite. A name with none of the five words
        /// falls back to the talent sprite.
        /// </summary>
        Sprite GetResourceImage(string name)
        {
            if (name.ToLower().Contains("technology"))
            {
                return _resourceTechnology;
            }

            if (name.ToLower().Contains("natural"))
            {
                return _resourceNatural;
            }

            if (name.ToLower().Contains("knowledge"))
            {
                return _resourceKnowledge;
            }

            if (name.ToLower().Contains("people"))
            {
                return _resourcePeople;
            }

            if (name.ToLower().Contains("talent"))
            {
                return _resourceTalent;
            }

            return _resourceTalent;
        }

        /// <summary>
        /// Moves the minimized card 500 units along x relative to where it is, over one second.
        /// iTween then calls HideCard on this GameObject by name. The card is not deactivated here.
        /// </summary>
        public void Hide()
        {
            Hashtable args = new Hashtable();

            args.Add("x", 500f);
            args.Add("time", 1.0f);
            args.Add("oncompletetarget", gameObject);
            args.Add("oncomplete", "HideCard");

            iTween.MoveAdd(_cardMinimized, args);

            AudioController.Play("0048_switch_slide_3");
        }

        void HideCard()
        {

        }

        /// <summary>
        /// Opens the detailed view. The two block objects turned on here are turned off again by
        /// HideMaximizedCard or DisableMaximized.
        /// </summary>
        public void ShowMaximizedCard()
        {
            _blockPanel.SetActive(true);
            _blockWorld.SetActive(true);

            _cardMinimized.SetActive(false);
            _cardMaximized.SetActive(true);

            // In a UI hierarchy, later siblings draw over earlier ones. Because _otherManager is
            // moved last, it ends up above this card.
            transform.SetAsLastSibling();
            _otherManager.SetAsLastSibling();

            FillMaximizedCard();

            AudioController.Play("0048_switch_slide_3");
        }

        /// <summary>
        /// Fills every maximized field from _businessCard and rebuilds the partner grids. Scale and
        /// move tweens run for one second while the content is written.
        /// </summary>
        void FillMaximizedCard()
        {
            // Carrega a carta
            iTween.ScaleTo(_cardMaximized.gameObject, new Vector3(0.80107f, 0.80107f, 0.80107f), 1.0f);
            iTween.MoveTo(_cardMaximized.gameObject, _anchorCardMaximized.position, 1.0f);

            // Online games name the owner by PId through GameManager; local games use the owner's
            // Partner.Name. Either name is placed into the localized "PlayerBusiness" format
            // string.
            if (PersistentData.Instance.IsMultiplayer)
            {
                string territoryId = GameMultiplayerClient.Instance.GetPlayerTerritory(_businessCard.BusinessOwnerOnline.PId);
                Territory territory = GameManager.Instance.GameMap.GetTerritory(territoryId);

                _playerBusinessText.text = string.Format(LanguageManager.LoadText("Gameplay", "PlayerBusiness"),
                    GameManager.Instance.GetPlayerNameOnline(_businessCard.BusinessOwnerOnline.PId));
            }
            else
            {
               _playerBusinessText.text =  string.Format(LanguageManager.LoadText("Gameplay", "PlayerBusiness"), 
                   _businessCard.BusinessOwner.Partner.Name);
            }
            _businessName.text = _businessCard.Name;
            _businessDescription.text = _businessCard.Description;

            _businessImageMaximized.sprite = _businessCard.Icon;

            // Same met/unmet rule as in Init: above 0 shows "+N" with no check mark, otherwise the
            // label is blank and the check mark shows.
            if (_businessCard.RequiredResources[0].TotalRequired > 0)
            {
                _requirementsValues[0].text = "+" + _businessCard.RequiredResources[0].TotalRequired;
                _imageOk1.gameObject.SetActive(false);
            }
            else
            {
                _requirementsValues[0].text = string.Empty;
                _imageOk1.gameObject.SetActive(true);
            }

            if (_businessCard.RequiredResources[1].TotalRequired > 0)
            {
                _requirementsValues[1].text = "+" + _businessCard.RequiredResources[1].TotalRequired;
                _imageOk2.gameObject.SetActive(false);
            }
            else
            {
                _requirementsValues[1].text = string.Empty;
                _imageOk2.gameObject.SetActive(true);
            }

            // Resultados
            _maximizedResource1.sprite = GetResourceImage(_businessCard.RequiredResources[0].R.N);
            _maximizedResource2.sprite = GetResourceImage(_businessCard.RequiredResources[1].R.N);

            // Multipliers are shown as "X " plus the value, so 2 gives "X 2".
            _diceMultiplyEntrepreneur.text = "X " + _businessCard.EntrepreneurRewardMultiply;
            _diceMultiplyInvestor.text = "X " + _businessCard.InvestorRewardMultiply;

            // Reward amount as "+Q", with its icon chosen by the reward resource's name.
            _territoryReward.text = "+" + _businessCard.RewardResource.Q;
            _territoryReward1.sprite = GetResourceImage(_businessCard.RewardResource.R.N);

            // Clears rows from any earlier opening so they are not shown twice. Destroy is
            // deferred until the end of the frame, so removing children while looping over the
            // transform is allowed.
            foreach (Transform child in _gridEntrepreneur)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in _gridEntrepreneurPorcentage)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in _gridInvestor)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in _gridInvestorPorcentage)
            {
                Destroy(child.gameObject);
            }

            #region Partners

            // Rows are added owner first, then partners in list order. Someone appears in the
            // entrepreneur grids only if that share is above 0, and in the investor grids only if
            // that share is above 0, so one person can appear in both or in neither.
            if (PersistentData.Instance.IsMultiplayer)
            {
                if (_businessCard.BusinessOwnerOnline.EP > 0)
                {
                    // After parenting, the row copies the grid's localScale; the percentage row is
                    // made right after so the two grids stay aligned.
                    GameObject p = Instantiate(_partnerName, _gridEntrepreneur.position, _gridEntrepreneur.rotation) as GameObject;
                    p.transform.SetParent(_gridEntrepreneur.transform);
                    p.transform.localScale = _gridEntrepreneur.localScale;
                    p.GetComponent<Text>().text = GameManager.Instance.GetPlayerNameColoredOnline(_businessCard.BusinessOwnerOnline.PId);

                    GameObject q = Instantiate(_partnerPorcentage, _gridEntrepreneurPorcentage.position, _gridEntrepreneurPorcentage.rotation) as GameObject;
                    q.transform.SetParent(_gridEntrepreneurPorcentage.transform);
                    q.transform.localScale = _gridEntrepreneurPorcentage.localScale;
                    // Percentages are shown as the raw number plus "%", so an EP of 60 gives
                    // "60%".
                    q.GetComponent<Text>().text = _businessCard.BusinessOwnerOnline.EP + "%";
                }

                if (_businessCard.BusinessOwnerOnline.IP > 0)
                {
                    GameObject p = Instantiate(_partnerName, _gridInvestor.position, _gridInvestor.rotation) as GameObject;
                    p.transform.SetParent(_gridInvestor.transform);
                    p.transform.localScale = _gridInvestor.localScale;
                    p.GetComponent<Text>().text = GameManager.Instance.GetPlayerNameColoredOnline(_businessCard.BusinessOwnerOnline.PId);

                    GameObject q = Instantiate(_partnerPorcentage, _gridInvestorPorcentage.position, _gridInvestorPorcentage.rotation) as GameObject;
                    q.transform.SetParent(_gridInvestorPorcentage.transform);
                    q.transform.localScale = _gridInvestorPorcentage.localScale;
                    q.GetComponent<Text>().text = _businessCard.BusinessOwnerOnline.IP + "%";
                }

                // Each online partner gets the same two checks as the owner, named by PId with a
                // colored name.
                foreach (PartnerDataOnline partner in _businessCard.PartnersOnline)
                {
                    if (partner.EP > 0)
                    {
                        GameObject p = Instantiate(_partnerName, _gridEntrepreneur.position, _gridEntrepreneur.rotation) as GameObject;
                        p.transform.SetParent(_gridEntrepreneur.transform);
                        p.transform.localScale = _gridEntrepreneur.localScale;
                        p.GetComponent<Text>().text = GameManager.Instance.GetPlayerNameColoredOnline(partner.PId);

                        GameObject q = Instantiate(_partnerPorcentage, _gridEntrepreneurPorcentage.position, _gridEntrepreneurPorcentage.rotation) as GameObject;
                        q.transform.SetParent(_gridEntrepreneurPorcentage.transform);
                        q.transform.localScale = _gridEntrepreneurPorcentage.localScale;
                        q.GetComponent<Text>().text = partner.EP + "%";
                    }

                    if (partner.IP > 0)
                    {
                        GameObject p = Instantiate(_partnerName, _gridInvestor.position, _gridInvestor.rotation) as GameObject;
                        p.transform.SetParent(_gridInvestor.transform);
                        p.transform.localScale = _gridInvestor.localScale;
                        p.GetComponent<Text>().text = GameManager.Instance.GetPlayerNameColoredOnline(partner.PId);

                        GameObject q = Instantiate(_partnerPorcentage, _gridInvestorPorcentage.position, _gridInvestorPorcentage.rotation) as GameObject;
                        q.transform.SetParent(_gridInvestorPorcentage.transform);
                        q.transform.localScale = _gridInvestorPorcentage.localScale;
                        q.GetComponent<Text>().text = partner.IP + "%";
                    }                    
                }
            }
            else
            {
                // Local games use plain Partner.Name text and the full
                // EntrepreneurPercentage/InvestorPercentage fields in place of EP/IP.
                if (_businessCard.BusinessOwner.EntrepreneurPercentage > 0)
                {
                    GameObject p = Instantiate(_partnerName, _gridEntrepreneur.position, _gridEntrepreneur.rotation) as GameObject;
                    p.transform.SetParent(_gridEntrepreneur.transform);
                    p.transform.localScale = _gridEntrepreneur.localScale;
                    p.GetComponent<Text>().text = _businessCard.BusinessOwner.Partner.Name;

                    GameObject q = Instantiate(_partnerPorcentage, _gridEntrepreneurPorcentage.position, _gridEntrepreneurPorcentage.rotation) as GameObject;
                    q.transform.SetParent(_gridEntrepreneurPorcentage.transform);
                    q.transform.localScale = _gridEntrepreneurPorcentage.localScale;
                    q.GetComponent<Text>().text = _businessCard.BusinessOwner.EntrepreneurPercentage + "%";
                }

                if (_businessCard.BusinessOwner.InvestorPercentage > 0)
                {
                    GameObject p = Instantiate(_partnerName, _gridInvestor.position, _gridInvestor.rotation) as GameObject;
                    p.transform.SetParent(_gridInvestor.transform);
                    p.transform.localScale = _gridInvestor.localScale;
                    p.GetComponent<Text>().text = _businessCard.BusinessOwner.Partner.Name;

                    GameObject q = Instantiate(_partnerPorcentage, _gridInvestorPorcentage.position, _gridInvestorPorcentage.rotation) as GameObject;
                    q.transform.SetParent(_gridInvestorPorcentage.transform);
                    q.transform.localScale = _gridInvestorPorcentage.localScale;
                    q.GetComponent<Text>().text = _businessCard.BusinessOwner.InvestorPercentage + "%";
                }

                // Each local partner gets the same entrepreneur and investor checks as the owner
                // above.
                foreach (PartnerData partner in _businessCard.Partners)
                {
                    if (partner.EntrepreneurPercentage > 0)
                    {
                        GameObject p = Instantiate(_partnerName, _gridEntrepreneur.position, _gridEntrepreneur.rotation) as GameObject;
                        p.transform.SetParent(_gridEntrepreneur.transform);
                        p.transform.localScale = _gridEntrepreneur.localScale;
                        p.GetComponent<Text>().text = partner.Partner.Name;

                        GameObject q = Instantiate(_partnerPorcentage, _gridEntrepreneurPorcentage.position, _gridEntrepreneurPorcentage.rotation) as GameObject;
                        q.transform.SetParent(_gridEntrepreneurPorcentage.transform);
                        q.transform.localScale = _gridEntrepreneurPorcentage.localScale;
                        q.GetComponent<Text>().text = partner.EntrepreneurPercentage + "%";
                    }

                    if (partner.InvestorPercentage > 0)
                    {
                        GameObject p = Instantiate(_partnerName, _gridInvestor.position, _gridInvestor.rotation) as GameObject;
                        p.transform.SetParent(_gridInvestor.transform);
                        p.transform.localScale = _gridInvestor.localScale;
                        p.GetComponent<Text>().text = partner.Partner.Name;

                        GameObject q = Instantiate(_partnerPorcentage, _gridInvestorPorcentage.position, _gridInvestorPorcentage.rotation) as GameObject;
                        q.transform.SetParent(_gridInvestorPorcentage.transform);
                        q.transform.localScale = _gridInvestorPorcentage.localScale;
                        q.GetComponent<Text>().text = partner.InvestorPercentage + "%";
                    }
                }
            }

            #endregion // Partners
            AudioController.Play("0048_switch_slide_3");
        }

        /// <summary>
        /// Closes the maximized view straight away: unblocks, starts a relative move by the hide
        /// anchor's position, and swaps back to the minimized view in the same call.
        /// </summary>
        public void HideMaximizedCard()
        {            
            _blockPanel.SetActive(false);
            _blockWorld.SetActive(false);

            iTween.MoveAdd(_cardMaximized, _anchorCardMaximizedHide.position, 0.5f);

            _cardMinimized.SetActive(true);
            _cardMaximized.SetActive(false);

            AudioController.Play("0048_switch_slide_3");
        }

        /// <summary>
        /// Shrinks the maximized card to 0.01 scale while moving it onto the minimized card, both
        /// over 0.3 seconds. Only the scale tween has a callback, so DisableMaximized runs when the
        /// shrink finishes.
        /// </summary>
        public void HideMaximizedCardOnPlayerBusinessComplete()
        {
            Hashtable args = new Hashtable();

            args.Add("x", 0.01f);
            args.Add("y", 0.01f);
            args.Add("z", 0.01f);
            args.Add("time", 0.3f);
            args.Add("oncompletetarget", gameObject);
            args.Add("oncomplete", "DisableMaximized");

            iTween.ScaleTo(_cardMaximized.gameObject, args);
            iTween.MoveTo(_cardMaximized.gameObject, _cardMinimized.transform.position, 0.3f);

            AudioController.Play("0048_switch_slide_3");
        }

        /// <summary>
        /// Runs as the iTween oncomplete callback: unblocks, shows the partners info screen, then
        /// restores the minimized view.
        /// </summary>
        void DisableMaximized()
        {
            _blockPanel.SetActive(false);
            _blockWorld.SetActive(false);

            SingletonMonoBehaviour<OtherPlayerBusinessPartners>.Instance.ShowInfoScreen();

            _cardMinimized.SetActive(true);
            _cardMaximized.SetActive(false);
        }
    }
}
