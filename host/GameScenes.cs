using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectParadise;
using TelvaVik;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;
using Screen = ProjectParadise.Screen;

namespace Host
{
    /// <summary>
    /// The three scenes of the game as loaders (the repository holds no scene files): each makes
    /// the objects its Unity scene holds and sets the serialized values that matter. The host and
    /// the tests register them with <see cref="RegisterAll"/>.
    /// </summary>
    public static class GameScenes
    {
        public const string LoadingScene = "00_Loading_Scene";
        public const string MainScene = "01_Main_Scene";
        public const string GameplayScene = "02_Gameplay_Scene";

        /// <summary>The five resources of the world, in the order the game lists them.</summary>
        public static readonly string[] ResourceNames = { "Technology", "Knowledge", "Talent", "People", "Natural" };

        /// <summary>Avatar ids of the male list (0..5) and the female list (6..11).</summary>
        public const int AvatarsPerGender = 6;

        /// <summary>Registers the loader of each scene with the engine (build index 0, 1, 2).</summary>
        public static void RegisterAll()
        {
            Engine.RegisterScene(0, LoadingScene, LoadLoadingScene);
            Engine.RegisterScene(1, MainScene, LoadMainScene);
            Engine.RegisterScene(2, GameplayScene, LoadGameplayScene);
        }

        private static readonly List<Component> _made = new List<Component>();
        private static WorldResource[] _resources;
        private static readonly HashSet<GameObject> _prefabs = new HashSet<GameObject>();

        // ---------------------------------------------------------------- 00_Loading_Scene

        /// <summary>
        /// The loading scene: the objects that live from the first scene on (kept across scenes
        /// by their own code or by PersistentObject) and the loading screen that downloads the
        /// language, decks, XP table and bundles and then loads the next scene.
        /// </summary>
        public static void LoadLoadingScene()
        {
            _made.Clear();

            Set(Add<PersistentData>(Obj("PersistentData")), "_persistent", true);
            Add<Communicator>(Obj("Communicator"));
            Add(Obj("AudioController"), typeof(AudioController));
            Add<StoreManager>(Obj("StoreManager"));
            Add<UnityAdsManager>(Obj("UnityAdsManager"));
            Add(Obj("GameMultiplayerClient"), GameType("ProjectParadise.GameMultiplayerClient"));
            Add<FlurryManager>(Obj("FlurryManager"));
            Add<GoogleIABEventListener>(Obj("GoogleIABEventListener"));
            GameObject achievements = Obj("GameAchievements");
            Achievements(Add<GameAchievements>(achievements));
            Add<PersistentObject>(achievements);

            Add<Camera>(Obj("Main Camera"));
            GameObject canvas = UI("Canvas");
            Add<Canvas>(canvas);
            LoadingScreen loading = Add<LoadingScreen>(UI("LoadingScreen", canvas));
            Set(loading, "timeInFramesToChangePhrase", 60);
            loading.assetBundleLoaderPrefab = Prefab("AssetBundleLoader", typeof(AssetBundleLoader));

            Finish();
        }

        // ---------------------------------------------------------------- 01_Main_Scene

