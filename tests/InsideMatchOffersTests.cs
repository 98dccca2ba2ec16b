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
/// Offers between the players of a single-player match: made on the offer screen, answered in the
/// offer window (accept, reject, counter-offer).
/// </summary>
public class InsideMatchOffersTests
{
    /// <summary>The board card that shows the given opponent, with its offer button.</summary>
    static Button OfferButton(Player opponent)
    {
        var cards = (List<PlayerCard>)Get(PlayersCardsManager.Instance, "_listCards");
        return (Button)Get(cards.First(c => c.Player == opponent), "_offerButton");
    }

    static CustomOfferController Controller(object screen, string name)
    {
        return (CustomOfferController)Get(screen, name);
    }

    static CustomOfferController ResourceController(object screen, string arrayName, string resource)
    {
        return ((CustomOfferController[])Get(screen, arrayName)).First(c => c.resource.N == resource);
    }

    static PopUp GenericPopUp()
    {
        return (PopUp)Get(PopUpManager.Instance, "genericPopUp");
    }

    static string PopUpMessage()
    {
        PopUp popUp = GenericPopUp();
        return popUp.gameObject.activeSelf ? ((Text)Get(popUp, "messagePopUp")).text : null;
    }

    static void PressOk()
    {
        ((Button)Get(GenericPopUp(), "buttonOk")).onClick.Invoke();
        Engine.Frames(60);
    }

    static int Stock(Player p, string resource)
    {
        return p.MyTerritory.Resources.First(r => r.R.N == resource).Q;
    }

    static PartnerData PartnerOn(Player owner, Player partner)
    {
        return owner.MyBusinessCard.Partners.FirstOrDefault(d => d.Partner == partner);
    }

    /// <summary>
    /// The first CPU, with any offer it sent at the start of the turn turned down, so that the
    /// human can make it one and the test's offer is the one its card shows.
    /// </summary>
    static Player Cpu(Player human)
    {
        Player cpu = GameManager.Instance.PlayersListOffline.First(p => p.IsCPU);
        foreach (Offer sent in Received(human).Where(o => o != null && o.FromPlayer == cpu).ToList())
        {
            human.RejectOffer(sent);
        }
        return cpu;
    }

    [Fact]
    public void AnOfferMadeOnTheOfferScreenIsAcceptedByTheCpuAndMovesSharesTalentAndResources()
    {
        Player human = InsideMatchTests.StartMatch();
        int errors = Engine.Errors.Count;
        Player cpu = Cpu(human);
        string asked = HeldResource(cpu);
        int[] before = { Stock(human, asked), Stock(cpu, asked), human.Talent, cpu.Talent, human.MyBusinessCard.BusinessOwner.InvestorPercentage };

        // An offer for all the shares of the CPU's business, which it cannot take, is rejected at
        // once, so that the next offer gets its answer.
        OfferButton(cpu).onClick.Invoke();
        MakeOfferScreen screen = GUIManager.Instance.MakeOfferWindow;
        for (int i = 0; i < 10; i++)
        {
            Controller(screen, "_askedEntrepreneurController").AskValue();
            Controller(screen, "_askedInvestorController").AskValue();
        }
        Controller(screen, "_talentController").OfferValue();
        screen.MakeOffer();
        Assert.Equal(string.Format(LanguageManager.LoadText("Popup", "OfferRejected"), cpu.NameColored), PopUpMessage());
        PressOk();
        Assert.Empty(Received(cpu));
        Assert.Null(PartnerOn(cpu, human));

        OfferButton(cpu).onClick.Invoke();
        Assert.True(screen.IsOpen);
        // Ask 10 of the CPU's resource, offer 10% investor share of the own business and 10 talent.
        ResourceController(screen, "_resourceControllers", asked).AskValue();
        Controller(screen, "_offeredInvestorController").OfferValue();
        Controller(screen, "_talentController").OfferValue();
        screen.MakeOffer();

        Assert.False(screen.IsOpen);
        Assert.True(Engine.RunUntil(() => PopUpMessage() == string.Format(LanguageManager.LoadText("Popup", "OfferAccept"), cpu.NameColored), 300));
        PressOk();

        Assert.Equal(before[0] + 10, Stock(human, asked));
        Assert.Equal(before[1] - 10, Stock(cpu, asked));
        Assert.Equal(before[2] - 10, human.Talent);
        Assert.Equal(before[3] + 10, cpu.Talent);
        Assert.Equal(10, PartnerOn(human, cpu).InvestorPercentage);
        Assert.Equal(before[4] - 10, human.MyBusinessCard.BusinessOwner.InvestorPercentage);
        Assert.Empty(Engine.Errors.Skip(errors));
    }

