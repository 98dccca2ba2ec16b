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
    /// <summary>The gameplay scene.</summary>
    public static partial class GameScenes
    {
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
            Set(manager, "_sendObject", SendObjectPrefab());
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
            // The world screen with the game log and the chat, both closed until opened.
            WorldScreen world = Add<WorldScreen>(UI("WorldScreen", canvas));
            world.gameLog = Add<Log>(UI("GameLog", world.gameObject, false));
            world.chat = Add<Chat>(UI("Chat", world.gameObject, false));
            Set(gui, "_worldScreen", world);
            // The trade screens stay active and show or hide their own panel.
            MakeOfferScreen makeOffer = Add<MakeOfferScreen>(UI("MakeOfferScreen", canvas));
            Set(makeOffer, "_screenObject", UI("Screen", makeOffer.gameObject, false));
            Set(gui, "_makeOfferScreen", makeOffer);
            ExchangeScreen exchange = Add<ExchangeScreen>(UI("ExchangeScreen", canvas));
            // The talent a player gives in an exchange goes to the territory's Talent resource.
            Component exchangeTalent = Add(UI("PlayerTalent", exchange.gameObject), GameType("ProjectParadise.CustomOfferController"));
            Set(exchangeTalent, "resource", resources.First(r => r.N == "Talent"));
            Set(exchange, "_playerTalent", exchangeTalent);
            Set(gui, "_exchangeScreen", exchange);
            // The offer window sits in the received-offers grid that GUIManager shows and hides.
            GameObject offersGrid = UI("ReceivedOffersGrid", UI("ReceivedOffers", canvas), false);
            Set(gui, "_receivedOffersGrid", offersGrid.transform);
            Set(gui, "_offerWindow", Add<OfferWindow>(UI("OfferWindow", offersGrid)));
            SelectCards(Add<SelectCardScreen>(UI("SelectCardScreen", canvas)));
            Add<PlayerTurnScreen>(UI("PlayerTurnScreen", canvas));
            Add<StarterScreen>(UI("StarterScreen", canvas));
            Add<TelvaVik.SendVideoGold>(UI("SendVideoGold", canvas));
            // The in-match options panel: its screen and background stay closed until it opens.
            GameOptions gameOptions = Add<GameOptions>(UI("GameOptions", canvas));
            Set(gameOptions, "_screen", UI("Screen", gameOptions.gameObject, false));
            Set(gameOptions, "_background", UI("Background", gameOptions.gameObject, false));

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
            // The enders' rows: one skill ("ender_" + resource) for each resource, adding 100 of
            // it; the row's label shows the resource's name.
            EndersScreen enders = (EndersScreen)_made.Last(c => c is EndersScreen);
            Set(enders, "_listCell", resources.Select(r =>
            {
                EnderCell cell = Add<EnderCell>(UI("EnderCell " + r.N, enders.gameObject));
                Set(cell, "_id", "ender_" + r.N.ToLower());
                Set(cell, "_valueEnder", 100);
                Set(cell, "_resourceName", r.N);
                Set(cell, "_resourceText", UI<Text>("Resource", cell.gameObject));
                cell.ResourceText = r.N;
                return cell;
            }).ToList());
            // The end ranking: one slot per player, best first, and the continue-or-leave popup.
            RankingTalent ranking = Add<RankingTalent>(UI("RankingTalent", canvas));
            GameObject rankScreen = UI("RankTalentScreen", ranking.gameObject, false);
            Set(ranking, "_rankTalentScreen", rankScreen);
            Set(ranking, "_listSlots", Enumerable.Range(1, 6).Select(i => Add<SlotRankingTalent>(UI("SlotRankingTalent" + i, rankScreen, false)).gameObject).ToList());
            Set(ranking, "_popup", Add<RankingTalentPopup>(UI("RankingTalentPopup", ranking.gameObject)));
            Set(ranking, "_prefabParticle", Prefab("RankingParticle"));
            Set(ranking, "_canvas", canvas.transform);

            // The map camera opens the territory panel and the choice buttons of a tapped territory.
            Set(gameCamera, "_panelTerritory", canvas.transform.Find("TerritoryPanel").gameObject);
            Set(gameCamera, "_ChooseTerritoryScreen", choose.gameObject);
            // The other player's cards: business, territory and player card.
            OtherCardsManager others = canvas.GetComponentInChildren<OtherCardsManager>(true);
            Set(others, "_businessCard", canvas.transform.Find("OtherBusinessCard").gameObject);
            Set(others, "_territoryCard", canvas.transform.Find("OtherTerritoryCard").gameObject);
            Set(others, "_playerCard", Add<PlayerCard>(UI("OtherPlayerCard", others.gameObject, false)).gameObject);

            // The completed business card lists partners as name and share rows, and flies the
            // rewards from its dice results and territory reward.
            BusinessCardCompleteScreen complete = canvas.GetComponentInChildren<BusinessCardCompleteScreen>(true);
            Set(complete, "_partnerName", Prefab("PartnerName", typeof(RectTransform), typeof(Text)));
            Set(complete, "_partnerPorcentage", Prefab("PartnerPercentage", typeof(RectTransform), typeof(Text)));
            Set(complete, "_percentageObject", SendObjectPrefab());
            Set(complete, "_talentObject", SendObjectPrefab());

            // The resource icons that fly between territories, and their "+N" labels.
            SendResourcesManager sender = canvas.GetComponentInChildren<SendResourcesManager>(true);
            Set(sender, "_camera", boardCamera);
            GameObject icon = Prefab("ResourceIcon", typeof(RectTransform));
            Add<ResourcesMovement>(icon);
            Set(sender, "_resourcePrefab", icon);
            GameObject label = Prefab("ResourceQuantity", typeof(RectTransform));
            Add<ResourceNumberQuantity>(label);
            Set(sender, "_numberResourceQuantity", label);
            // The same icons rise from every territory for a world reward and drop back onto a
            // territory whose business completed.
            TerritoryRewards rewards = canvas.GetComponentInChildren<TerritoryRewards>(true);
            Set(rewards, "_map", map);
            Set(rewards, "_camera", boardCamera);
            Set(rewards, "_resourceCanvas", icon);
            Set(rewards, "_valueText", label);
            BackTerritory back = canvas.GetComponentInChildren<BackTerritory>(true);
            Set(back, "_cameraMap", boardCamera);
            Set(back, "_prefab", icon);
            // The re-roll offer stays hidden until a roll shows it.
            DiceExchangeScreen diceExchange = canvas.GetComponentInChildren<DiceExchangeScreen>(true);
            Set(diceExchange, "_screen", UI("Screen", diceExchange.gameObject, false));
            // A challenge's gold flies from the card to the gold counter.
            ChallengeCardPanel challengePanel = canvas.GetComponentInChildren<ChallengeCardPanel>(true);
            Set(challengePanel, "_goldObject", SendObjectPrefab());
            Set(challengePanel, "_goldCommomObject", SendObjectPrefab());
            // The partnership and finished-business lists copy a row prefab per line.
            GameObject partnerRow = RowPrefab(typeof(RowBusinessComplete));
            GameObject businessRow = RowPrefab(typeof(RowTerritoryBusiness));
            Set(canvas.GetComponentInChildren<OtherPlayerBusinessPartners>(true), "_prefabRowInfo", partnerRow);
            Set(canvas.GetComponentInChildren<PlayerBusinessCardComplete>(true), "_prefabRowInfo", partnerRow);
            Set(canvas.GetComponentInChildren<OtherTerritoryCard>(true), "_prefabRowInfo", businessRow);
            Set(canvas.GetComponentInChildren<TerritoryPanel>(true), "_prefabRowInfo", businessRow);
            // The territory panel's list stays closed while a territory is being chosen or an
            // insight card is on show.
            Set(canvas.GetComponentInChildren<TerritoryPanel>(true), "_chooseTerritoryScreen", choose.gameObject);
            Set(canvas.GetComponentInChildren<TerritoryPanel>(true), "_insightCard", canvas.GetComponentInChildren<SelectCardScreen>(true).insightCardParent);

            ResourceParts(resources);
            DragIcons(exchange);
            DragIcons(makeOffer);
            TutorialHands(canvas);
            // The partnership panels of the player cards and of the own card open only while
            // neither the maximized business card nor the card choice shows; both start closed.
            GameObject cardMaximized = UI("cardMaximized", complete.gameObject, false);
            Set(complete, "_cardMaximized", cardMaximized);
            GameObject selectPanel = canvas.GetComponentInChildren<SelectCardScreen>(true).panel;
            foreach (Component owner in canvas.GetComponentsInChildren<PlayerCard>(true).Cast<Component>().Append(canvas.GetComponentInChildren<PlayerBusinessCardComplete>(true)))
            {
                Set(owner, "_businessCardMaximized", cardMaximized);
                Set(owner, "_panelSelectCards", selectPanel);
            }
        }

        /// <summary>
        /// The amount controls of a trade screen (its single ones here, its per-resource ones from
        /// ResourceParts), each with two drag icons: "Offer" drags down onto "Ask" to offer, "Ask"
        /// drags up onto "Offer" to ask.
        /// </summary>
        private static void DragIcons(Component screen)
        {
            Type controlType = GameType("ProjectParadise.CustomOfferController");
            foreach (FieldInfo f in screen.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == controlType && f.GetValue(screen) == null))
            {
                Set(screen, f.Name, Add(UI(f.Name.TrimStart('_'), screen.gameObject), controlType));
            }
            foreach (Component control in screen.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Name == "CustomOfferController"))
            {
                GameObject offer = UI("Offer", control.gameObject);
                GameObject ask = UI("Ask", control.gameObject);
                offer.transform.localPosition = new Vector3(0, 100, 0);
                offer.AddComponent<Image>();
                ask.AddComponent<Image>();
                Set(offer.AddComponent<DragOfferResource>(), "_dropContainer", ask.transform);
                Set(ask.AddComponent<DragOfferResource>(), "_dropContainer", offer.transform);
            }
        }

        /// <summary>A list row (its texts and image as its own children).</summary>
        private static GameObject RowPrefab(Type row)
        {
            GameObject prefab = Prefab(row.Name, typeof(RectTransform));
            Add(prefab, row);
            return prefab;
        }

        /// <summary>
        /// The flying resource icon (an image that moves to its target and then shows the amount
        /// there as a number with a particle).
        /// </summary>
        private static GameObject SendObjectPrefab()
        {
            GameObject prefab = Prefab("SendObject", typeof(RectTransform), typeof(Image));
            CardSendResource send = Add<CardSendResource>(prefab);
            GameObject value = Prefab("ValueObject", typeof(RectTransform));
            Add<ResourceNumberQuantity>(value);
            Set(send, "_valueObject", value);
            Set(send, "_particle", Prefab("Particle"));
            return prefab;
        }

        /// <summary>The three cards of each kind the card choice deals, each with its face as first child.</summary>
        private static void SelectCards(SelectCardScreen select)
        {
            GameObject[] Cards(string kind, Type info)
            {
                GameObject parent = UI(kind + "Cards", select.gameObject);
                return Enumerable.Range(1, 3).Select(i =>
                {
                    GameObject card = UI(kind + "Card" + i, parent);
                    UI("Face", card);
                    Add(card, info);
                    return card;
                }).ToArray();
            }
            select.businessCards = Cards("Business", typeof(SelectBusinessCardInfo));
            select.insightCards = Cards("Insight", typeof(InsightCardObject));
            // An insight card flies its reward icons to the territory panel.
            foreach (GameObject card in select.insightCards)
            {
                Set(card.GetComponent<InsightCardObject>(), "_sendResource", SendObjectPrefab());
            }
            select.challengeCards = Cards("Challenge", typeof(ChallengeCardObject));
            select.businessCardParent = select.businessCards[0].transform.parent.gameObject;
            select.insightCardParent = select.insightCards[0].transform.parent.gameObject;
            select.challengeCardParent = select.challengeCards[0].transform.parent.gameObject;
            select.panel = UI("panel", select.gameObject);
        }

        /// <summary>
        /// The tutorial's pointing hands (the GameObject fields named for one), hidden until their
        /// step shows them; each loops down to an end mark beside it.
        /// </summary>
        private static void TutorialHands(GameObject canvas)
        {
            foreach (MonoBehaviour owner in canvas.GetComponentsInChildren<MonoBehaviour>(true))
            {
                for (Type t = owner.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        string name = f.Name.ToLowerInvariant();
                        if (f.FieldType != typeof(GameObject) || !name.Contains("tutorial") || !name.Contains("hand") || f.GetValue(owner) != null)
                        {
                            continue;
                        }
                        GameObject hand = UI(f.Name.TrimStart('_'), owner.gameObject, false);
                        f.SetValue(owner, hand);
                        GameObject end = UI(hand.name + "End", owner.gameObject);
                        end.transform.position = hand.transform.position + new Vector3(0, -50, 0);
                        Set(hand.AddComponent<TutorialHand>(), "_endPosition", end);
                    }
                }
            }
        }
    }
}