        /// <summary>
        /// The main menu: the screens under their ScreenManager (InitialScreen shown), the top
        /// bar, Facebook sign-in, avatars, popups, the busy overlay and the asset loading cover.
        /// </summary>
        public static void LoadMainScene()
        {
            _made.Clear();

            Add<Camera>(Obj("Main Camera"));
            GameObject canvas = UI("Canvas");
            Add<Canvas>(canvas);
            Common(canvas, MainScene);

            Add<TopLayer>(UI("Top", canvas));
            Add<MentorManager>(UI("MentorManager", canvas));

            GameObject screens = UI("ScreenManager", canvas);
            ScreenManager manager = Add<ScreenManager>(screens);
            InitialScreen initial = Add<InitialScreen>(UI("InitialScreen", screens));
            StoreScreen store = Add<StoreScreen>(UI("StoreScreen", screens, false));
            Screen lobby = Add(UI("MultiplayerLobby", screens, false), typeof(MultiplayerLobby)) as Screen;
            AvatarChoseScreen avatarChose = Add<AvatarChoseScreen>(UI("AvatarChoseScreen", screens, false));
            GameModeScreen gameMode = Add<GameModeScreen>(UI("GameModeScreen", screens, false));
            InviteOtherPlayersScreen invite = Add<InviteOtherPlayersScreen>(UI("InviteOtherPlayersScreen", screens, false));
            GameMode(gameMode, avatarChose, invite);
            var all = new List<Screen>
            {
                initial,
                avatarChose,
                gameMode,
                invite,
                lobby,
                Add<AlbumScreen>(UI("AlbumScreen", screens, false)),
                store,
                Add<OptionsScreen>(UI("OptionsScreen", screens, false)),
                Add<AboutScreen>(UI("AboutScreen", screens, false)),
                Add<UpgradeScreen>(UI("UpgradeScreen", screens, false)),
            };
            Screens(manager, all);

            Set(initial, "lobby", lobby);
            Set(initial, "store", store.gameObject);
            Set(initial, "globalRankingPrefab", Prefab("GlobalRankingPlayer", typeof(RectTransform), typeof(GlobalRankingPlayer)));
            Set(initial, "matchButtonPrefab", Prefab("MatchButton", typeof(RectTransform), typeof(Match)));
            Set(initial, "receivedInviteButtonPrefab", Prefab("ReceivedInviteButton", typeof(RectTransform), typeof(Invite)));
            Set(initial, "sentInviteButtonPrefab", Prefab("SentInviteButton", typeof(RectTransform), typeof(SentInvite)));
            Text playerName = UI<Text>("PlayerName", initial.gameObject);
            Set(initial, "playerName", playerName);
            LoginButton login = Add<LoginButton>(UI("LoginButton", initial.gameObject));

            GameObject fb = Obj("FBConnect");
            fb.tag = "Facebook";
            FBConnect connect = Add<FBConnect>(fb);
            Set(connect, "playerNameLabel", playerName);
            Set(connect, "loginButtonInitialScreen", login);
            connect.friendDataPrefab = Prefab("FriendData", typeof(RectTransform), typeof(FriendContent));
            connect.invitableFriendDataPrefab = Prefab("InvitableFriendData", typeof(RectTransform), typeof(FriendContent));

            Finish();
        }

        /// <summary>
        /// The match set-up screen: step 1 (number of players, room name field) and step 2 (game
        /// length: short, medium, long).
        /// </summary>
        private static void GameMode(GameModeScreen gameMode, AvatarChoseScreen avatarChose, InviteOtherPlayersScreen invite)
        {
            GameObject field = UI("RoomNameField", gameMode.gameObject);
            Add<InputField>(field);
            Set(gameMode, "roomName", UI<Text>("RoomName", field));
            Set(gameMode, "avatarChoseScreen", avatarChose);
            Set(gameMode, "anotherPlayers", invite);
            Set(gameMode, "callOtherPlayers", invite);

            var steps = new List<GameModeScreenStep>();
            for (int id = 1; id <= 2; id++)
            {
                GameModeScreenStep step = Add<GameModeScreenStep>(UI("Step" + id, gameMode.gameObject, id == 1));
                Set(step, "myID", id);
                Set(step, "gameModeScreen", gameMode);
                steps.Add(step);
            }
            Set(gameMode, "steps", steps);

            GameObject groupObject = UI("GameTypeGroup", steps[1].gameObject);
            Set(steps[1], "typeGroup", groupObject);
            GameTypeGroup group = Add<GameTypeGroup>(groupObject);
            Set(group, "gameModeScreen", gameMode);
            var types = new List<GameObject>();
            foreach (GameTypeObject.GameType type in new[] { GameTypeObject.GameType.SHORT, GameTypeObject.GameType.MEDIUM, GameTypeObject.GameType.LONG })
            {
                GameTypeObject typeObject = Add<GameTypeObject>(UI(type.ToString(), groupObject));
                Set(typeObject, "myGameType", type);
                Set(typeObject, "gameTypeGroup", group);
                types.Add(typeObject.gameObject);
            }
            Set(group, "gameModeList", types);
        }

        // ---------------------------------------------------------------- 02_Gameplay_Scene

