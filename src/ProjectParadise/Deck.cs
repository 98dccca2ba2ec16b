/*
 * Holds a master card list and a shuffled draw pile, with two ways to draw from it. Offline draws
 * take BaseCard objects from _shuffledDeck. Online draws take string ids from cid, calling Load
 * before reading and Save after changing, so the pile can be stored and restored elsewhere.
 * Shuffle rebuilds both piles from _deck, and each draw reshuffles when its pile is empty.
 * Business draws choose by a difficulty tier derived from player level, challenge draws choose by
 * duration, and GetCard turns an online id back into a card from _deck.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectParadise
{
    public class Deck : ScriptableObject
    {
        [SerializeField]
        private List<BaseCard> _deck;
        [SerializeField]
        private List<BaseCard> _shuffledDeck;
        /// <summary>
        /// Ids of the shuffled cards in draw order. Online draws remove from this list instead of
        /// from _shuffledDeck.
        /// </summary>
        private List<string> cid;

        /// <summary>
        /// Save runs after Shuffle and after each online draw removes an id. Load runs at the start
        /// of each online draw, before cid is read.
        /// </summary>
        public UnityAction Save { get; set; }
        public UnityAction Load { get; set; }

        public List<string> Cid { get { return cid; } set { cid = value; } }

        /// <summary>
        /// Empties only _deck. Piles built by an earlier Shuffle keep their cards until the next
        /// Shuffle.
        /// </summary>
        public void ClearCardsList()
        {
            _deck.Clear();
        }

        public void AddCard(BaseCard card)
        {

            _deck.Add(card);
        }

        /// <summary>
        /// Copies _deck so shuffling leaves the master list intact. It then records the ids in
        /// shuffled order, so cid and _shuffledDeck start out in the same order.
        /// </summary>
        public void Shuffle()
        {
            _shuffledDeck = new List<BaseCard>(_deck);
            _shuffledDeck = Utils.ShuffleList(_shuffledDeck);
            cid = new List<string>();
            foreach (var item in _shuffledDeck)
            {
                cid.Add(item.Id);
            }

            if (Save != null)
                Save();
        }

        /// <summary>
        /// Finds a card in the shuffled pile by id, compared as text, without removing it. It
        /// returns null when no card matches.
        /// </summary>
        public BaseCard DrawCard(int id)
        {
            if (_shuffledDeck.Count < 1)
                Shuffle();

            foreach (var item in _shuffledDeck)
            {
                if (item.Id == id.ToString())
                {
                    return item;
                }
            }

            return null;
        }

        public BaseCard DrawCard()
        {
            if (_shuffledDeck.Count < 1)
                Shuffle();

            // Takes the top card off the pile.
            BaseCard card = _shuffledDeck[0];
            _shuffledDeck.RemoveAt(0);

            return card;
        }

        public BusinessCard DrawBusinessCard(int level)
        {
            if (_shuffledDeck.Count < 1)
                Shuffle();

            // This works only when the top of the pile is a business card. Otherwise null is
            // returned and nothing is removed.
            if (!(_shuffledDeck[0] is BusinessCard))
                return null;

            // Level tiers are: below 5 Easy, 5 to 7 Medium, 8 to 10 Hard, 11 to 12 VeryHard. Level
            // 13 or more takes the top card regardless of difficulty. For example, level 6 gives
            // Medium.
            CardDificulty dificulty = CardDificulty.Easy;
            if(level < 5)
            {
                dificulty = CardDificulty.Easy;
            }else if(level >= 5 && level < 8)
            {
                dificulty = CardDificulty.Medium;
            }else if (level >= 8 && level < 11)
            {
                dificulty = CardDificulty.Hard;
            }
            else if (level >= 11 && level < 13)
            {
                dificulty = CardDificulty.VeryHard;
            }
            else
            {
                //level extreme, so get the first
                return DrawCard() as BusinessCard;
            }

            int position = -1;

            // Scans from the top through the leading run of business cards and stops at the first
            // non-business card, so only that run is considered. The first card whose Dificulty
            // value is at most the tier is taken, so at level 6 an Easy card lying above a Medium
            // one is drawn first.
            for (int i = 0; i < _shuffledDeck.Count; i++)
            {
                if(!(_shuffledDeck[i] is BusinessCard))
                {
                    break;
                }

                if((_shuffledDeck[i] as BusinessCard).Dificulty <= dificulty)
                {
                    position = i;
                    break;
                }
            }

            // With no candidate, the pile is left unchanged and null is returned.
            if (position < 0)
            {
                return null;
            }

            BusinessCard card = _shuffledDeck[position] as BusinessCard; ;
            _shuffledDeck.RemoveAt(position);

            return card;
        }

        //-----Online functions------

        public BaseCard GetCard(string id)
        {
            foreach (var item in _deck)
            {
                if(item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same tier rules as DrawBusinessCard, but works on the id list. Load runs first
        /// so cid reflects the stored pile before it is read.
        /// </summary>
        public string DrawBusinessCardOnline(int level)
        {
            if (Load != null)
                Load();

            if (cid.Count < 1)
                Shuffle();

            if (!(GetCard(cid[0]) is BusinessCard))
                return null;

            CardDificulty dificulty = CardDificulty.Easy;
            if (level < 5)
            {
                dificulty = CardDificulty.Easy;
            }
            else if (level >= 5 && level < 8)
            {
                dificulty = CardDificulty.Medium;
            }
            else if (level >= 8 && level < 11)
            {
                dificulty = CardDificulty.Hard;
            }
            else if (level >= 11 && level < 13)
            {
                dificulty = CardDificulty.VeryHard;
            }
            else
            {
                //level extreme, so get the first
                return DrawCardOnline();
            }

            int position = -1;

            // Unlike the offline scan, ids that are not business cards are skipped rather than
            // ending the search. A fitting card anywhere in the pile can therefore be drawn.
            for (int i = 0; i < cid.Count; i++)
            {
                BusinessCard card = GetCard(cid[i]) as BusinessCard;
                if (card == null)
                {
                    continue;
                }

                if (card.Dificulty <= dificulty)
                {
                    position = i;
                    break;
                }
            }

            if (position < 0)
            {
                return null;
            }

            // Save runs only when an id is actually removed. Returning null leaves cid and the
            // stored pile untouched.
            string card2 = cid[position];
            cid.RemoveAt(position);

            if (Save != null)
                Save();

            return card2;
        }

        /// <summary>
        /// Removes and returns the top id, with Load and Save around the change.
        /// </summary>
        public string DrawCardOnline()
        {
            if (Load != null)
                Load();

            if (cid.Count < 1)
                Shuffle();

            string card = cid[0];
            cid.RemoveAt(0);

            if (Save != null)
                Save();

            return card;
        }

        /// <summary>
        /// Returns null when the top is not a challenge card. Otherwise it takes the first card in
        /// the leading run of challenge cards whose Duration value is at most the given one.
        /// </summary>
        public ChallengeCard DrawChallengeCard(GameTypeObject.GameType duration)
        {
            if (_shuffledDeck.Count < 1)
                Shuffle();

            if (!(_shuffledDeck[0] is ChallengeCard))
                return null;
            
            int position = -1;

            for(int i = 0; i < _shuffledDeck.Count; i++)
            {
                if (!(_shuffledDeck[i] is ChallengeCard))
                    break;

                if ((_shuffledDeck[i] as ChallengeCard).Duration <= duration)
                {
                    position = i;
                    break;
                }
            }

            // If no card in the run fits, the top card is drawn instead; it was checked above to
            // be a challenge card.
            if (position < 0)
            {
                return DrawCard() as ChallengeCard;
            }

            ChallengeCard card = _shuffledDeck[position] as ChallengeCard;
            _shuffledDeck.RemoveAt(position);
            
            return card;
        }

        /// <summary>
        /// This is the online form of DrawChallengeCard. It skips non-challenge ids while scanning
        /// the whole list.
        /// </summary>
        public string DrawChallengeCardOnline(GameTypeObject.GameType duration)
        {
            if (Load != null)
                Load();

            if (cid.Count < 1)
                Shuffle();

            if (!(GetCard(cid[0]) is ChallengeCard))
                return null;

            int position = -1;

            for (int i = 0; i < cid.Count; i++)
            {
                ChallengeCard c = GetCard(cid[i]) as ChallengeCard;
                if (c == null)
                {
                    continue;
                }

                if (c.Duration <= duration)
                {
                    position = i;
                    break;
                }
            }

            // With no fit, DrawCardOnline removes the top id, which was checked above to be a
            // challenge card. That call runs Load and Save again.
            if (position < 0)
            {
                return DrawCardOnline();
            }

            string card = cid[position];
            cid.RemoveAt(position);
            
            if (Save != null)
                Save();

            Debug.LogWarning("Get Challenge: " + duration.ToString() + " Returned: " + card);

            return card;
        }
    }
}
