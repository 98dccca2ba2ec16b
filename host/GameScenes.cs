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

namespace Host
{
    /// <summary>
    /// The three scenes of the game as loaders (the repository holds no scene files): each makes
    /// the objects its Unity scene holds and sets the serialized values that matter. The host and
    /// the tests register them with <see cref="RegisterAll"/>.
    /// </summary>
    public static partial class GameScenes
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
            foreach (PopUp popUp in popups.GetComponentsInChildren<PopUp>(true))
            {
                PopUpButtons(popUp);
                PopUpReward(popUp);
            }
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
                    if (id == first)
                    {
                        Set(avatar, "Opened", true);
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

        /// <summary>
        /// The parts a scene holds one per resource: each still-empty serialized array of texts,
        /// images, objects or offer controllers of the components made by this loader gets one
        /// child each; a controller trades its resource.
        /// </summary>
        private static void ResourceParts(WorldResource[] resources)
        {
            Type offer = GameType("ProjectParadise.CustomOfferController");
            foreach (Component c in _made)
            {
                for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Type e = f.FieldType.GetElementType();
                        if ((e != typeof(GameObject) && e != typeof(Text) && e != typeof(Image) && e != offer)
                            || (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || ((Array)f.GetValue(c))?.Length > 0)
                        {
                            continue;
                        }
                        Array items = Array.CreateInstance(e, resources.Length);
                        for (int i = 0; i < items.Length; i++)
                        {
                            GameObject go = UI(f.Name.TrimStart('_') + i, c.gameObject);
                            object part = e == typeof(GameObject) ? go : go.AddComponent(e);
                            if (e == offer)
                            {
                                Set(part, "resource", resources[i]);
                            }
                            items.SetValue(part, i);
                        }
                        f.SetValue(c, items);
                    }
                }
            }
        }

        /// <summary>A popup's OK, Yes and No buttons, each with its label as first child.</summary>
        private static void PopUpButtons(PopUp popUp)
        {
            foreach (string name in new[] { "buttonOk", "buttonYes", "buttonNo" })
            {
                GameObject button = UI(name, popUp.gameObject);
                UI<Text>("Label", button);
                Set(popUp, name, Add<Button>(button));
            }
        }

        /// <summary>
        /// What a popup shows when it pays gold: the rising "+1" label and the particle burst it
        /// copies once the reward animation ends.
        /// </summary>
        private static void PopUpReward(PopUp popUp)
        {
            GameObject value = Prefab("ValueObject", typeof(RectTransform));
            Add<ResourceNumberQuantity>(value);
            Set(popUp, "_valueObject", value);
            Set(popUp, "_particle", Prefab("Particle"));
        }
    }
}