        /// <summary>
        /// A match: the GameManager with the world resources, the three decks, the map of twelve
        /// territories and the player prefabs; the dice; the screens of the match start under
        /// their ScreenManager; the GUI and the panels of the board.
        /// </summary>
        public static void LoadGameplayScene()
        {
            _made.Clear();

            GameObject cameraObject = Obj("Main Camera");
            Camera boardCamera = Add<Camera>(cameraObject);
            GameCamera gameCamera = Add<GameCamera>(cameraObject);
            Camera diceCamera = Add<Camera>(Obj("Dice Camera"));

            GameObject canvas = UI("Canvas");
            Canvas canvasComponent = Add<Canvas>(canvas);
            ServerSideManager server = Common(canvas, GameplayScene);

            WorldResource[] resources = ResourceNames.Select(n =>
            {
                var r = ScriptableObject.CreateInstance<WorldResource>();
                r.name = n;
                r.N = n;
                return r;
            }).ToArray();

            _resources = resources;
            Map map = Add<Map>(Obj("Map"));
            Territory[] territories = Enumerable.Range(1, 12).Select(i => MakeTerritory(map.gameObject, i)).ToArray();
            Set(map, "_territoryList", territories);

            GameObject gm = Obj("GameManager");
            GameManager manager = Add<GameManager>(gm);
            Set(manager, "_resources", resources);
            Set(manager, "_businessDeck", NewDeck("BusinessDeck"));
            Set(manager, "_insightDeck", NewDeck("InsightDeck"));
            Set(manager, "_challengeDeck", NewDeck("ChallengeDeck"));
            Set(manager, "_map", map);
            Set(manager, "_playerPrefab", PlayerPrefab("Player", typeof(Player)));
            Set(manager, "_canvas", canvasComponent);
            Set(manager, "_gameCamera", gameCamera);
            // The chat button shows a badge as its first child.
            GameObject chatButton = UI("ButtonChat", canvas);
            UI("Badge", chatButton);
            Set(manager, "_buttonChat", chatButton);

            Set(server, "playerPrefab", PlayerPrefab("PlayerServer", typeof(Player)));
            Set(server, "cpuPrefab", PlayerPrefab("PlayerCPU", GameType("ProjectParadise.PlayerCPU")));

            // The die: six faces around its centre, opposite faces adding up to seven.
            GameObject dice = Obj("Dice");
            Add<Rigidbody>(dice);
            Add<Collider>(dice);
            RollDice roll = Add<RollDice>(dice);
            var faces = new[] { new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1), new Vector3(-1, 0, 0), new Vector3(0, -1, 0) };
            for (int i = 0; i < faces.Length; i++)
            {
                GameObject face = Obj("Face" + (i + 1), dice);
                face.transform.localPosition = faces[i];
                Add<DiceFace>(face).numberFace = i + 1;
            }
            FollowDice follow = Add<FollowDice>(diceCamera.gameObject);
            follow.target = dice.transform;
            Set(roll, "cameraFollowDice", follow);
            Set(roll, "CameraTransform", diceCamera.transform);
            Collider diceCollider = dice.GetComponent<Collider>();
            DiceManager diceManager = Add<DiceManager>(Obj("DiceManager"));
            Set(diceManager, "dice", roll);
            Set(diceManager, "diceCollider", diceCollider);
            Set(diceManager, "diceCamera", diceCamera);
            Set(diceManager, "boardCamera", boardCamera);

            GameObject screens = UI("ScreenManager", canvas);
            ScreenManager screenManager = Add<ScreenManager>(screens);
            TurnTalentScreen turnTalent = Add<TurnTalentScreen>(UI("TurnTalentScreen", screens));
            RankTurnScreen rankTurn = Add<RankTurnScreen>(UI("RankTurnScreen", screens, false));
            ChooseTerritoryScreen choose = Add<ChooseTerritoryScreen>(UI("ChooseTerritoryScreen", screens, false));
            Screens(screenManager, new List<Screen> { turnTalent, rankTurn, choose });
            Set(turnTalent, "nextScreen", rankTurn);
            Set(turnTalent, "dice", roll);
            Set(turnTalent, "screenManager", screenManager);
            Set(turnTalent, "serverSideManager", server);
            Set(turnTalent, "cameraDice", diceCamera);
            Set(turnTalent, "cameraMap", boardCamera);
            Set(turnTalent, "boardDiceCollider", diceCollider);
            Set(turnTalent, "_canvas", canvasComponent);
            Set(choose, "cameraDice", diceCamera);
            Set(choose, "cameraMap", boardCamera);
            Set(choose, "boardDiceCollider", diceCollider);
            Set(rankTurn, "nextScreen", choose);
            Set(rankTurn, "localServer", server);
            Set(rankTurn, "slotPrefab", Prefab("Slot", typeof(RectTransform), typeof(Slot)));
            Set(manager, "_selectTerritoryScreen", choose);
            Set(gameCamera, "_chooseTerritoryScreen", choose);

