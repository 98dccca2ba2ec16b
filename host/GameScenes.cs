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
        private static WorldResource[] _resources;
        private static readonly HashSet<GameObject> _prefabs = new HashSet<GameObject>();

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
            _prefabs.Add(value);
            Add<ResourceNumberQuantity>(value);
            Set(popUp, "_valueObject", value);
            Set(popUp, "_particle", Prefab("Particle"));
        }
    }
}
