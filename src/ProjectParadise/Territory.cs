/*
 * Represents one selectable board territory as a Unity component: it owns a TerritoryData record
 * of resource quantities, an owner and finished businesses, and turns that state into visuals such
 * as the owner's pin, the business buildings and the selection highlight. Init must run first. It
 * builds or fetches the data, and every other member reads _territoryData through it. In
 * multiplayer, each change is serialized and pushed through GameMultiplayerClient by
 * SaveOnlineData, and LoadOnlineData pulls it back and redraws. Offline, the owner is kept as a
 * Player reference and finished businesses as BusinessCard objects. Quantity changes reach the
 * territory and card panels through the OnValueChange listener each resource carries.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using DG.Tweening;

namespace ProjectParadise
{
    public class Territory : MonoBehaviour
    {
        public const int MIN_VALUE_TO_BE_SUSTAINABLE = 1;
        private Transform _transform;
        private float _yInitialPosition;
        private const float _overY = 0.1f;
        /// <summary>
        /// Created in Init; in multiplayer it is replaced wholesale by LoadOnlineData, so never
        /// cache its lists across a load.
        /// </summary>
        private TerritoryData _territoryData;
        [SerializeField] private string _id;
        [SerializeField] private Transform _spawnPoint;
        /// <summary>
        /// Offline ownership lives here. In multiplayer, the owner is read from _territoryData.Oid
        /// instead.
        /// </summary>
        private Player _owner;
        [SerializeField] private GameObject _cameraPosition;
        [SerializeField] private GameObject _highlightObject;
        private bool _up = false;
        /// <summary>
        /// Three building tiers indexed 0 to 2, shown by SetBusinessOnMap. The array needs at least
        /// three elements because all three indices are accessed unconditionally.
        /// </summary>
        [SerializeField] private GameObject[] _businessMap;
        [SerializeField] private GameObject _particle;
        [SerializeField] private GameObject _particleSustentable;
        [SerializeField] private GameObject _particleInsustentable;
        [SerializeField] private Material _materialNormal;
        [SerializeField] private Material _materialSelected;
        [SerializeField] private Transform _selectLine;
        /// <summary>
        /// Created in Start, so AddFinishedBusiness called before Start has run would hit a null
        /// list.
        /// </summary>
        private List<BusinessCard> _finishedBusinessCardsOffline;
        /// <summary>
        /// Shared between ScaleUP and ScaleDown: ScaleDown returns every business object to
        /// whatever scale the latest ScaleUP call recorded.
        /// </summary>
        private Vector3 _tempScale;
        public List<string> FinishedBusinessHereOnline
        {
            // Returns the live list inside _territoryData. Items added directly bypass
            // SaveOnlineData, unlike AddFinishBusinessOnline.
            get { return _territoryData.finishedBusinessOnline; }
        }
        public List<BusinessCard> FinishedBusinessHereOffline
        {
            get { return _finishedBusinessCardsOffline; }
            private set { _finishedBusinessCardsOffline = value; }
        }
        public TerritoryData Data
        {
            get { return _territoryData; }
            set { _territoryData = value; }
        }
        public List<TerritoryResource> Resources
        {
            get
            {
                // Null until Init has created the data, so callers that iterate Resources depend
                // on Init having run.
                if (_territoryData == null)
                    return null;
                return _territoryData.R;
            }
        }
        public string Id
        {
            get { return _id; }
        }
        public string Name
        {
            get;
            private set;
        }
        public Player TerrytoryOwner
        {
            get
            {
                return _owner;
            }
            set
            {
                // The field is set before branching so the offline branch can test _owner for the
                // new value.
                _owner = value;
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                {
                    if (value == null)
                    {
                        // -1 is the "no owner" sentinel that HaveOwner checks for in multiplayer.
                        _territoryData.Oid = -1;
                        for (int i = _spawnPoint.childCount - 1; i > -1; i--)
                            Destroy(_spawnPoint.GetChild(0).gameObject);
                    }
                    else
                    {
                        value.MyTerritory = this;
                        // The stored id is the client's LocalPlayerId, not an id read from the
                        // passed Player, and SaveOnlineData then publishes it.
                        _territoryData.Oid = GameMultiplayerClient.Instance.LocalPlayerId;
                    }
                    SaveOnlineData();
                }
                else
                {
                    if (_owner == null)
                    {
                        for (int i = _spawnPoint.childCount - 1; i > -1; i--)
                            Destroy(_spawnPoint.GetChild(0).gameObject);
                    }
                    else
                    {
                        value.MyTerritory = this;
                    }
                }
            }
        }
        public int OwnerId
        {
            get
            {
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                    return _territoryData.Oid;
                // Offline there is no numeric owner id, so -1 is returned even when _owner is set.
                return -1;
            }
            set
            {
                // Ignored offline, where ownership comes from the TerrytoryOwner reference.
                // Online, CheckPine follows immediately so the pin appears or is removed with the
                // new id.
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                {
                    _territoryData.Oid = value;
                    CheckPine();
                }
            }
        }
        public Transform SpawnPoint
        {
            get { return _spawnPoint; }
        }
        public bool CanBeSelected
        {
            get
            {
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                    return GameMultiplayerClient.Instance.CanSelectTerritory(this.Id);
                return true;
            }
        }
        public bool CanBeChosen
        {
            get
            {
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                    return GameMultiplayerClient.Instance.CanChooseTerritory(this.Id);
                return true;
            }
        }
        public bool HaveOwner
        {
            get
            {
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                    return _territoryData.Oid > -1;
                return _owner != null;
            }
        }
        public Transform CameraDestination
        {
            get
            {
                return _cameraPosition.transform;
            }
        }
        public bool IsSustainable
        {
            // Needs five or more resources at or above GameManager.RESORUCES_TO_BE_SUSTAINABLE,
            // counted by SustainableResourcesQuantity.
            get { return SustainableResourcesQuantity > 4; }
        }
        public int SustainableResourcesQuantity
        {
            get
            {
                var sustainableResourcesQuantity = 0;
                if (Resources != null)
                {
                    foreach (var r in Resources)
                    {
                        if (r.Q >= GameManager.RESORUCES_TO_BE_SUSTAINABLE)
                            ++sustainableResourcesQuantity;
                    }
                }
                return sustainableResourcesQuantity;
            }
        }
        public bool CanUpdatePanel
        {
            get
            {
                // Blocks panel refresh once the territory is owned and the local player's
                // completed-business state has moved off None.
                if (HaveOwner && GameMultiplayerClient.Instance.GetPlayerCompletedBusinessState(GameMultiplayerClient.Instance.LocalPlayerId) != PlayerCompleteBusinessState.None)
                    return false;
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                {
                    // An accepted resource-exchange offer also freezes the panel, for the local
                    // player online or the human player offline.
                    if (GameManager.Instance.LocalPlayer.AcceptedOfferResourcesExchange)
                        return false;
                }
                else
                {
                    if (GameManager.Instance.HumanPlayer.AcceptedOfferResourcesExchange)
                        return false;
                }
                return true;
            }
        }
        private void Start()
        {
            // Gives the camera anchor a per-territory name, for example "Camera Territory03".
            _cameraPosition.name = "Camera " + this._id;
            _finishedBusinessCardsOffline = new List<BusinessCard>();
        }
        /// <summary>
        /// Registered as every resource's OnValueChange handler, so it runs on each quantity
        /// assignment. Offline, both panels refresh unconditionally; online, only TerritoryPanel
        /// refreshes, and only when CanUpdatePanel allows it.
        /// </summary>
        private void UpdateValues()
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                if (CanUpdatePanel)
                    SingletonMonoBehaviour<TerritoryPanel>.Instance.SetTerritoryPanelValues();
            }
            else
            {
                SingletonMonoBehaviour<OtherTerritoryCard>.Instance.SetTerritoryPanelValues();
                SingletonMonoBehaviour<TerritoryPanel>.Instance.SetTerritoryPanelValues();
            }
        }
        public void Init()
        {
            _territoryData = new TerritoryData();
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                // True means nothing was stored on the server for this id and random quantities
                // were generated, so they are saved. Otherwise the stored copy is loaded, which
                // replaces the fresh TerritoryData made above.
                var generatedFresh = _territoryData.SetData(_id);
                if (generatedFresh)
                    SaveOnlineData();
                else
                    LoadOnlineData();
            }
            else
            {
                _territoryData.SetData();
                // Listeners go on the filled list; online, LoadOnlineData adds them.
                foreach (var r in Resources)
                    r.OnValueChange += UpdateValues;
                // Tutorial overrides run after the listeners are attached, so each 600 assignment
                // fires UpdateValues and refreshes the panels. Matching is case-insensitive
                // substring on the resource name, so "People Power" would also match "people".
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsTutorial)
                {
                    if (_id == "Territory03")
                    {
                        foreach (var r in Resources)
                        {
                            if (r.R.N.ToLower().Contains("people") || r.R.N.ToLower().Contains("knowledge"))
                                r.Q = 600;
                        }
                    }

                    if (_id == "Territory06")
                    {
                        foreach (var r in Resources)
                        {
                            if (r.R.N.ToLower().Contains("natural") || r.R.N.ToLower().Contains("technology"))
                                r.Q = 600;
                        }
                    }

                    if (_id == "Territory07")
                    {
                        foreach (var r in Resources)
                        {
                            if (r.R.N.ToLower().Contains("people") || r.R.N.ToLower().Contains("knowledge"))
                                r.Q = 600;
                        }
                    }
                }
            }
            Name = LanguageManager.LoadText("TerritoriesName", _id);
            _up = false;
            _transform = transform;
            // Captures the transform and its starting height after the data is ready.
            _yInitialPosition = _transform.localPosition.y;

        }
        public void SaveOnlineData()
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                var json = Utils.SerializeClass(_territoryData);
                // The key drops spaces from the id, matching LoadOnlineData and
                // TerritoryData.SetData(string) so all three address the same server entry.
                GameMultiplayerClient.Instance.SetTerritoryData(Utils.RemoveEmptySpace(_id), json);
                var territotiesIds = new List<string>();
                territotiesIds.Add(this.Id);
                // Sends a load-territory message listing only this territory's id.
                GameMultiplayerClient.Instance.SendLoadTerritoryMessage(territotiesIds);
            }
        }
        public void LoadOnlineData()
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                var json = GameMultiplayerClient.Instance.GetTerritoryData(Utils.RemoveEmptySpace(_id));
                // Nothing stored means the current data is kept and no listeners are attached by
                // this call.
                if (string.IsNullOrEmpty(json))
                    return;
                _territoryData = Utils.DeserializeClass<TerritoryData>(json);
                CheckPine();
                // playFx is false so a reload redraws the building tiers without sound or
                // particles.
                SetBusinessOnMap(false);
                if (CanUpdatePanel)
                    SingletonMonoBehaviour<TerritoryPanel>.Instance.SetTerritoryPanelValues();
                if (GameManager.Instance != null && GameManager.Instance.LocalPlayer != null
                    && GameManager.Instance.LocalPlayer.MyTerritory != null && GameManager.Instance.LocalPlayer.MyBusinessCard != null)
                {
                    // Refreshes the local player's business card requirements from this
                    // territory's reloaded quantities.
                    GameManager.Instance.LocalPlayer.MyBusinessCard.SetupRequiredValues(this);
                }
            }
            // Runs in both modes. Only resources without a handler get UpdateValues, so repeated
            // loads do not subscribe it twice.
            foreach (var r in Resources)
                if (r.OnValueChange == null)
                    r.OnValueChange += UpdateValues;
        }
        /// <summary>
        /// Syncs the owner pin with ownership. A pin is spawned only when the spawn point has no
        /// child, so calling this again while a pin exists adds nothing.
        /// </summary>
        private void CheckPine()
        {
            if (HaveOwner)
            {
                if (_spawnPoint.childCount < 1)
                {
                    Transform prefabPine = null;
                    var color = string.Empty;
                    if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                    {
                        prefabPine = SingletonMonoBehaviour<ServerSideManager>.Instance.GetAvatarPine(GameMultiplayerClient.Instance.GetPlayerAvatarId(OwnerId));
                        color = GameManager.Instance.GetPlayerColorOnline(_territoryData.Oid);
                    }
                    else
                    {
                        prefabPine = _owner.Avatar.Pine;
                        color = _owner.Color;
                    }
                    // The pin starts 5 units above the spawn point locally and gets a fresh
                    // material copy tinted with the owner's hex colour.
                    var pine = Instantiate(prefabPine);
                    pine.SetParent(_spawnPoint);
                    pine.localPosition = new Vector3(0, 5, 0);
                    var mat = new Material(pine.GetComponent<Renderer>().material);
                    mat.color = Utils.HexToColor(color);
                    pine.GetComponent<Renderer>().material = mat;
                    var hash = new Hashtable();
                    hash.Add("y", SpawnPoint.position.y);
                    hash.Add("time", 0.5f);
                    hash.Add("delay", 0.25f);
                    hash.Add("easetype", "linear");
                    hash.Add("oncompletetarget", gameObject);
                    hash.Add("oncompleteparams", pine);
                    hash.Add("oncomplete", "PunchPine");
                    // iTween drops the pin to the spawn point's world height over 0.5 s after a
                    // 0.25 s delay. It then calls PunchPine by name on this object with the pin as
                    // argument, so renaming PunchPine breaks the callback.
                    iTween.MoveTo(pine.gameObject, hash);
                }
            }
            else
            {
                for (int i = 0; i < _spawnPoint.childCount; i++)
                    Destroy(_spawnPoint.GetChild(0).gameObject);
            }
        }
        void PunchPine(Transform pine)
        {
            iTween.PunchScale(pine.gameObject, new Vector3(2, 2, 2), 1.0f);
            GameObject particle = Instantiate(_particle, _spawnPoint.position, _spawnPoint.rotation) as GameObject;
            // Translate is in the particle's own space: 0.3 up and 0.2 forward from the spawn
            // point.
            particle.transform.Translate(0, 0.3f, 0.2f);

        }
        public void AddFinishedBusiness(BusinessCard finishedBusiness)
        {
            _finishedBusinessCardsOffline.Add(finishedBusiness);
        }
        /// <summary>
        /// Saves right away, so the new id is pushed to the server together with the rest of the
        /// data.
        /// </summary>
        public void AddFinishBusinessOnline(string cardId)
        {
            _territoryData.finishedBusinessOnline.Add(cardId);
            SaveOnlineData();
        }
        /// <summary>
        /// Forces the lowered state regardless of the current toggle, unlike OnTouch.
        /// </summary>
        public void Deselect()
        {
            _up = false;
            MoveDown();
        }
        public void OnTouch()
        {
            _up = !_up;
            if (_up)
            {
                MoveUp();
            }
            else
            {
                MoveDown();
            }
        }
        private void MoveUp()
        {
            // DOTween stretches the selection line to 170 on Z over one second while the selected
            // material is applied. MoveDown reverses both.
            _selectLine.transform.DOScaleZ(170f, 1f);
            GetComponent<Renderer>().material = _materialSelected;
        }
        private void MoveDown()
        {
            _selectLine.transform.DOScaleZ(0f, 1f);
            GetComponent<Renderer>().material = _materialNormal;
        }
        /// <summary>
        /// Produces the id, an optional "Owner - name" line, a blank line, then one "name:
        /// quantity" line per resource. For example: "Territory03\nOwner - X\n\nPeople: 600".
        /// Online, the owner line is skipped when no coloured name is found.
        /// </summary>
        public override string ToString()
        {
            var str = _id;
            if (HaveOwner)
            {
                if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
                {
                    var playerName = GameManager.Instance.GetPlayerNameColoredOnline(_territoryData.Oid);
                    if (playerName != null)
                        str += "\nOwner - " + playerName;
                }
                else
                    str += "\nOwner - " + _owner.NameColored;
            }
            str += "\n";
            foreach (var resource in Resources)
                str += "\n" + resource.R.N + ": " + resource.Q;
            return str;
        }
        /// <summary>
        /// Shows 3, 2, 1 or 0 building tiers for 10+, 5+, 1+ or 0 finished businesses. A tier only
        /// fires when its highest object is still inactive, so repeat calls do not replay effects.
        /// Example: with 7 finished and tier 1 hidden, tiers 0 and 1 appear and tier 2 is hidden.
        /// Called again with 7, no branch matches and nothing changes.
        /// </summary>
        public void SetBusinessOnMap(bool playFx = true)
        {
            if (SingletonMonoBehaviour<PersistentData>.Instance.IsMultiplayer)
            {
                // Online reads the server-backed id list; offline reads the BusinessCard list. The
                // tier rules are otherwise identical.
                if (FinishedBusinessHereOnline == null) return;

                if (FinishedBusinessHereOnline.Count >= 10 && _businessMap[2].activeSelf == false)
                {
                    _businessMap[0].SetActive(true);
                    _businessMap[1].SetActive(true);
                    _businessMap[2].SetActive(true);
                    this.ScaleUP(_businessMap[0]);
                    this.ScaleUP(_businessMap[1]);
                    this.ScaleUP(_businessMap[2]);
                    if (playFx)
                    {
                        AudioController.Play("0019_e_slide_01");
                        GameObject particle = Instantiate(_particle, SpawnPoint.position, SpawnPoint.rotation) as GameObject;
                        particle.transform.Translate(0, 0.5f, 0);
                    }
                }
                else if (FinishedBusinessHereOnline.Count >= 5 && _businessMap[1].activeSelf == false)
                {
                    _businessMap[0].SetActive(true);
                    _businessMap[1].SetActive(true);
                    _businessMap[2].SetActive(false);
                    this.ScaleUP(_businessMap[0]);
                    this.ScaleUP(_businessMap[1]);
                    if (playFx)
                    {
                        AudioController.Play("0019_e_slide_01");
                        GameObject particle = Instantiate(_particle, SpawnPoint.position, SpawnPoint.rotation) as GameObject;
                        particle.transform.Translate(0, 0.5f, 0);
                    }
                }
                else if (FinishedBusinessHereOnline.Count >= 1 && _businessMap[0].activeSelf == false)
                {
                    _businessMap[0].SetActive(true);
                    _businessMap[1].SetActive(false);
                    _businessMap[2].SetActive(false);
                    this.ScaleUP(_businessMap[0]);
                    if (playFx)
                    {
                        AudioController.Play("0019_e_slide_01");
                        GameObject particle = Instantiate(_particle, SpawnPoint.position, SpawnPoint.rotation) as GameObject;
                        particle.transform.Translate(0, 0.5f, 0);
                    }
                }
                else if (FinishedBusinessHereOnline.Count < 1)
                {
                    _businessMap[0].SetActive(false);
                    _businessMap[1].SetActive(false);
                    _businessMap[2].SetActive(false);
                }
            }
            else
            {
                if (FinishedBusinessHereOffline == null) return;

                if (FinishedBusinessHereOffline.Count >= 10 && _businessMap[2].activeSelf == false)
                {
                    _businessMap[0].SetActive(true);
                    _businessMap[1].SetActive(true);
                    _businessMap[2].SetActive(true);
                    this.ScaleUP(_businessMap[0]);
                    this.ScaleUP(_businessMap[1]);
                    this.ScaleUP(_businessMap[2]);
                    if (playFx)
                    {
                        AudioController.Play("0019_e_slide_01");
                        GameObject particle = Instantiate(_particle, SpawnPoint.position, SpawnPoint.rotation) as GameObject;
                        particle.transform.Translate(0, 0.5f, 0);
                    }
                }
                else if (FinishedBusinessHereOffline.Count >= 5 && _businessMap[1].activeSelf == false)
                {
                    _businessMap[0].SetActive(true);
                    _businessMap[1].SetActive(true);
                    _businessMap[2].SetActive(false);
                    this.ScaleUP(_businessMap[0]);
                    this.ScaleUP(_businessMap[1]);
                    if (playFx)
                    {
                        AudioController.Play("0019_e_slide_01");
                        GameObject particle = Instantiate(_particle, SpawnPoint.position, SpawnPoint.rotation) as GameObject;
                        particle.transform.Translate(0, 0.5f, 0);
                    }
                }
                else if (FinishedBusinessHereOffline.Count >= 1 && _businessMap[0].activeSelf == false)
                {
                    _businessMap[0].SetActive(true);
                    _businessMap[1].SetActive(false);
                    _businessMap[2].SetActive(false);
                    this.ScaleUP(_businessMap[0]);
                    if (playFx)
                    {
                        AudioController.Play("0019_e_slide_01");
                        GameObject particle = Instantiate(_particle, SpawnPoint.position, SpawnPoint.rotation) as GameObject;
                        particle.transform.Translate(0, 0.5f, 0);
                    }
                }
                else if (FinishedBusinessHereOffline.Count < 1)
                {
                    _businessMap[0].SetActive(false);
                    _businessMap[1].SetActive(false);
                    _businessMap[2].SetActive(false);
                }
            }
        }
        /// <summary>
        /// Doubles the object's Z scale over 0.3 s, then iTween calls ScaleDown by name on this
        /// object.
        /// </summary>
        void ScaleUP(GameObject businessMap)
        {
            _tempScale = businessMap.transform.localScale;

            var hash = new Hashtable();
            hash.Add("z", _tempScale.z * 2);
            hash.Add("time", 0.3f);
            hash.Add("easetype", "linear");
            hash.Add("oncompletetarget", gameObject);
            hash.Add("oncomplete", "ScaleDown");
            iTween.ScaleTo(businessMap, hash);
        }
        /// <summary>
        /// Tweens all three business objects to _tempScale over 0.4 s, including ones ScaleUP did
        /// not touch.
        /// </summary>
        void ScaleDown()
        {
            iTween.ScaleTo(_businessMap[0], _tempScale, 0.4f);
            iTween.ScaleTo(_businessMap[1], _tempScale, 0.4f);
            iTween.ScaleTo(_businessMap[2], _tempScale, 0.4f);
        }
        /// <summary>
        /// Chooses the sustainable or unsustainable particle from the owner's territory, placed 0.6
        /// above and 0.3 back in Z from the spawn point.
        /// </summary>
        public void SustentableStatusEFX()
        {
            var pos = SpawnPoint.position;
            pos.y += 0.6f;
            pos.z -= 0.3f;
            if (_owner.MyTerritory.IsSustainable)
            {
                GameObject particle = Instantiate(_particleSustentable, pos, SpawnPoint.rotation) as GameObject;
            }
            else
            {
                GameObject particle = Instantiate(_particleInsustentable, pos, SpawnPoint.rotation) as GameObject;
            }
        }
    }
}