            GUIManager gui = Add<GUIManager>(UI("GUIManager", canvas));
            Set(gui, "_listObjects", new List<GameObject>());
            Set(gui, "_makeOfferScreen", Add<MakeOfferScreen>(UI("MakeOfferScreen", canvas, false)));
            Set(gui, "_exchangeScreen", Add<ExchangeScreen>(UI("ExchangeScreen", canvas, false)));
            Set(gui, "_offerWindow", Add<OfferWindow>(UI("OfferWindow", canvas, false)));
            Add<SelectCardScreen>(UI("SelectCardScreen", canvas));
            Add<PlayerTurnScreen>(UI("PlayerTurnScreen", canvas));
            Add<StarterScreen>(UI("StarterScreen", canvas));
            Add<TelvaVik.SendVideoGold>(UI("SendVideoGold", canvas));

            PlayersCardsManager cards = Add<PlayersCardsManager>(UI("PlayersCardsManager", canvas));
            Set(cards, "_listCards", Enumerable.Range(1, 6).Select(i => Add<PlayerCard>(UI("PlayerCard" + i, cards.gameObject, false))).ToList());

            WorldResourcesPanel worldPanel = Add<WorldResourcesPanel>(UI("WorldResourcesPanel", canvas));
            Set(worldPanel, "_gameCamera", gameCamera);
            Set(worldPanel, "_listUI", territories.Select(t =>
            {
                WorldResourcesUI ui = Add<WorldResourcesUI>(UI("WorldResourcesUI " + t.Id, worldPanel.gameObject));
                Set(ui, "_territory", t);
                return ui;
            }).ToList());

            foreach (Type panel in new[]
            {
                typeof(TerritoryPanel), typeof(OtherTerritoryCard), typeof(TerritoryCardScreen), typeof(TerritoryRewards),
                typeof(CardsOffManager), typeof(OtherCardsManager), typeof(OtherBusinessCard), typeof(OtherPlayerBusinessPartners),
                typeof(BusinessCardCompleteScreen), typeof(PlayerBusinessCardComplete), typeof(CongratulationsBusiness),
                typeof(BackTerritory), typeof(ChallengeCardPanel), typeof(ChallengeCongratulations), typeof(EndersScreen),
                typeof(ExchangePopup), typeof(DiceExchangeScreen), typeof(SendResourcesManager), typeof(LevelUpScreen),
                typeof(SlotManager), typeof(MentorManager), typeof(WaitOtherPlayersInfo),
            })
            {
                Add(UI(panel.Name, canvas), panel);
            }

            Finish();
            _resources = null;
        }

        // ---------------------------------------------------------------- shared pieces

        /// <summary>
        /// What the main and gameplay scenes both hold: the popups, the busy overlay, the avatars
        /// and the cover that waits for the scene's art to load.
        /// </summary>
        private static ServerSideManager Common(GameObject canvas, string scene)
        {
            GameObject popups = UI("PopUpManager", canvas);
            PopUpManager popUpManager = Add<PopUpManager>(popups);
            Set(popUpManager, "genericPopUp", Add<PopUp>(UI("GenericPopUp", popups, false)));
            Set(popUpManager, "dailyBonus", Add<PopUp>(UI("DailyBonusPopUp", popups, false)));
            Set(popUpManager, "twoTextButtonPopup", Add<PopUp>(UI("TwoTextButtonPopUp", popups, false)));
            Add<PleaseWait>(UI("PleaseWait", canvas));
            ServerSideManager server = Add<ServerSideManager>(Obj("ServerSideManager"));
            Avatars(server);

            // At the root in the main scene: it moves itself under the Canvas there.
            GameObject cover = scene == MainScene ? UI("LoadingScreenAssets") : UI("LoadingScreenAssets", canvas);
            LoadingScreenAssets assets = Add<LoadingScreenAssets>(cover);
            Set(assets, "timeInFramesToChangePhrase", 60);
            Set(assets, "initial", UI("Initial", cover));
            Set(assets, "other", UI("Other", cover));
            return server;
        }

