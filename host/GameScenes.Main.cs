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
    /// <summary>The loading scene and the main scene.</summary>
    public static partial class GameScenes
    {
        // ---------------------------------------------------------------- 00_Loading_Scene

        /// <summary>
        /// The loading scene: the objects that live from the first scene on (kept across scenes
        /// by their own code or by PersistentObject) and the loading screen that downloads the
        /// language, decks, XP table and bundles and then loads the next scene.
        /// </summary>
        public static void LoadLoadingScene()
        {
            _made.Clear();

            // Tagged "Facebook": the session's objects that OptionsScreen.ChangeLanguage keeps
            // (it swaps the kept PersistentData's decks before reloading).
            GameObject persistent = Obj("PersistentData");
            persistent.tag = "Facebook";
            Set(Add<PersistentData>(persistent), "_persistent", true);
            Add<Communicator>(Obj("Communicator"));
            // Kept across scenes, as the AudioController's "persistent" setting does in Unity.
            GameObject audio = Obj("AudioController");
            Add(audio, typeof(AudioController));
            Add<PersistentObject>(audio);
            StoreManager storeManager = Add<StoreManager>(Obj("StoreManager"));
            Set(storeManager, "_items", AvatarProducts.Select(sku =>
            {
                var item = new BaseItem();
                Set(item, "_uniqueID", sku);
                Set(item, "_androidSKU", sku);
                Set(item, "_type", UnityEngine.Purchasing.ProductType.NonConsumable);
                return item;
            }).ToArray());
            // The life packs (3, 12, 24 and 50 lives), the gold packs and the re-roll packs the
            // store's lists sell are consumables.
            Set(storeManager, "_items", ((BaseItem[])Get(storeManager, "_items")).Concat(LifeProducts.Concat(GoldProducts).Concat(DiceProducts).Select(sku =>
            {
                var item = new BaseItem();
                Set(item, "_uniqueID", sku);
                Set(item, "_androidSKU", sku);
                Set(item, "_type", UnityEngine.Purchasing.ProductType.Consumable);
                return item;
            })).ToArray());
            Add<UnityAdsManager>(Obj("UnityAdsManager"));
            GameObject multiplayer = Obj("GameMultiplayerClient");
            multiplayer.tag = "Facebook";
            Add(multiplayer, GameType("ProjectParadise.GameMultiplayerClient"));
            Add<FlurryManager>(Obj("FlurryManager"));
            Add<GoogleIABEventListener>(Obj("GoogleIABEventListener"));
            GameObject achievements = Obj("GameAchievements");
            Achievements(Add<GameAchievements>(achievements));
            Add<PersistentObject>(achievements);
            GameObject push = Obj("PushWoosh");
            Add<NotificationRegister>(push);
            Add<PersistentObject>(push);

            Add<Camera>(Obj("Main Camera"));
            GameObject canvas = UI("Canvas");
            Add<Canvas>(canvas);
            LoadingScreen loading = Add<LoadingScreen>(UI("LoadingScreen", canvas));
            Set(loading, "timeInFramesToChangePhrase", 60);
            loading.assetBundleLoaderPrefab = Prefab("AssetBundleLoader", typeof(AssetBundleLoader));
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
            Add<ScreenManager>(screens);
            InitialScreen initial = Add<InitialScreen>(UI("InitialScreen", screens));
            StoreScreen store = Add<StoreScreen>(UI("StoreScreen", screens, false));
            Screen lobby = Add(UI("MultiplayerLobby", screens, false), typeof(MultiplayerLobby)) as Screen;
            AvatarChoseScreen avatarChose = Add<AvatarChoseScreen>(UI("AvatarChoseScreen", screens, false));
            GameModeScreen gameMode = Add<GameModeScreen>(UI("GameModeScreen", screens, false));
            InviteOtherPlayersScreen invite = Add<InviteOtherPlayersScreen>(UI("InviteOtherPlayersScreen", screens, false));
            GameMode(gameMode, avatarChose, invite);
            AvatarChoice(avatarChose);
            Set(avatarChose, "anotherPlayers", invite);
            Set(invite, "playerPrefab", Prefab("AnotherPlayer", typeof(RectTransform), typeof(AnotherPlayer)));
            Set(invite, "confirm", UI<Button>("Confirm", invite.gameObject).gameObject);
            var all = new List<Screen>
            {
                initial,
                avatarChose,
                gameMode,
                invite,
                lobby,
                Album(Add<AlbumScreen>(UI("AlbumScreen", screens, false)), initial, store),
                store,
                Options(Add<OptionsScreen>(UI("OptionsScreen", screens, false))),
                Add<AboutScreen>(UI("AboutScreen", screens, false)),
                Add<UpgradeScreen>(UI("UpgradeScreen", screens, false)),
            };

            Set(initial, "lobby", lobby);
            Set(initial, "store", store.gameObject);
            Store(store, initial);
            MenuWidgets(canvas, initial, invite, avatarChose, all.OfType<OptionsScreen>().First());
            Set(initial, "globalRankingPrefab", Prefab("GlobalRankingPlayer", typeof(RectTransform), typeof(GlobalRankingPlayer)));
            Set(initial, "matchButtonPrefab", Prefab("MatchButton", typeof(RectTransform), typeof(Match)));
            Set(initial, "receivedInviteButtonPrefab", Prefab("ReceivedInviteButton", typeof(RectTransform), typeof(Invite)));
            Set(initial, "sentInviteButtonPrefab", Prefab("SentInviteButton", typeof(RectTransform), typeof(SentInvite)));
            Text playerName = UI<Text>("PlayerName", initial.gameObject);
            Set(initial, "playerName", playerName);
            // The caption beside it, in the chosen language.
            MultiLanguageText nameLabel = Add<MultiLanguageText>(UI<Text>("NameLabel", initial.gameObject).gameObject);
            Set(nameLabel, "_firstParent", "General");
            Set(nameLabel, "_node", "Name");
            InitialLists(initial);
            DailyBonus(initial, canvas);
            InvitesPopups(canvas);
            LoginButton login = Add<LoginButton>(UI("LoginButton", initial.gameObject));
            // The menu's one sound button: a tap switches all sound and its picture.
            SoundButton sound = Add<SoundButton>(UI("SoundButton", initial.gameObject));
            sound.gameObject.AddComponent<Image>();
            Set(sound, "audioOn", new Sprite { name = "AudioOn" });
            Set(sound, "audioOff", new Sprite { name = "AudioOff" });
            sound.gameObject.AddComponent<Button>().onClick.AddListener(sound.ChangeSound);
            Add<AdMobAdsManager>(UI("AdMobAdsManager", canvas));

            GameObject fb = Obj("FBConnect");
            fb.tag = "Facebook";
            FBConnect connect = Add<FBConnect>(fb);
            Set(connect, "playerNameLabel", playerName);
            Set(connect, "loginButtonInitialScreen", login);
            Set(connect, "playerImage", UI<Image>("PlayerImage", initial.gameObject).gameObject);
            connect.friendDataPrefab = Prefab("FriendData", typeof(RectTransform), typeof(FriendContent));
            connect.invitableFriendDataPrefab = Prefab("InvitableFriendData", typeof(RectTransform), typeof(FriendContent));
        }

        /// <summary>
        /// The main menu's lists: the ranking panel with its three grids (one shown at a time),
        /// the refresh button, the four list tabs and the three alert badges, each a Tab.
        /// </summary>
        private static void InitialLists(InitialScreen initial)
        {
            GameObject screen = initial.gameObject;
            GameObject rankingPanel = UI("RankingListTab", screen);
            Set(initial, "rankingListTab", rankingPanel);
            var grids = new List<GameObject>();
            foreach (string grid in new[] { "rankingListGrid", "sustainableTerritoriesListGrid", "talentsGrid" })
            {
                GameObject go = UI(grid, rankingPanel);
                Set(initial, grid, go.transform);
                grids.Add(go);
            }
            Set(initial, "rankings", grids);
            GameObject refresh = UI("RefreshButton", screen);
            Add<Button>(refresh);
            Set(initial, "refreshButton", refresh);
            foreach (string tab in new[] { "rankingTab", "matchListTabObject", "receivedInvitesListTabObject", "sentInvitesListTabObject" })
            {
                Set(initial, tab, Add<Tab>(UI(tab, screen)).gameObject);
            }
            foreach (string alert in new[] { "alertMatch", "alertReceived", "alertSent" })
            {
                Set(initial, alert, Add<Tab>(UI(alert, screen)));
            }
        }

        /// <summary>
        /// The popups of a received and of a sent invitation (hidden until a row is tapped): the
        /// window over its background, the room's name, the countdown and a slot per seat (four),
        /// each with the player's name and picture over an empty-seat cover.
        /// </summary>
        private static void InvitesPopups(GameObject canvas)
        {
            foreach (Type type in new[] { typeof(ReceivedInvitesPopup), typeof(SentInvitesPopup) })
            {
                GameObject popup = UI(type.Name, canvas);
                Component component = Add(popup, type);
                GameObject window = UI("Window", popup);
                Set(component, "_window", window);
                var slots = new List<InvitesPopupPlayerInfo>();
                var empty = new List<GameObject>();
                for (int i = 0; i < 4; i++)
                {
                    slots.Add(Add<InvitesPopupPlayerInfo>(UI("Player" + (i + 1), window)));
                    empty.Add(UI("Empty" + (i + 1), window));
                }
                Set(component, "playerSlots", slots);
                Set(component, "emptySlot", empty);
            }
        }

        /// <summary>
        /// The album: the card, mission and trophy prefabs, a trophy picture per challenge, the
        /// four tab titles, the main menu it checks for being hidden, and the AlbumManager that
        /// counts a bought card on it.
        /// </summary>
        private static AlbumScreen Album(AlbumScreen album, InitialScreen initial, StoreScreen store)
        {
            Set(album, "initialScreen", initial.gameObject);
            Set(album, "storeScreen", store);
            GameObject card = Prefab("AlbumCard", typeof(RectTransform));
            // A locked card opens for 5 gold.
            Set(Add<AlbumCard>(card), "price", 5);
            Set(album, "albumCard", card);
            Set(Add<AlbumManager>(Obj("AlbumManager")), "_albumScreen", album);
            GameObject mission = Prefab("Mission", typeof(RectTransform), typeof(Text));
            PrefabChild("Done", mission).SetActive(false);
            Set(album, "missionsPrefab", mission);
            GameObject trophy = Prefab("Trophy", typeof(RectTransform), typeof(Image));
            PrefabChild("Story", trophy).AddComponent<Text>();
            PrefabChild("Lock", trophy);
            Set(album, "trophysPrefab", trophy);
            Set(album, "trophysSprites", Enumerable.Range(1, 36).Select(i => new Sprite { name = "Trophy" + i }).ToList());
            var titles = new List<GameObject>();
            foreach (string title in new[] { "PortfolioTitle", "TrophyTitle", "LogTitle", "MissionsTitle" })
            {
                titles.Add(UI<Text>(title, album.gameObject).gameObject);
            }
            Set(album, "titles", titles);
            Set(album, "portfolioTitle", titles[0]);
            return album;
        }

        private static GameObject PrefabChild(string name, GameObject prefab)
        {
            GameObject child = Engine.NewPrefab(name);
            child.AddComponent<RectTransform>();
            child.transform.SetParent(prefab.transform, false);
            return child;
        }

        /// <summary>
        /// Options: the music and SFX toggles, the three language flags, the confirm and log-out
        /// buttons and the addresses of the links.
        /// </summary>
        private static OptionsScreen Options(OptionsScreen options)
        {
            foreach (string toggle in new[] { "musicToggle", "soundfxToggle", "brFlag", "enFlag", "esFlag" })
            {
                Toggle t = UI<Toggle>(toggle, options.gameObject);
                t.isOn = true;
                Set(options, toggle, t.gameObject);
            }
            foreach (string button in new[] { "confirmButton", "logout" })
            {
                Set(options, button, UI<Button>(button, options.gameObject).gameObject);
            }
            Set(options, "about", "http://studio.example/about/");
            Set(options, "rateOurGame", "https://play.google.com/store/apps/details?id=com.examplestudio.Deed");
            return options;
        }

        /// <summary>
        /// The menus' small widgets: the invitation and match lists growing 150 a row (MatchGrid),
        /// the invitable players' list 175 a row (AnotherPlayersList), the avatar grid 420 a pair
        /// (AvatarGrid), the pulsing "connecting" sign (AlphaFade), the wait overlay's turning
        /// globe (NewLoading) and the language flags, the chosen one bright (PersonalizedToggle).
        /// </summary>
        private static void MenuWidgets(GameObject canvas, InitialScreen initial, InviteOtherPlayersScreen invite, AvatarChoseScreen avatarChose, OptionsScreen options)
        {
            foreach (string list in new[] { "matchListGrid", "receivedInvitesListGrid", "sentInvitesListGrid" })
            {
                GameObject grid = UI(list, initial.gameObject);
                grid.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 200);
                Set(Add<MatchGrid>(grid), "multiplier", 150f);
                Set(initial, list, grid.transform);
            }
            GameObject players = UI("PlayersGrid", invite.gameObject);
            players.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
            Add<AnotherPlayersList>(players);
            Set(invite, "playersGrid", players);
            GameObject avatars = avatarChose.transform.Find("AvatarGrid").gameObject;
            avatars.GetComponent<RectTransform>().sizeDelta = new Vector2(635, 400);
            Add<AvatarGrid>(avatars);

            GameObject connecting = UI("Connecting", initial.gameObject, false);
            connecting.AddComponent<Image>();
            Set(Add<AlphaFade>(connecting), "_time", 1f);
            Set(initial, "connecting", connecting);
            PleaseWait wait = canvas.GetComponentInChildren<PleaseWait>(true);
            GameObject globe = UI("World", wait.gameObject);
            NewLoading spinner = Add<NewLoading>(globe);
            Set(spinner, "spriteImage", globe.AddComponent<Image>());
            Set(spinner, "spriteList", Enumerable.Range(1, 8).Select(i => new Sprite { name = "World" + i }).ToList());
            Set(spinner, "frameInterval", 3);
            Set(wait, "worldObject", globe);

            PersonalizedToggle flags = Add<PersonalizedToggle>(UI("Flags", options.gameObject));
            flags.toggle = new[] { "brFlag", "enFlag", "esFlag" }.Select(f =>
            {
                GameObject flag = options.transform.Find(f).gameObject;
                flag.AddComponent<Image>();
                return flag;
            }).ToList();
        }

        /// <summary>
        /// The store: the category chooser and the lives, gold and re-roll lists (hidden until one
        /// is shown), each a grid widening with its items (ItensGrid) and holding a StoreItem per
        /// product; the main menu's gold and lives buttons open its gold and lives lists.
        /// </summary>
        private static void Store(StoreScreen store, InitialScreen initial)
        {
            Set(store, "initialScreen", initial.gameObject);
            Set(store, "choseStore", UI("ChoseStore", store.gameObject));
            foreach (var (list, items, products) in new[]
            {
                ("itemListLives", "storeLives", LifeProducts),
                ("itemListGold", "storeGolds", GoldProducts),
                ("itemListDice", "storeDices", DiceProducts),
            })
            {
                GameObject grid = UI(list, store.gameObject, false);
                grid.GetComponent<RectTransform>().sizeDelta = new Vector2(635, 400);
                Add<ItensGrid>(grid);
                Set(store, list, grid);
                Set(store, items, products.Select(sku =>
                {
                    StoreItem item = Add<StoreItem>(UI("Item_" + sku, grid));
                    item.myIDAndroid = sku;
                    return item;
                }).ToList());
            }
            Set(initial, "goldStore", Get(store, "itemListGold"));
            Set(initial, "lifeStore", Get(store, "itemListLives"));
        }

        /// <summary>
        /// The daily bonus strip (hidden until a sign-in answers a day streak): five days, each
        /// paying its prize of gold or dice re-rolls.
        /// </summary>
        private static void DailyBonus(InitialScreen initial, GameObject canvas)
        {
            DailyBonus bonus = Add<DailyBonus>(UI("DailyBonus", canvas, false));
            Set(initial, "dailyBonus", bonus);
            Type prize = typeof(DailyItem).GetNestedType("PrizeType", BindingFlags.NonPublic);
            var days = new List<DailyItem>();
            foreach (var (gold, quantity) in DailyPrizes)
            {
                DailyItem item = Add<DailyItem>(UI("Day" + (days.Count + 1), bonus.gameObject));
                item.gameObject.AddComponent<Image>();
                Set(item, "prize", Enum.Parse(prize, gold ? "Gold" : "Dice"));
                Set(item, "quantity", quantity);
                Set(item, "thisDay", new Sprite { name = "ThisDay" });
                Set(item, "alreadyGet", new Sprite { name = "AlreadyGet" });
                days.Add(item);
            }
            Set(bonus, "daysObjects", days);
        }

        /// <summary>The prize of each day of the daily bonus: gold (true) or re-rolls, and how many.</summary>
        public static readonly (bool Gold, int Quantity)[] DailyPrizes = { (true, 1), (false, 1), (true, 2), (false, 2), (true, 5) };

        /// <summary>The life packs in the store: 3, 12, 24 and 50 lives.</summary>
        private static readonly string[] LifeProducts = { "c1", "c2", "c3", "c4" };

        /// <summary>The gold packs in the store: 20, 120, 250, 450, 1200 and 2500 gold.</summary>
        private static readonly string[] GoldProducts = { "c6", "c7", "c8", "c9", "c10", "c11" };

        /// <summary>The re-roll packs in the store: 3, 8, 20 and 50 re-rolls.</summary>
        private static readonly string[] DiceProducts = { "c30", "c31", "c32", "c33" };

        /// <summary>The avatars' products in the store: the free one and one bought for 0.99.</summary>
        private static readonly string[] AvatarProducts = { "free1", "c12" };

        /// <summary>
        /// The avatar choice: the free avatar (pre-chosen, open) and a locked one sold in the
        /// store, each showing its store price.
        /// </summary>
        private static void AvatarChoice(AvatarChoseScreen avatarChose)
        {
            GameObject grid = UI("AvatarGrid", avatarChose.gameObject);
            var avatars = new List<ProjectParadise.Avatar>();
            for (int i = 0; i < AvatarProducts.Length; i++)
            {
                ProjectParadise.Avatar avatar = Add<ProjectParadise.Avatar>(UI("Avatar" + i, grid));
                Set(avatar, "mySKU", AvatarProducts[i]);
                Set(avatar, "id", i);
                avatar.myIDAndroid = AvatarProducts[i];
                avatar.isOpened = i == 0;
                Set(avatar, "avatarImage", UI<Image>("Image", avatar.gameObject));
                avatars.Add(avatar);
            }
            Set(avatarChose, "avatarList", avatars);
            Set(avatarChose, "preChosedAvatar", avatars[0]);
        }

        private static void GameMode(GameModeScreen gameMode, AvatarChoseScreen avatarChose, InviteOtherPlayersScreen invite)
        {
            GameObject field = UI("RoomNameField", gameMode.gameObject);
            InputField input = Add<InputField>(field);
            input.textComponent = UI<Text>("RoomName", field);
            Set(gameMode, "roomName", input.textComponent);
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

            // Step 2 shows the invite choice (friends or worldwide) only online; the lengths always.
            Set(steps[1], "typeGroup", UI("InviteChoiceGroup", steps[1].gameObject));
            GameObject groupObject = UI("GameTypeGroup", steps[1].gameObject);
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
    }
}
