using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectParadise;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Host.SceneKit;
using static InsideMatchTests;

/// <summary>
/// The cards of a single-player match: the challenges paying gold, and the board's panels that
/// show the players' cards and territories.
/// </summary>
public class InsideMatchCardsTests
{
    static int Gold(Player p)
    {
        return (int)Get(p, "_gold");
    }

    /// <summary>
    /// Ends the human's turn and runs the CPUs' turns until the human's next turn shows the
    /// challenge card with its send-gold button and the given text ("_textIndividual" or
    /// "_textCommon"), closing the mentor's tip as the player would.
    /// </summary>
    static void NextTurnUntilGoldIsOffered(Player human, string text)
    {
        GameManager.Instance.EndTurn();
        var mentorTip = (GameObject)Get(MentorManager.Instance, "_tip");
        var sendGold = (GameObject)Get(ChallengeCardPanel.Instance, "_buttonSendGold");
        var shown = (GameObject)Get(ChallengeCardPanel.Instance, text);
        Assert.True(Engine.RunUntil(() =>
        {
            if (GameManager.Instance.PlayerTurn == human && mentorTip.activeSelf)
            {
                ((Button)Get(MentorManager.Instance, "_closeButton")).onClick.Invoke();
            }
            return shown.activeSelf && sendGold.activeSelf;
        }, 20000));
    }

    [Fact]
    public void ACompletedChallengeAndTheWorldMadeSustainablePayTheirGoldOnTheChallengeCard()
    {
        Player human = InsideMatchTests.StartMatch();
        int errors = Engine.Errors.Count;
        var challenge = (ChallengeLeaveTerritoryWithResource)human.MyChallengeCard;
        Territory[] map = GameManager.Instance.GameMap.TerritoryList;
        // By the end of the turn the unowned territories hold what the challenge asks, and every
        // territory holds at least 400 of each resource (sustainable) and less than a business needs.
        foreach (Territory t in map)
        {
            foreach (TerritoryResource r in t.Resources)
            {
                r.Q = Math.Max(r.Q, 450);
            }
        }
        foreach (Territory t in map.Where(t => !t.HaveOwner).Take(challenge.TerritoryQuantity))
        {
            t.Resources.First(r => r.R.N == challenge.RequiredResource.R.N).Q = challenge.RequiredResource.Q + 200;
        }
        int gold = Gold(human);

        // The player's own challenge is paid first, with the card's gold.
        NextTurnUntilGoldIsOffered(human, "_textIndividual");
        Assert.Equal(challenge.Gold + "X", ((Text)Get(ChallengeCardPanel.Instance, "_goldValue")).text);
        ChallengeCardPanel.Instance.ButtonSendGold();
        Assert.Equal(gold + challenge.Gold, Gold(human));
        Assert.Contains(challenge, human.CompletedChallenges);

        // The common challenge (every territory sustainable) pays 1 gold on the next turn.
        NextTurnUntilGoldIsOffered(human, "_textCommon");
        ChallengeCardPanel.Instance.ButtonSendGold();
        Assert.Equal(gold + challenge.Gold + 1, Gold(human));
        Assert.True(Engine.RunUntil(() => (bool)Get(human, "_gotCommonChallengeReward"), 100));
        Assert.Empty(Engine.Errors.Skip(errors));
    }