        /// <summary>Six male (ids 0..5) and six female (ids 6..11) avatars, each with its pin.</summary>
        private static void Avatars(ServerSideManager server)
        {
            Type info = typeof(AvatarInfo);
            List<AvatarInfo> MakeList(int first)
            {
                var list = new List<AvatarInfo>();
                for (int id = first; id < first + AvatarsPerGender; id++)
                {
                    var avatar = new AvatarInfo();
                    Set(avatar, "Id", id);
                    Set(avatar, "AvatarImage", new Sprite { name = "Avatar" + id });
                    GameObject pine = Prefab("Pine" + id, typeof(Renderer));
                    pine.GetComponent<Renderer>().material = new Material { name = "Pine" };
                    Set(avatar, "Pine", pine.transform);
                    foreach (string bonus in new[] { "TechnologyBonus", "KnowledgeBonus", "TalentBonus", "PeopleBonus", "NaturalBonus" })
                    {
                        Set(avatar, bonus, 1);
                    }
                    // The first avatar of each list is free; the others are bought in the store.
                    if (id == first && Has(info, "Opened"))
                    {
                        TrySet(avatar, "Opened", true);
                    }
                    list.Add(avatar);
                }
                return list;
            }
            Set(server, "_maleList", MakeList(0));
            Set(server, "_femaleList", MakeList(AvatarsPerGender));
        }

        /// <summary>One territory of the map: "Territory01".. "Territory12", a renderer and its spawn point.</summary>
        private static Territory MakeTerritory(GameObject map, int number)
        {
            string id = "Territory" + number.ToString("00");
            GameObject go = Obj(id, map);
            go.tag = "ClickableTerritory";
            go.transform.localPosition = new Vector3((number - 1) % 4 * 10, 0, (number - 1) / 4 * 10);
            Add<Renderer>(go).material = new Material { name = "Territory" };
            Add<Collider>(go);
            Territory territory = Add<Territory>(go);
            Set(territory, "_id", id);
            Set(territory, "_materialNormal", new Material { name = "TerritoryNormal" });
            Set(territory, "_materialSelected", new Material { name = "TerritorySelected" });
            Set(territory, "_businessMap", Enumerable.Range(1, 3).Select(i => Obj("Business" + i, go)).ToArray());
            return territory;
        }

        private static Deck NewDeck(string name)
        {
            Deck deck = ScriptableObject.CreateInstance<Deck>();
            deck.name = name;
            Set(deck, "_deck", new List<BaseCard>());
            Set(deck, "_shuffledDeck", new List<BaseCard>());
            return deck;
        }

        /// <summary>A player prefab: the component of the given type with its XP table.</summary>
        private static GameObject PlayerPrefab(string name, Type playerType)
        {
            GameObject prefab = Prefab(name);
            _prefabs.Add(prefab);
            var player = (Player)prefab.AddComponent(playerType);
            _made.Add(player);
            Set(player, "_xp", new PlayerXp());
            return prefab;
        }

        private static void Achievements(GameAchievements achievements)
        {
            GameAchievement[] Steps(string key, params int[] values)
            {
                return values.Select(v =>
                {
                    var a = new GameAchievement();
                    Set(a, "key", "ACHIEVEMENT_" + key.ToUpperInvariant() + "_" + v);
                    Set(a, "value", v);
                    return a;
                }).ToArray();
            }
            Set(achievements, "_createdMultiplayerAchievements", Steps("created_multiplayer", 1, 10, 50));
            Set(achievements, "_completeBusinessAchievements", Steps("business_completed", 1, 10, 50));
            Set(achievements, "_completeChallengeAchievements", Steps("challenge_completed", 1, 10, 50));
            Set(achievements, "_levelAchievements", Steps("level", 5, 10, 20));
            Set(achievements, "_boughtStarterAchievements", Steps("bought_starter", 1, 10));
            Set(achievements, "_boughtEnderAchievements", Steps("bought_ender", 1, 10));
            Set(achievements, "_boughtAvatarAchievements", Steps("bought_avatar", 1, 5));
        }