    /// <summary>
    /// An offer made on the offer screen in the CPU's own turn closes that CPU's offer button
    /// until the offer is through; the CPU takes it, and its turn ends.
    /// </summary>
    [Fact]
    public void AnOfferMadeInACpusTurnClosesItsButtonUntilTheOfferIsThrough()
    {
        Player human = InsideMatchTests.StartMatch();
        int errors = Engine.Errors.Count;
        List<Player> players = GameManager.Instance.PlayersListOffline;
        Player cpu = players[(players.IndexOf(human) + 1) % players.Count];
        GameManager.Instance.EndTurn();
        ((Button)Get(MentorManager.Instance, "_closeButton")).onClick.Invoke();
        Assert.True(Engine.RunUntil(() => GameManager.Instance.PlayerTurn == cpu && OfferButton(cpu).gameObject.activeSelf, 600));
        string asked = HeldResource(cpu);
        int[] before = { Stock(human, asked), Stock(cpu, asked) };

        OfferButton(cpu).onClick.Invoke();
        MakeOfferScreen screen = GUIManager.Instance.MakeOfferWindow;
        ResourceController(screen, "_resourceControllers", asked).AskValue();
        Controller(screen, "_talentController").OfferValue();
        screen.MakeOffer();

        Assert.Equal(string.Format(LanguageManager.LoadText("Popup", "OfferAccept"), cpu.NameColored), PopUpMessage());
        Assert.False(OfferButton(cpu).gameObject.activeSelf);
        PressOk();
        Assert.True(Engine.RunUntil(() => GameManager.Instance.PlayerTurn != cpu, 2000));
        Assert.Equal(new[] { before[0] + 10, before[1] - 10 }, new[] { Stock(human, asked), Stock(cpu, asked) });
        Assert.Empty(Engine.Errors.Skip(errors));
    }

    /// <summary>A resource, other than talent, that the player's territory holds at least 20 of.</summary>
    static string HeldResource(Player p, string other = null)
    {
        return p.MyTerritory.Resources.First(r => r.R.N != "Talent" && r.R.N != other && r.Q >= 20).R.N;
    }

    static WorldResource Resource(string name)
    {
        return GameManager.Instance.GameResources.First(r => r.N == name);
    }

    static List<Offer> Received(Player p)
    {
        return (List<Offer>)Get(p, "_receivedOffers");
    }

    /// <summary>
    /// An offer from a CPU to the human, built as PlayerCPU builds one, and received; the CPU's
    /// card then shows the view-offer button, which the test clicks to open the offer window.
    /// </summary>
    static OfferWindow ReceiveAndOpen(Player cpu, Player human, Offer offer)
    {
        human.ReceiveOffer(offer);
        return Open(cpu);
    }

    /// <summary>Clicks the CPU's card button that opens the offer it sent.</summary>
    static OfferWindow Open(Player cpu)
    {
        OfferButton(cpu).onClick.Invoke();
        Assert.True(((Transform)Get(GUIManager.Instance, "_receivedOffersGrid")).gameObject.activeSelf);
        return (OfferWindow)Get(GUIManager.Instance, "_offerWindow");
    }

    static void Press(OfferWindow window, string button)
    {
        ((Button)Get(window, button)).onClick.Invoke();
    }

    [Fact]
    public void AnOfferFromACpuAcceptedInTheOfferWindowMovesSharesAndResources()
    {
        Player human = InsideMatchTests.StartMatch();
        int errors = Engine.Errors.Count;
        Player cpu = Cpu(human);
        string given = HeldResource(cpu);
        string asked = HeldResource(human, given);
        int[] before = { Stock(human, given), Stock(cpu, given), Stock(human, asked), Stock(cpu, asked),
            human.MyBusinessCard.BusinessOwner.InvestorPercentage };
        var offer = new Offer(cpu, human);
        offer.ResourcesOffered.Add(new TerritoryResource(Resource(given), 20));
        offer.ResourcesAsked.Add(new TerritoryResource(Resource(asked), 10));
        offer.InvestorPercentAsked = 10;

        OfferWindow window = ReceiveAndOpen(cpu, human, offer);
        Press(window, "_acceptButton");

        Assert.False(((Transform)Get(GUIManager.Instance, "_receivedOffersGrid")).gameObject.activeSelf);
        Assert.Equal(before[0] + 20, Stock(human, given));
        Assert.Equal(before[1] - 20, Stock(cpu, given));
        Assert.Equal(before[2] - 10, Stock(human, asked));
        Assert.Equal(before[3] + 10, Stock(cpu, asked));
        Assert.Equal(10, PartnerOn(human, cpu).InvestorPercentage);
        Assert.Equal(before[4] - 10, human.MyBusinessCard.BusinessOwner.InvestorPercentage);
        // Once the resources have flown the offer is gone and the turn's buttons are back.
        Assert.True(Engine.RunUntil(() => ((GameObject)Get(GUIManager.Instance, "_buttonWorldResources")).activeSelf, 2000));
        Assert.DoesNotContain(offer, Received(human));
        Assert.Empty(Engine.Errors.Skip(errors));
    }