    static List<T> Rows<T>(object panel, string grid) where T : Component
    {
        Transform t = (Transform)Get(panel, grid);
        return Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).GetComponent<T>()).ToList();
    }

    static string Describe(RowBusinessComplete row)
    {
        return row.Name + "|" + row.BusinessName + "|" + row.Porcentage + "|" + row.Type;
    }

    [Fact]
    public void TheBoardPanelsShowEachPlayersTerritoryBusinessAndPartnerships()
    {
        Player human = InsideMatchTests.StartMatch();
        int errors = Engine.Errors.Count;
        Player[] cpus = GameManager.Instance.PlayersListOffline.Where(p => p.IsCPU).ToArray();
        Player cpu = cpus[0];
        Player other = cpus[1];
        // Earlier deals: both CPUs hold shares of the human's business, the human one of the
        // other CPU's; a business completed on the CPU's territory made it sustainable.
        human.MyBusinessCard.AddPartner(cpu, 20, 0);
        human.MyBusinessCard.AddPartner(other, 0, 30);
        other.MyBusinessCard.AddPartner(human, 0, 10);
        BusinessCard finished = other.MyBusinessCard;
        finished.CompletedState = CompletedState.Made_Sustainable;
        cpu.MyTerritory.AddFinishedBusiness(finished);
        Territory territory = cpu.MyTerritory;
        string technology = territory.Resources.First(r => r.R.N == "Technology").Q.ToString();
        string entrepreneur = LanguageManager.LoadText("General", "Entrepreneur");
        string investor = LanguageManager.LoadText("General", "Investor");

        // A tap on the CPU's territory shows it in the territory panel, with its finished business.
        Assert.True(territory.CanBeSelected);
        GameManager.Instance.SelectTerritory(territory);
        territory.OnTouch();
        GameCamera camera = GameManager.Instance.GameCamera;
        camera.GetType().GetMethod("ZoomIn", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(camera, null);
        TerritoryPanel panel = TerritoryPanel.Instance;
        Assert.True(Engine.RunUntil(() => ((Text)Get(panel, "_territoryName")).text == territory.Name, 200));
        Assert.Equal(technology, ((Text)Get(panel, "_technologyText")).text);
        panel.FillBusinessConcluded();
        RowTerritoryBusiness panelRow = Assert.Single(Rows<RowTerritoryBusiness>(panel, "_grid"));
        Assert.Equal(finished.Name, panelRow.BusinessName);
        Assert.Same((Sprite)Get(panel, "_cellMadeHappy"), ((Image)Get(panelRow, "_cellSmile")).sprite);
        panel.MinimizePanel();
        camera.ZoomOut();
        Engine.Frames(30);

        // A tap on the CPU's card opens its business card and territory card.
        var cards = (List<PlayerCard>)Get(PlayersCardsManager.Instance, "_listCards");
        PlayerCard card = cards.First(c => c.Player == cpu);
        card.OpenOtherPlayerInfos();
        Engine.Frames(20);
        Assert.Equal(cpu.MyBusinessCard.Name, ((Text)Get(OtherBusinessCard.Instance, "_nameBusiness")).text);
        OtherTerritoryCard territoryCard = OtherTerritoryCard.Instance;
        Assert.Equal(territory.Name, ((Text)Get(territoryCard, "_territoryName")).text);
        Assert.Equal(technology, ((Text)Get(territoryCard, "_technologyText")).text);
        territoryCard.FillBusinessConcluded();
        RowTerritoryBusiness territoryRow = Assert.Single(Rows<RowTerritoryBusiness>(territoryCard, "_grid"));
        Assert.Equal(finished.Name, territoryRow.BusinessName);
        Assert.Equal(other.Name, territoryRow.EntrepreneurName);
        Assert.Same((Sprite)Get(territoryCard, "_cellHappy"), ((Image)Get(territoryRow, "_cellSmile")).sprite);
        territoryCard.MinimizePanel();

        // The CPU's partnerships: only the share it holds of the human's business was received.
        card.ShowMaximizedCard();
        OtherPlayerBusinessPartners partners = OtherPlayerBusinessPartners.Instance;
        Assert.Equal(new[] { human.Name + "|" + human.MyBusinessCard.Name + "|20%|" + entrepreneur },
            Rows<RowBusinessComplete>(partners, "_gridReceive").Select(Describe));
        Assert.Empty(Rows<RowBusinessComplete>(partners, "_gridShared"));
        partners.Hide();
        OtherCardsManager.Instance.Hide();
        Engine.Frames(30);

        // The human's own card: the share received from the other CPU and the two shares given.
        PlayerBusinessCardComplete mine = UnityEngine.Object.FindObjectOfType<PlayerBusinessCardComplete>();
        mine.FillTransactions();
        Assert.Equal(new[] { other.Name + "|" + finished.Name + "|10%|" + investor },
            Rows<RowBusinessComplete>(mine, "_gridReceive").Select(Describe));
        Assert.Equal(new[] { cpu.Name + "|" + human.MyBusinessCard.Name + "|20%|" + entrepreneur, other.Name + "|" + human.MyBusinessCard.Name + "|30%|" + investor }.OrderBy(r => r),
            Rows<RowBusinessComplete>(mine, "_gridShared").Select(Describe).OrderBy(r => r));
        mine.Hide();
        Engine.Frames(30);

        // The world view shows every territory's stocks.
        WorldResourcesPanel world = UnityEngine.Object.FindObjectOfType<WorldResourcesPanel>();
        world.PanelResourcesOn();
        Engine.Frames(40);
        WorldResourcesUI entry = ((List<WorldResourcesUI>)Get(world, "_listUI")).First(u => (Territory)Get(u, "_territory") == territory);
        Assert.Equal(territory.Name, ((Text)Get(entry, "_territoryName")).text);
        Assert.Equal(technology, ((Text)Get(entry, "_technologyText")).text);
        world.PanelResourcesOff();
        Engine.Frames(10);
        Assert.Empty(Engine.Errors.Skip(errors));
    }
}