        /// <summary>Hands the screens to the ScreenManager when it keeps them in a serialized list or array.</summary>
        private static void Screens(ScreenManager manager, List<Screen> screens)
        {
            foreach (FieldInfo f in manager.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType == typeof(List<Screen>))
                {
                    f.SetValue(manager, new List<Screen>(screens));
                }
                else if (f.FieldType == typeof(Screen[]))
                {
                    f.SetValue(manager, screens.ToArray());
                }
            }
        }

        // ---------------------------------------------------------------- building helpers

        private static T Add<T>(GameObject go) where T : Component
        {
            return (T)Add(go, typeof(T));
        }

        private static Component Add(GameObject go, Type type)
        {
            Component c = go.AddComponent(type);
            _made.Add(c);
            return c;
        }

        private static void TrySet(object target, string member, object value)
        {
            try
            {
                Set(target, member, value);
            }
            catch (ArgumentException)
            {
                // a read-only shape: the game opens it itself
            }
        }

        /// <summary>
        /// Gives each still-empty serialized UI field (Text, Image, Button, Transform, GameObject
        /// ...) of the components made by this loader its own child object, as a scene's
        /// inspector wiring does; arrays of UI components get one per resource.
        /// </summary>
        private static void Finish()
        {
            foreach (Component c in _made.ToList())
            {
                Own(c);
            }
            _made.Clear();
        }

        private static void Own(Component c)
        {
            bool prefab = IsPrefab(c.gameObject);
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
                    {
                        continue;
                    }
                    Type ft = f.FieldType;
                    if (ft.IsArray && OwnType(ft.GetElementType()))
                    {
                        var current = (Array)f.GetValue(c);
                        if (current == null || current.Length == 0)
                        {
                            Array items = Array.CreateInstance(ft.GetElementType(), ResourceNames.Length);
                            for (int i = 0; i < items.Length; i++)
                            {
                                object part = Part(c.gameObject, f.Name + i, ft.GetElementType(), prefab);
                                if (_resources != null && Has(part.GetType(), "resource"))
                                {
                                    Set(part, "resource", _resources[i]);
                                }
                                items.SetValue(part, i);
                            }
                            f.SetValue(c, items);
                        }
                    }
                    else if (OwnType(ft) && IsNull(f.GetValue(c)))
                    {
                        f.SetValue(c, Part(c.gameObject, f.Name, ft, prefab));
                    }
                }
            }
        }

        /// <summary>The game's own widgets that each field holds its own copy of (one per resource in arrays).</summary>
        private static readonly string[] _ownWidgets = { "CustomOfferController", "TerritoryPanelMeter", "BusinessCardMeter" };

        private static bool OwnType(Type t)
        {
            return t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform)
                || (typeof(Component).IsAssignableFrom(t) && t.Namespace == "UnityEngine.UI" && !t.IsAbstract)
                || (t.Namespace == "ProjectParadise" && _ownWidgets.Contains(t.Name));
        }

        private static bool IsNull(object value)
        {
            return value == null || (value is UnityEngine.Object o && o == null);
        }

        private static object Part(GameObject owner, string fieldName, Type type, bool prefab)
        {
            string name = fieldName.TrimStart('_');
            GameObject go;
            if (prefab)
            {
                go = Engine.NewPrefab(name);
                _prefabs.Add(go);
                go.transform.SetParent(owner.transform, false);
            }
            else
            {
                go = UI(name, owner);
            }
            if (type == typeof(GameObject))
            {
                return go;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return go.GetComponent(type) ?? go.AddComponent(type);
            }
            return go.AddComponent(type);
        }

        private static bool IsPrefab(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (_prefabs.Contains(t.gameObject))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