    [Fact]
    public void TheOfferWindowRefusesWhatThePlayerCannotGiveAndARejectedOfferMovesNothing()
    {
        Player human = InsideMatchTests.StartMatch();
        int errors = Engine.Errors.Count;
        Player cpu = Cpu(human);
        string given = HeldResource(cpu);
        string asked = HeldResource(human, given);
        int[] before = { Stock(human, given), Stock(human, asked), human.Talent, Stock(cpu, given) };
        PartnerData owner = human.MyBusinessCard.BusinessOwner;
        int[] shares = { owner.EntrepreneurPercentage, owner.InvestorPercentage };
        var offer = new Offer(cpu, human);
        offer.ResourcesOffered.Add(new TerritoryResource(Resource(given), 10));

        // More of a resource than the territory holds.
        offer.ResourcesAsked.Add(new TerritoryResource(Resource(asked), before[1] + 10));
        OfferWindow window = ReceiveAndOpen(cpu, human, offer);
        Press(window, "_acceptButton");
        Assert.Equal(string.Format(LanguageManager.LoadText("Popup", "NoResource"), LanguageManager.LoadText("General", asked)), PopUpMessage());
        PressOk();

        // Every share the player holds, for a deal that does not complete the business.
        offer.ResourcesAsked.Clear();
        offer.EntrepreneurPercentAsked = shares[0];
        offer.InvestorPercentAsked = shares[1];
        window = Open(cpu);
        Press(window, "_acceptButton");
        Assert.Equal(LanguageManager.LoadText("Popup", "AcceptAndNoCompleted"), PopUpMessage());
        PressOk();

        // Nothing moved while the offer stayed open to an answer; rejecting it removes it.
        Assert.Contains(offer, Received(human));
        window = Open(cpu);
        Press(window, "_rejectButton");
        Engine.Frames(30);
        Assert.DoesNotContain(offer, Received(human));
        Assert.Equal(before, new[] { Stock(human, given), Stock(human, asked), human.Talent, Stock(cpu, given) });
        Assert.Equal(shares, new[] { owner.EntrepreneurPercentage, owner.InvestorPercentage });
        Assert.Null(PartnerOn(human, cpu));
        Assert.Empty(Engine.Errors.Skip(errors));
    }

    [Fact]
    public void ACounterOfferThatFailsLeavesTheReceivedOfferAsItWasAndOneSentReplacesIt()
    {
        Player human = InsideMatchTests.StartMatch();
        int errors = Engine.Errors.Count;
        Player cpu = Cpu(human);
        string given = HeldResource(cpu);
        string asked = HeldResource(human, given);
        int[] before = { Stock(human, given), Stock(cpu, given), Stock(human, asked), Stock(cpu, asked) };
        var offer = new Offer(cpu, human);
        offer.ResourcesOffered.Add(new TerritoryResource(Resource(given), 20));
        offer.ResourcesAsked.Add(new TerritoryResource(Resource(asked), 10));
        offer.InvestorPercentAsked = 10;
        OfferWindow window = ReceiveAndOpen(cpu, human, offer);

        Press(window, "_negotiateButton");
        MakeOfferScreen screen = GUIManager.Instance.MakeOfferWindow;
        Assert.True(screen.IsOpen);
        // The screen starts from the received deal seen from the other side.
        CustomOfferController askedResource = ResourceController(screen, "_resourceControllers", asked);
        CustomOfferController investor = Controller(screen, "_offeredInvestorController");
        Assert.Equal(10, askedResource.OtherValue);
        Assert.Equal(20, ResourceController(screen, "_resourceControllers", given).MyValue);
        Assert.Equal(10, investor.OtherValue);

        // Taking back everything the player would give leaves nothing offered: refused.
        askedResource.AskValue();
        investor.AskValue();
        screen.MakeOffer();
        Assert.Equal(LanguageManager.LoadText("Popup", "OfferedNothing"), PopUpMessage());
        PressOk();
        Assert.True(screen.IsOpen);
        Assert.Contains(offer, Received(human));
        TerritoryResource stillAsked = Assert.Single(offer.ResourcesAsked);
        Assert.Equal(asked, stillAsked.R.N);
        Assert.Equal(10, stillAsked.Q);
        Assert.Equal(given, Assert.Single(offer.ResourcesOffered).R.N);
        Assert.Equal(10, offer.InvestorPercentAsked);

        // Offering the resource again, without the share, is sent: the CPU takes it.
        askedResource.OfferValue();
        screen.MakeOffer();
        Assert.False(screen.IsOpen);
        Assert.DoesNotContain(offer, Received(human));
        Assert.True(Engine.RunUntil(() => PopUpMessage() == string.Format(LanguageManager.LoadText("Popup", "OfferAccept"), cpu.NameColored), 300));
        PressOk();
        Assert.Equal(new[] { before[0] + 20, before[1] - 20, before[2] - 10, before[3] + 10 },
            new[] { Stock(human, given), Stock(cpu, given), Stock(human, asked), Stock(cpu, asked) });
        Assert.Null(PartnerOn(human, cpu));
        Assert.Empty(Engine.Errors.Skip(errors));
    }
}
