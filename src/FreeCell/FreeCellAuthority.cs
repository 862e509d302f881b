/*
 * Holds the FreeCell rules. Setup creates CardSupply with the Root and Stock piles, four Free,
 * four Foundation and eight Tableau piles, and one card per suit and value in Root, so Setup must
 * run before Deal. Deal returns one action that moves Root through Stock onto the tableau.
 * IsActionAllowed checks every op of a player's action, using CanPickupCard on the moved run and
 * Accepts on its target. TriggerTip forwards tips to TipTriggered subscribers.
 */
using System;
using Torrarex.CardLogic;

namespace Torrarex.Solitaire.FreeCell
{
	public class FreeCellAuthority : IGameAuthority
	{
		// Foundation0 to Foundation3, as the input interpreter sends the aces.
		private static readonly CardSuit[] FoundationSuits = {CardSuit.CLUBS, CardSuit.HEARTS, CardSuit.SPADES, CardSuit.DIAMONDS};

		public event EventHandler<TipEventArgs> TipTriggered;

		public FreeCellAuthority(bool isChallenge = false)
		{
			IsChallenge = isChallenge;
		}

		public bool IsChallenge { get; }
		public Supply CardSupply { get; private set; }

		public void Setup()
		{
			CardSupply = new Supply(this);
			Pile root = CardSupply.AddPile("Root");
			CardSupply.AddPile("Stock");

			foreach (string type in new[] {"Free", "Foundation"})
			{
				for (int i = 0; i < 4; i++)
				{
					CardSupply.AddPile(type + i);
				}
			}

			for (int i = 0; i < 8; i++)
			{
				CardSupply.AddPile("Tableau" + i);
			}

			foreach (CardSuit suit in Enum.GetValues<CardSuit>())
			{
				foreach (CardValue value in Enum.GetValues<CardValue>())
				{
					new Card(suit, value, root);
				}
			}
		}

		// Shuffles Root by the deck seed, a new one when none is set, and deals it out through the Stock.
		public CardAction Deal()
		{
			// A seed set beforehand is kept; otherwise a random one is stored, so the shuffle can
			// be repeated from it.
			CardSupply.DeckSeed ??= new Random().Next();
			Pile root = CardSupply.GetPile("Root");
			Pile stock = CardSupply.GetPile("Stock");
			root.Shuffle(new Random(CardSupply.DeckSeed.Value));
			CardSupply.StartClock();

			var deal = new CardAction(CardSupply);
			// All of Root moves to Stock first. Then Tableau0 to Tableau3 take 7 cards each and
			// Tableau4 to Tableau7 take 6 each, so 4 x 7 + 4 x 6 = 52.
			deal.Ops.Add(new CardOp(root, stock, root.Count));

			for (int i = 0; i < 8; i++)
			{
				deal.Ops.Add(new CardOp(stock, CardSupply.GetPile("Tableau" + i), i < 4 ? 7 : 6));
			}

			return deal;
		}

		public bool CanPickupCard(Card card)
		{
			Pile pile = card.Pile;

			if (pile.Type != "Tableau" && pile.Type != "Free")
			{
				return false;
			}

			// Walks from the picked card toward the top, checking each card against the one
			// beneath it. A card three from the top checks the pairs (3, 2) and (2, 1), and a top
			// card checks none.
			for (int n = pile.GetCardPosFromEnd(card); n > 1; n--)
			{
				if (!Follows(pile.NthFromTop(n), pile.NthFromTop(n - 1)))
				{
					return false;
				}
			}

			return true;
		}

		public bool IsActionAllowed(CardAction action)
		{
			foreach (CardOp op in action.Ops)
			{
				Pile from = op.GetPile(CardOp.eMoveParams.FROM_PILE);
				Pile to = op.GetPile(CardOp.eMoveParams.TO_PILE);
				int count = op.GetNumber(CardOp.eMoveParams.NUM_CARDS);
				// NthFromTop(count) is the lowest card of the moved run, and a null result rejects
				// the action.
				Card card = from.NthFromTop(count);

				if (card == null || !CanPickupCard(card) || !Accepts(to, card, count))
				{
					return false;
				}
			}

			return true;
		}

		public bool IsGameWon
		{
			get
			{
				int onFoundations = 0;

				for (int i = 0; i < 4; i++)
				{
					onFoundations += CardSupply.GetPile("Foundation" + i).Count;
				}

				// The game is won only when all 52 cards sit on the foundations.
				return onFoundations == 52;
			}
		}

		public void TriggerTip(TipEventArgs args)
		{
			TipTriggered?.Invoke(this, args);
		}

		private bool Accepts(Pile to, Card card, int count)
		{
			switch (to.Type)
			{
				case "Foundation":
					int suit = Array.IndexOf(FoundationSuits, card.Suit);
					// The suit's index in FoundationSuits names the only foundation it may go to,
					// and an empty pile takes value 1. For example, a heart with value 2 goes only
					// onto Foundation1 when its top has value 1.
					return count == 1 && to.Name == "Foundation" + suit && card.ValueNum == (to.Empty ? 1 : to.Top.ValueNum + 1);

				case "Free":
					return count == 1 && to.Empty;

				case "Tableau":
					// A run fits on an empty pile or on one whose top card it follows, and only up
					// to MaxMovable cards.
					return (to.Empty || Follows(to.Top, card)) && count <= MaxMovable(to);

				default:
					return false;
			}
		}

		// A card follows another when it is one lower and of the other colour.
		private static bool Follows(Card under, Card card)
		{
			return card.ValueNum == under.ValueNum - 1 && IsRed(card) != IsRed(under);
		}

		private static bool IsRed(Card card)
		{
			return card.Suit == CardSuit.HEARTS || card.Suit == CardSuit.DIAMONDS;
		}

		// As many cards as the empty free piles and empty tableau piles, the target aside, let through one by one.
		private int MaxMovable(Pile to)
		{
			int emptyFree = 0;
			int emptyTableau = 0;

			foreach (Pile pile in CardSupply.GetPileList())
			{
				if (pile.Empty && pile.Type == "Free")
				{
					emptyFree++;
				}
				else if (pile.Empty && pile.Type == "Tableau" && pile != to)
				{
					emptyTableau++;
				}
			}

			// The target is left out because the run lands on it. With 2 empty free piles and 1
			// other empty tableau pile, (2 + 1) << 1 = 6 cards.
			return (emptyFree + 1) << emptyTableau;
		}
	}
}
