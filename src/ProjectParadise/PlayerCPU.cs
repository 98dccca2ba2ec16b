/*
 * Drives a computer player's trading: it builds offers for the player whose turn it is and, on its
 * own turn, picks one received offer to accept or rejects them all. There are two sets of methods,
 * a stricter Bad set and a looser Good set. PlayerCPUBadState and PlayerCPUGoodState route
 * MAKE_OFFER and ANALYZE_ALL_OFFERS messages to one set or the other, and Start begins in the good
 * state. The analysis methods work on the inherited _receivedOffers list and wait for one entry
 * per other player before choosing. While any offer is still negotiating, it goes alone to
 * AnalyzeOffer, which calls back into the same analysis after a rejection.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace ProjectParadise {
  class PlayerCPU : Player {

    /// <summary>
    /// Serialized, so Unity shows it in the Inspector; it starts as GOOD, and DebugLabel sets it to
    /// BAD when PlayerCPUBadState.Enter runs.
    /// </summary>
    [SerializeField]
    string state = "GOOD";
	/// <summary>
	/// Both weights are 1, so OfferTwoIsBetterThanOfferOne compares plain sums of the two asked
	/// percentages.
	/// </summary>
	const int INVESTOR_WEIGHT = 1;
	const int ENTREPRENEUR_WEIGHT = 1;

    public bool CanAnalyze { get; private set; }

    void Start () {
      base.Start ();
      _xp = null;
      base.Start ();
      // The CPU starts each game in the good state; the state objects switch on TURN_GOOD and
      // TURN_BAD messages.
      ChangeState (new PlayerCPUGoodState ());
    }
	
    public void DebugLabel() {
      state = "BAD";
    }
    /// <summary>
    /// While the human player's level is 3 or lower, any offer from the human that this CPU can
    /// take is accepted without its limits; one it cannot take goes through the usual judgement,
    /// which does not accept it.
    /// </summary>
    protected bool ForceAcceptHumanOffer() {
	  return GameManager.Instance.HumanPlayer.Level <= 3;
    }

    /// <summary>
    /// Strict selection, used in the bad state, in this order: tutorial shortcut, one-offer
    /// handling while any offer is negotiating or it is not this CPU's turn, wait for a full set,
    /// forced human accept, then four groups with the best offer of the highest non-empty group
    /// accepted, and finally reject-all.
    /// </summary>
    public void AnalyzeAllOffersBad()
    {
		if (PersistentData.Instance.IsTutorial)
		{
			// Assumes at least one offer has arrived; on an empty list the indexer throws.
			AcceptOffer(_receivedOffers[0]);
			return;
		}
		
		foreach (Offer item in _receivedOffers)
		{
			if (item == null) continue;
			// Only the first such offer is handled here. After a rejection, AnalyzeOffer calls
			// this method again, so the remaining offers are handled one per pass. After an
			// acceptance there is no callback and the chain ends.
			if (item.IsNegotiating || !IsMyTurn)
			{
				AnalyzeOffer(item, AnalyzeAllOffersBad);
				return;
			}
		}

		// Waits for one entry per other player: with 4 players it returns until the list holds 3
		// entries. Null entries count toward that total but are skipped below.
		if (_receivedOffers.Count < GameManager.Instance.PlayersCount - 1) return;
		
		if (ForceAcceptHumanOffer())
		{
			foreach (Offer item in _receivedOffers)
			{
				if (item == null) continue;

				if (!item.FromPlayer.IsCPU && CanAcceptOffer(item) && CanContinue(item))
				{
					AcceptOffer(item);
					return;
				}
			}
		}
		
		
		PlayersCardsManager.Instance.CloseAllOfferButtons();
		List<Offer> offersThatComplete = new List<Offer>();
		List<Offer> offersThatCompletePlayer = new List<Offer>();
		List<Offer> offersThatCompleteSup = new List<Offer>();
		List<Offer> offersThatUncomplete = new List<Offer>();
		for (Int32 i = 0; i < _receivedOffers.Count; i++)
		{
			Offer offer = _receivedOffers[i];
			if (offer == null) continue;
			// Bad-state limits: asking more than 35% investor or 20% entrepreneur keeps the offer
			// out of every group, so it is rejected unless nothing else is accepted either.
			if (offer.InvestorPercentAsked > 35
			             || offer.EntrepreneurPercentAsked > 20)
			{
				continue;
			}

			// Checkeo si el jugador que envió la oferta puede aceptarla en caso
			// de ser elegido.
		    if (!CanAcceptOffer(offer) || !CanContinue(offer)) continue;
				
			// Each remaining offer lands in exactly one group, by which side WillCompleteBusiness
			// holds for: both, only the sender (Sup), only this CPU (CompletePlayer), or neither.
			bool acceptedByMe = WillCompleteBusiness(offer, this);
			bool acceptedByPlayer = WillCompleteBusiness(offer, offer.FromPlayer);
			if (acceptedByMe && acceptedByPlayer)
			{
				offersThatComplete.Add(offer);
			}
			else if (acceptedByPlayer)
			{
				offersThatCompleteSup.Add(offer);
			}
			else if (acceptedByMe)
			{
				offersThatCompletePlayer.Add(offer);
			}
			else
			{
				offersThatUncomplete.Add(offer);
			}
		}
		
		if (offersThatComplete.Count > 0)
		{
			// A linear scan finds the lowest weighted ask; on a tie the earlier offer in the list
			// stays, because the comparison is strict.
			Offer offerToAccept = offersThatComplete[0];
			for	(Int32 i = 1; i < offersThatComplete.Count; i++)
			{
				if (OfferTwoIsBetterThanOfferOne(offerToAccept, offersThatComplete[i]))
				{
					offerToAccept = offersThatComplete[i];
				}
			}		
			AcceptOffer(offerToAccept);
			return;
		}
		
		// The bad state ranks offers that complete only this CPU's business above those that
		// complete only the sender's, the reverse of AnalyzeAllOffersGood.
		if (offersThatCompletePlayer.Count > 0)
		{
			Offer offerToAccept = offersThatCompletePlayer[0];
			for	(Int32 i = 1; i < offersThatCompletePlayer.Count; i++)
			{
				if (OfferTwoIsBetterThanOfferOne(offerToAccept, offersThatCompletePlayer[i]))
				{
					offerToAccept = offersThatCompletePlayer[i];
				}
			}		
			AcceptOffer(offerToAccept);
			return;
		}
		
		if (offersThatCompleteSup.Count > 0)
		{
			Offer offerToAccept = offersThatCompleteSup[0];
			for	(Int32 i = 1; i < offersThatCompleteSup.Count; i++)
			{
				if (OfferTwoIsBetterThanOfferOne(offerToAccept, offersThatCompleteSup[i]))
				{
					offerToAccept = offersThatCompleteSup[i];
				}
			}		
			AcceptOffer(offerToAccept);
			return;
		}
		
		if (offersThatUncomplete.Count > 0)
		{
		    // With no completing offer, one that passed the limits is picked at random;
		    // Random.Range with int bounds excludes the max, so the index runs from 0 to Count-1.
		    Offer offerToAccept = offersThatUncomplete[UnityEngine.Random.Range(0, offersThatUncomplete.Count)];
			AcceptOffer(offerToAccept);
			return;
		}
		
		// Each pass rejects index 0, so this relies on RejectOffer removing the offer from
		// _receivedOffers; the loop runs once per offer present when it starts. The turn passes
		// once the human has closed the popup that tells him his offer is rejected, as InitTurn
		// closes popups; at once when he made none.
		bool humanOffer = _receivedOffers.Exists(o => o != null && !o.FromPlayer.IsCPU);
		// IsMyTurn is read when the action runs, not when it is created.
		Action passTurn = () => GameManager.Instance.CheckCompletedBusinessPlayers(IsMyTurn);
		// humanOffer was read before this loop, because the rejected offers leave the list.
		for (Int32 i = _receivedOffers.Count - 1; i > -1 ; i--)
		{
			RejectOffer(_receivedOffers[0], passTurn);
		}
		if (!humanOffer)
			passTurn();
		
		// Only the reject-all path reopens the button here; the accepts after CloseAllOfferButtons
		// return without reopening it.
		PlayersCardsManager.Instance.OpenOfferButton(GameManager.Instance.PlayerTurn);
    }

    /// <summary>
    /// Looser counterpart of AnalyzeAllOffersBad, used in the good state. The flow is the same, but
    /// the limits rise to 50% investor and 40% entrepreneur, and offers that complete only the
    /// sender's business outrank those that complete only this CPU's.
    /// </summary>
    public void AnalyzeAllOffersGood()
    {
		if (PersistentData.Instance.IsTutorial)
		{
			AcceptOffer(_receivedOffers[0]);
			return;
		}

		foreach (Offer item in _receivedOffers)
		{
			if (item == null) continue;
			if (item.IsNegotiating || !IsMyTurn)
			{
				AnalyzeOffer(item, AnalyzeAllOffersGood);
				return;
			}
		}
		
		if (_receivedOffers.Count < GameManager.Instance.PlayersCount - 1) return;

		if (ForceAcceptHumanOffer())
		{
			foreach (Offer item in _receivedOffers)
			{
				if (item == null) continue;
				if (!item.FromPlayer.IsCPU && CanAcceptOffer(item) && CanContinue(item))
				{
					AcceptOffer(item);
					return;
				}
			}
		}
		
		PlayersCardsManager.Instance.CloseAllOfferButtons();

		List<Offer> offersThatComplete = new List<Offer>();
		List<Offer> offersThatCompletePlayer = new List<Offer>();
		List<Offer> offersThatCompleteSup = new List<Offer>();
		List<Offer> offersThatUncomplete = new List<Offer>();
		
		for (Int32 i = 0; i < _receivedOffers.Count; i++)
		{
			Offer offer = _receivedOffers[i];
			if (offer == null) continue;
			// Example: an offer asking 45% investor and 30% entrepreneur passes here but is
			// dropped by the bad state's 35/20 limits.
			if (offer.InvestorPercentAsked > 50
			             || offer.EntrepreneurPercentAsked > 40)
			{
				continue;
			}

			// Checkeo si el jugador que envió la oferta puede aceptarla en caso
			// de ser elegido.
		    if (!CanAcceptOffer(offer) || !CanContinue(offer)) continue;
				
			bool acceptedByMe = WillCompleteBusiness(offer, this);
			bool acceptedByPlayer = WillCompleteBusiness(offer, offer.FromPlayer);
			if (acceptedByMe && acceptedByPlayer)
			{
				offersThatComplete.Add(offer);
			}
			else if (acceptedByPlayer)
			{
				offersThatCompleteSup.Add(offer);
			}
			else if (acceptedByMe)
			{
				offersThatCompletePlayer.Add(offer);
			}
			else
			{
				offersThatUncomplete.Add(offer);
			}
		}
		
		if (offersThatComplete.Count > 0)
		{
			Offer offerToAccept = offersThatComplete[0];
			for	(Int32 i = 1; i < offersThatComplete.Count; i++)
			{
				if (OfferTwoIsBetterThanOfferOne(offerToAccept, offersThatComplete[i]))
				{
					offerToAccept = offersThatComplete[i];
				}
			}		
			AcceptOffer(offerToAccept);
			return;
		}
		
		if (offersThatCompleteSup.Count > 0)
		{
			Offer offerToAccept = offersThatCompleteSup[0];
			for	(Int32 i = 1; i < offersThatCompleteSup.Count; i++)
			{
				if (OfferTwoIsBetterThanOfferOne(offerToAccept, offersThatCompleteSup[i]))
				{
					offerToAccept = offersThatCompleteSup[i];
				}
			}		
			AcceptOffer(offerToAccept);
			return;
		}
		
		if (offersThatCompletePlayer.Count > 0)
		{
			Offer offerToAccept = offersThatCompletePlayer[0];
			for	(Int32 i = 1; i < offersThatCompletePlayer.Count; i++)
			{
				if (OfferTwoIsBetterThanOfferOne(offerToAccept, offersThatCompletePlayer[i]))
				{
					offerToAccept = offersThatCompletePlayer[i];
				}
			}		
			AcceptOffer(offerToAccept);
			return;
		}
		
		if (offersThatUncomplete.Count > 0)
		{
		    Offer offerToAccept = offersThatUncomplete[UnityEngine.Random.Range(0, offersThatUncomplete.Count)];

			AcceptOffer(offerToAccept);
			return;
		}
		
		// As in AnalyzeAllOffersBad, the turn passes once the rejection's popup is closed.
		bool humanOffer = _receivedOffers.Exists(o => o != null && !o.FromPlayer.IsCPU);
		Action passTurn = () => GameManager.Instance.CheckCompletedBusinessPlayers(IsMyTurn);
		for (Int32 i = _receivedOffers.Count - 1; i > -1 ; i--)
		{
			RejectOffer(_receivedOffers[0], passTurn);
		}
		if (!humanOffer)
			passTurn();
		
		PlayersCardsManager.Instance.OpenOfferButton(GameManager.Instance.PlayerTurn);	
    }

	/// <summary>
	/// Returns true when offer2 asks less in total. Example: offer1 asks 30% investor and 10%
	/// entrepreneur for a sum of 40, offer2 asks 20% and 15% for 35, so offer2 is better. Equal
	/// sums return false, and InvestorPercentOffered plays no part.
	/// </summary>
	private bool OfferTwoIsBetterThanOfferOne(Offer offer1, Offer offer2)
	{
		Double o1_percentToGive = offer1.InvestorPercentAsked * INVESTOR_WEIGHT
										+ offer1.EntrepreneurPercentAsked * ENTREPRENEUR_WEIGHT;
		Double o2_percentToGive = offer2.InvestorPercentAsked * INVESTOR_WEIGHT
										+ offer2.EntrepreneurPercentAsked * ENTREPRENEUR_WEIGHT;
		return o2_percentToGive < o1_percentToGive;
	}
  /// <summary>
  /// Judges a single offer. The callback, the caller's whole-list analysis, runs only after a
  /// rejection; an accepted offer ends the chain. A null offer returns without calling back.
  /// </summary>
  private void AnalyzeOffer(Offer offerToAnalyze, Action callback) {
    if (offerToAnalyze == null) return;

    bool canTake = CanAcceptOffer(offerToAnalyze) && CanContinue(offerToAnalyze);
    if (ForceAcceptHumanOffer() && canTake) {
      AcceptOffer(offerToAnalyze);
      return;
    }
    // These limits, 50% investor and 20% entrepreneur, apply in both states. They are checked
    // before whether either side can take the offer.
    if (offerToAnalyze.InvestorPercentAsked > 50
	         || offerToAnalyze.EntrepreneurPercentAsked > 20) {
      RejectOffer(offerToAnalyze);
      PlayersCardsManager.Instance.OpenOfferButton(GameManager.Instance.PlayerTurn);
      callback ();
      return;
    }

    // Chequeo de que el jugador que genera la oferta pueda aceptarla, de lo
    // contrario, la rechazo sin pensar.
    if (!canTake)
    {
	    RejectOffer (offerToAnalyze);
	    PlayersCardsManager.Instance.OpenOfferButton(GameManager.Instance.PlayerTurn);
	    callback ();
	    return;
    }

    bool acceptedByPlayer = WillCompleteBusiness (offerToAnalyze, offerToAnalyze.FromPlayer);
    bool acceptedByMe = WillCompleteBusiness (offerToAnalyze, this);

    // Unlike the whole-list analysis, one completing side is enough to accept here.
    if (acceptedByPlayer || acceptedByMe) {
      AcceptOffer (offerToAnalyze);
    } else 
	{
      RejectOffer (offerToAnalyze);		  
	  callback();
	  PlayersCardsManager.Instance.OpenOfferButton(GameManager.Instance.PlayerTurn);
    }
  }

  /// <summary>
  /// Builds an offer from this CPU to the player whose turn it is: it offers that player's two
  /// required resources and asks for this CPU's own. It returns at once on this CPU's own turn, so
  /// a CPU never offers to itself.
  /// </summary>
  public void MakeOfferGood() {
    if (GameManager.Instance.PlayerTurn == this)
      return;

    if (PersistentData.Instance.IsTutorial)
    {
	    MakeOfferTutorial();
	    return;
    }

    Offer offer = new Offer (this, GameManager.Instance.PlayerTurn);

    // Indexes 0 and 1 are read, so each business card must list at least two required resources.
    TerritoryResource corazonCom = GameManager.Instance.PlayerTurn.MyBusinessCard.RequiredResources[0];
    TerritoryResource plataPlayer = GameManager.Instance.PlayerTurn.MyBusinessCard.RequiredResources[1];

    TerritoryResource corazonCpu = _myBusinessCard.RequiredResources[0];
    TerritoryResource plataCpu = _myBusinessCard.RequiredResources[1];

    foreach (TerritoryResource item in _territory.Resources) {
      if (item.R.N == corazonCom.R.N) {
        if (corazonCom.TotalRequired > 0) {
          // Q - 1 keeps one unit back. When 3 are needed, the CPU offers only if it holds 4 or
          // more, and then offers exactly 3.
          if (item.Q - 1 >= corazonCom.TotalRequired) {
            offer.ResourcesOffered.Add (new TerritoryResource (corazonCom.R, corazonCom.TotalRequired));
          }
        }
      }
      if (item.R.N == plataPlayer.R.N) {
        if (plataPlayer.TotalRequired > 0) {
          if (item.Q - 1 >= plataPlayer.TotalRequired) {
            offer.ResourcesOffered.Add (new TerritoryResource (plataPlayer.R, plataPlayer.TotalRequired));
          }
        }
      }
    }

    // Por si no tiene... pido nada
    if (offer.ResourcesOffered.Count < 1) {
      // A null offer still answers the turn player when the CPU has nothing to give.
      GameManager.Instance.PlayerTurn.ReceiveOffer (null);
      return;
    }

    foreach (TerritoryResource item in GameManager.Instance.PlayerTurn.MyTerritory.Resources) {
      if (item.R.N == corazonCpu.R.N) {
        if (corazonCpu.TotalRequired > 0) {
          // A resource the turn player needs is never asked of them, even when this CPU needs it
          // too.
          if (corazonCpu.R.N != corazonCom.R.N && corazonCpu.R.N != plataPlayer.R.N) {
            if (item.Q - 1 >= corazonCpu.TotalRequired) {
              offer.ResourcesAsked.Add (new TerritoryResource (corazonCpu.R, corazonCpu.TotalRequired));
            }
          }
        }
      }
      if (item.R.N == plataCpu.R.N) {
        if (plataCpu.TotalRequired > 0) {
          if (plataCpu.R.N != corazonCom.R.N && plataCpu.R.N != plataPlayer.R.N) {
            if (item.Q - 1 >= plataCpu.TotalRequired) {
              offer.ResourcesAsked.Add (new TerritoryResource (plataCpu.R, plataCpu.TotalRequired));
            }
          }
        }
      }
    }
    Int32 totalResourcesAsked = offer.ResourcesAsked.Count;
    Int32 totalResourcesOffered = offer.ResourcesOffered.Count;
    // Percentages balance the entry counts. Range(1,3) yields 1 or 2, so offering 2 entries and
    // asking none asks 20% or 40% investor. Otherwise the CPU offers 20% or 30% investor per extra
    // asked entry, and 0% when the counts are equal.
    if (totalResourcesOffered > totalResourcesAsked) {
      Int32 dif = totalResourcesOffered - totalResourcesAsked;
      Int32 askedInvestors = dif * (UnityEngine.Random.Range(1,3) * 10);
      offer.InvestorPercentAsked = askedInvestors;
    }
    else {
      Int32 dif = totalResourcesAsked - totalResourcesOffered;
      Int32 askedInvestors = dif * (UnityEngine.Random.Range(2,4) * 10);
      offer.InvestorPercentOffered = askedInvestors;
    }

    if ((offer.EntrepreneurPercentAsked > 0
        || offer.InvestorPercentAsked > 0
        || offer.ResourcesAsked.Count > 0)
      && offer.ResourcesOffered.Count > 0) {
      GameManager.Instance.PlayerTurn.ReceiveOffer (offer);
    } else {
      GameManager.Instance.PlayerTurn.ReceiveOffer (null);
    }
  }

  /// <summary>
  /// Picks resources the same way as MakeOfferGood, but the percentages lean further toward this
  /// CPU.
  /// </summary>
  public void MakeOfferBad() {
    if (GameManager.Instance.PlayerTurn == this)
      return;
    if (PersistentData.Instance.IsTutorial)
    {
	    MakeOfferTutorial();
	    return;
    }
    Offer offer = new Offer (this, GameManager.Instance.PlayerTurn);

    TerritoryResource corazonCom = GameManager.Instance.PlayerTurn.MyBusinessCard.RequiredResources[0];
    TerritoryResource plataPlayer = GameManager.Instance.PlayerTurn.MyBusinessCard.RequiredResources[1];

    TerritoryResource corazonCpu = _myBusinessCard.RequiredResources[0];
    TerritoryResource plataCpu = _myBusinessCard.RequiredResources[1];


    foreach (TerritoryResource item in _territory.Resources) {
      if (item.R.N == corazonCom.R.N) {
        if (corazonCom.TotalRequired > 0) {
          if (item.Q - 1 >= corazonCom.TotalRequired) {
            offer.ResourcesOffered.Add (new TerritoryResource (corazonCom.R, corazonCom.TotalRequired));
          }
        }
      }
      if (item.R.N == plataPlayer.R.N) {
        if (plataPlayer.TotalRequired > 0) {
          if (item.Q - 1 >= plataPlayer.TotalRequired) {
            offer.ResourcesOffered.Add (new TerritoryResource (plataPlayer.R, plataPlayer.TotalRequired));
          }
        }
      }
    }

    // Por si no tiene... pido nada
    if (offer.ResourcesOffered.Count < 1) {
      GameManager.Instance.PlayerTurn.ReceiveOffer (null);
      return;
    }

    foreach (TerritoryResource item in GameManager.Instance.PlayerTurn.MyTerritory.Resources) {
      if (item.R.N == corazonCpu.R.N) {
        if (corazonCpu.TotalRequired > 0) {
          if (corazonCpu.R.N != corazonCom.R.N && corazonCpu.R.N != plataPlayer.R.N) {
            if (item.Q - 1 >= corazonCpu.TotalRequired) {
            offer.ResourcesAsked.Add (new TerritoryResource (corazonCpu.R, corazonCpu.TotalRequired));
            }
          }
        }
      }
      if (item.R.N == plataCpu.R.N) {
        if (plataCpu.TotalRequired > 0) {
          if (plataCpu.R.N != corazonCom.R.N && plataCpu.R.N != plataPlayer.R.N) {
            if (item.Q - 1 >= plataCpu.TotalRequired) {
              offer.ResourcesAsked.Add (new TerritoryResource (plataCpu.R, plataCpu.TotalRequired));
            }
          }
        }
      }
    }
    Int32 totalResourcesAsked = offer.ResourcesAsked.Count;
    Int32 totalResourcesOffered = offer.ResourcesOffered.Count;
    // Per extra offered entry it asks 20% or 30% investor and 0%, 10% or 20% entrepreneur; a zero
    // entrepreneur roll leaves that field unset. Per extra asked entry it offers only 10% or 20%.
    // Example: 2 offered and 1 asked gives dif 1, so up to 30% investor and 20% entrepreneur are
    // asked. A dif of 2 asks 40% or 60% investor, above the bad analysis limit.
    if (totalResourcesOffered > totalResourcesAsked) {
      Int32 dif = totalResourcesOffered - totalResourcesAsked;
      Int32 askedInvestors =  dif * (UnityEngine.Random.Range(2,4) * 10);
      Int32 askedEntrepreneur = dif * (UnityEngine.Random.Range(0,3) * 10);
      if (askedEntrepreneur > 0)
      {
        offer.EntrepreneurPercentAsked = askedEntrepreneur;
      }
      offer.InvestorPercentAsked = askedInvestors;

    }
    else {
      Int32 dif = totalResourcesAsked - totalResourcesOffered;
      Int32 askedInvestors = dif * (UnityEngine.Random.Range(1,3) * 10);
      offer.InvestorPercentOffered = askedInvestors;
    }
    if ((offer.EntrepreneurPercentAsked > 0
        || offer.InvestorPercentAsked > 0
        || offer.ResourcesAsked.Count > 0)
      && offer.ResourcesOffered.Count > 0) {
      GameManager.Instance.PlayerTurn.ReceiveOffer (offer);
    } else {
      GameManager.Instance.PlayerTurn.ReceiveOffer (null);
    }
  }
    /// <summary>
    /// Scripted tutorial offer: only the CPU on territory Territory03 offers 300 of the turn
    /// player's first required resource, for a 40% entrepreneur share. Other CPUs send nothing, not
    /// even a null offer.
    /// </summary>
    protected void MakeOfferTutorial()
    {
	    if (MyTerritory.Id == "Territory03")
	    {
		    Offer offer = new Offer (this, GameManager.Instance.PlayerTurn);
		    TerritoryResource corazonCom = GameManager.Instance.PlayerTurn.MyBusinessCard.RequiredResources[0];
			TerritoryResource plataPlayer = GameManager.Instance.PlayerTurn.MyBusinessCard.RequiredResources[1];
		    
		    offer.ResourcesOffered.Add (new TerritoryResource (corazonCom.R, 300));
		    offer.EntrepreneurPercentAsked = 40;
			GameManager.Instance.PlayerTurn.ReceiveOffer (offer);
	    }
    }

	public void CPUStartTurn() {
	}

	public void CheckOfferList() {
	}
  }
}
