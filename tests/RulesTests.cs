/*
 * Checks the FreeCell authority's rules on the card model alone, without the host: the seeded
 * deal, which cards may be picked up, and which moves each kind of pile accepts. Put builds each
 * position by moving cards with CardOp, which does not ask the authority. Allowed then asks the
 * authority about a move without performing it. Put and Find are also used by GameplayTests.
 */
using System.Linq;
using Torrarex.CardLogic;
using Torrarex.Solitaire;
using Xunit;

// The engine's display, clock, tweens and the console are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FreeCell.Tests
{
	public class RulesTests
	{
		// Puts the cards, in turn, on top of the pile, leaving the others where they were.
		internal static void Put(Supply supply, string pileName, params string[] cards)
		{
			// Stock serves as a scratch pile that each card passes through.
			Pile stock = supply.GetPile("Stock");

			foreach (string name in cards)
			{
				Card card = Find(supply, name);
				Pile from = card.Pile;
				// For example, if Tableau0 holds X, KS, Y, Z from bottom to top, KS is third from
				// the end, so above is 2.
				int above = from.GetCardPosFromEnd(card) - 1;
				// Stock gets KS, Y, Z with KS lowest, because Move keeps the cards' order.
				new CardOp(from, stock, above + 1).Perform();
				// Y and Z go back, which leaves X, Y, Z on Tableau0 in their old order and KS on
				// top of Stock.
				new CardOp(stock, from, above).Perform();
				// KS goes on top of the target pile, so putting a card onto its own pile just
				// brings it to the top. An unknown name gives null from Find and fails at
				// card.Pile.
				new CardOp(stock, supply.GetPile(pileName), 1).Perform();
			}
		}

		private static IGameAuthority NewAuthority()
		{
			// Each call gives a fresh authority, and no deal is run here; the cards stay where the
			// authority placed them until Put moves them.
			return new FreeCellWindowsTemplate().CreateAuthority();
		}

		private static bool Allowed(IGameAuthority authority, string from, string to, int count)
		{
			var action = new CardAction(authority.CardSupply);
			action.Parse("move", from, to, count.ToString());
			// IsAllowed needs a parsed op and, because EnforceGameRules starts true, the
			// authority's approval; nothing is moved.
			return action.IsAllowed();
		}

		internal static Card Find(Supply supply, string name)
		{
			// Matches by Card.ToString, such as "AC" or "10D", and gives null if no card matches.
			return supply.GetCardList().Find(c => c.ToString() == name);
		}

		private static string Deal(int? seed, out int? keptSeed)
		{
			IGameAuthority authority = NewAuthority();
			// A null seed leaves the choice to the authority, and the test then reads the chosen
			// seed back from DeckSeed.
			authority.CardSupply.DeckSeed = seed;
			authority.Deal().Ops.ForEach(op => op.Perform());
			keptSeed = authority.CardSupply.DeckSeed;
			// Lists Tableau0 to Tableau7, each from the top card down, so two deals match only if
			// every card lands in the same place.
			return string.Join(" ", Enumerable.Range(0, 8).Select(i => authority.CardSupply.GetPile("Tableau" + i))
				.SelectMany(pile => Enumerable.Range(1, pile.Count).Select(pile.NthFromTop)));
		}

		[Fact]
		public void DealShufflesAllCardsBySeed()
		{
			string deal = Deal(7, out _);

			// 52 distinct names show that the deal puts each card on the tableau once.
			Assert.Equal(52, deal.Split(' ').Distinct().Count());
			Assert.Equal(deal, Deal(7, out _));
			Assert.NotEqual(deal, Deal(8, out _));
			// The seed kept after a random deal must reproduce that deal.
			Assert.Equal(Deal(null, out int? randomSeed), Deal(randomSeed, out _));
		}

		[Fact]
		public void OnlyRunsOnTableauAndFreePilesArePickedUp()
		{
			IGameAuthority authority = NewAuthority();
			Put(authority.CardSupply, "Tableau0", "9S", "8H", "7C");
			Put(authority.CardSupply, "Tableau1", "9D", "7S");
			Put(authority.CardSupply, "Foundation0", "AC");

			// 8H with 7C on it is a descending run of alternating colour. 9D lies under 7S, which
			// is not one lower. AC on its foundation may not be picked up.
			Assert.True(authority.CanPickupCard(Find(authority.CardSupply, "8H")));
			Assert.False(authority.CanPickupCard(Find(authority.CardSupply, "9D")));
			Assert.False(authority.CanPickupCard(Find(authority.CardSupply, "AC")));
		}

		[Fact]
		public void FoundationTakesItsOwnSuitFromTheAce()
		{
			IGameAuthority authority = NewAuthority();
			Put(authority.CardSupply, "Tableau0", "2C");
			Put(authority.CardSupply, "Tableau1", "AC");

			// 2C cannot start a foundation, and AC cannot go on Foundation1, the hearts pile.
			Assert.False(Allowed(authority, "Tableau0", "Foundation0", 1));
			Assert.False(Allowed(authority, "Tableau1", "Foundation1", 1));
			Assert.True(Allowed(authority, "Tableau1", "Foundation0", 1));
			Put(authority.CardSupply, "Foundation0", "AC");
			// With AC home, 2C may follow it on Foundation0.
			Assert.True(Allowed(authority, "Tableau0", "Foundation0", 1));
		}

		[Fact]
		public void FreePileTakesOneCardWhenEmpty()
		{
			IGameAuthority authority = NewAuthority();
			Put(authority.CardSupply, "Tableau0", "7H", "6C");
			Put(authority.CardSupply, "Free1", "5D");

			// The top of Tableau0 is 6C. Two cards may not go onto the empty Free0, and Free1
			// already holds 5D.
			Assert.False(Allowed(authority, "Tableau0", "Free0", 2));
			Assert.False(Allowed(authority, "Tableau0", "Free1", 1));
			Assert.True(Allowed(authority, "Tableau0", "Free0", 1));
		}

		[Fact]
		public void TableauTakesOneLowerOfTheOtherColourWithinTheMoveLimit()
		{
			IGameAuthority authority = NewAuthority();
			Supply supply = authority.CardSupply;
			Put(supply, "Tableau0", "10D", "9C", "8H");
			Put(supply, "Tableau2", "9S");
			Put(supply, "Tableau3", "9H");
			Put(supply, "Tableau4", "10H");

			// The top of Tableau0 is 8H: 9S takes it, 9H is the same colour, and 10H is not one
			// higher.
			Assert.True(Allowed(authority, "Tableau0", "Tableau2", 1));
			Assert.False(Allowed(authority, "Tableau0", "Tableau3", 1));
			Assert.False(Allowed(authority, "Tableau0", "Tableau4", 1));

			// Free piles and the other tableau piles all full: one card at a time onto the empty Tableau1.
			Put(supply, "Free0", "AS");
			Put(supply, "Free1", "AH");
			Put(supply, "Free2", "AD");
			Put(supply, "Free3", "AC");
			Put(supply, "Tableau5", "KS");
			Put(supply, "Tableau6", "KH");
			Put(supply, "Tableau7", "KD");
			Assert.True(Allowed(authority, "Tableau0", "Tableau1", 1));
			Assert.False(Allowed(authority, "Tableau0", "Tableau1", 2));

			// Moving AS from Free0 to Root frees one free pile, after which two cards may move.
			Put(supply, "Root", "AS");
			Assert.True(Allowed(authority, "Tableau0", "Tableau1", 2));
			Assert.False(Allowed(authority, "Tableau0", "Tableau1", 3));

			// Moving KD off Tableau7 empties a second tableau pile besides the target, after which
			// three cards may move.
			Put(supply, "Root", "KD");
			Assert.True(Allowed(authority, "Tableau0", "Tableau1", 3));
		}
	}
}
