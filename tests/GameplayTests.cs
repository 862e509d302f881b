/*
 * Plays FreeCell through the console host's Run commands and checks the result in three places:
 * the supply's piles, the views that the host keeps, and the text written to the console, where
 * the stubs put sounds and the win animation. Start sends the console into a fresh writer and
 * resets the shared display size before the host is built, so each test reads only its own output.
 * Cards are set up with Put and Find from RulesTests. Animations are driven by hand through
 * Tween.Update.
 */
using System;
using System.IO;
using System.Linq;
using Torrarex.CardLogic;
using Torrarex.CardUI;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Tween;
using Torrarex.Solitaire;
using Xunit;
using static FreeCell.Tests.RulesTests;

namespace FreeCell.Tests
{
	// The game as a player plays it, through the console host.
	public class GameplayTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test starts with an empty writer.
		/// </summary>
		private readonly StringWriter _output = new StringWriter();

		private ConsoleShell Start(params string[] args)
		{
			// This is redirected before the host is built, so what its constructor writes is
			// captured; NewGameDealsTheColumns checks the "dealt, seed" line that it expects
			// there.
			Console.SetOut(_output);
			// EngineManagers is static, and LayoutsPlaceThePilesForDesktopAndPhone narrows the
			// width to 1440, so the size is set back for every test.
			EngineManagers.Display.Width = 1920;
			EngineManagers.Display.Height = 1080;
			return new ConsoleShell(args);
		}

		/// <summary>
		/// Looks the pile up by name in the authority's supply; an unknown name gives null.
		/// </summary>
		private static Pile Pile(ConsoleShell shell, string name)
		{
			return shell.Authority.CardSupply.GetPile(name);
		}

		/// <summary>
		/// Cards are named as Card.ToString gives them, such as "10S" or "KD". An unknown name
		/// gives a null card from Find, and the view dictionary then throws.
		/// </summary>
		private static CardView View(ConsoleShell shell, string card)
		{
			return shell.View.GetCardView(Find(shell.Authority.CardSupply, card));
		}

		// Puts every card but the king of diamonds on its foundation.
		private static void PutAllButOneOnFoundations(ConsoleShell shell)
		{
			// Names follow Card.ToString: the ace and the court cards by their first letter, two
			// to ten by number.
			string[] values = {"A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K"};
			// The suit order fixes each foundation's suit: clubs on Foundation0, hearts on 1,
			// spades on 2 and diamonds on 3. This matches the FoundationClub display and AH
			// landing on Foundation1 elsewhere in these tests.
			string[] suits = {"C", "H", "S", "D"};

			for (int i = 0; i < 4; i++)
			{
				// Put places the cards in turn, so each foundation ends with the ace at the bottom
				// and the king on top. Foundation3 stops at the queen, which leaves 51 cards home
				// and the king of diamonds where the deal put it. ToArray runs the query inside
				// the loop, so the lambda reads that pass's i.
				Put(shell.Authority.CardSupply, "Foundation" + i, values.Select(v => v + suits[i]).Where(c => c != "KD").ToArray());
			}
		}

		private static void AssertInPlace(ConsoleShell shell, CardView view, string pileName)
		{
			// Only the parent, the Y offset within the pile and the X scale are compared, and the
			// numbers only to four decimal places.
			Assert.Same(shell.View.GetPileView(pileName), view.Parent);
			Assert.Equal(view.GetCardPositionInPile(null, false).Y, view.Position.Y, 4);
			Assert.Equal(shell.View.CardScale, view.Scale.X, 4);
		}

		[Fact]
		public void NewGameDealsTheColumns()
		{
			ConsoleShell shell = Start();

			// 4 × 7 + 4 × 6 = 52, so the whole deck ends on the tableau, which the empty Root and
			// Stock confirm.
			Assert.Equal(new[] {7, 7, 7, 7, 6, 6, 6, 6}, Enumerable.Range(0, 8).Select(i => Pile(shell, "Tableau" + i).Count));
			Assert.True(Pile(shell, "Root").Empty && Pile(shell, "Stock").Empty);
			// Exactly one console line may start with the seed kept in DeckSeed.
			Assert.Single(_output.ToString().Split('\n'), line => line.StartsWith("dealt, seed " + shell.Authority.CardSupply.DeckSeed));
			// Every card's view must already sit under its pile's view after the deal, with no
			// tween run.
			Assert.All(shell.Authority.CardSupply.GetCardList(), card => AssertInPlace(shell, shell.View.GetCardView(card), card.Pile.Name));
		}

		[Fact]
		public void ChallengeWinShowsTheStatsWithoutWinAnimation()
		{
			ConsoleShell shell = Start("--challenge");
			PutAllButOneOnFoundations(shell);
			// The test expects a right click on the last card to win. In a challenge it expects
			// the Time stat and no "win animation", which is the line the stub end animator
			// writes.
			shell.Run("rclick KD");

			Assert.True(shell.Authority.IsChallenge);
			Assert.Contains("Time: ", _output.ToString());
			Assert.DoesNotContain("win animation", _output.ToString());
		}

		[Fact]
		public void LastCardOnItsFoundationWinsWithTheTimeStat()
		{
			ConsoleShell shell = Start();
			PutAllButOneOnFoundations(shell);
			// With 51 cards home, the game must not yet count as won.
			Assert.False(shell.Authority.IsGameWon);

			shell.Run("rclick KD");

			Assert.True(shell.Authority.IsGameWon);
			// The pattern wants the win animation line, then "won", then a Time stat in hours,
			// minutes and seconds, so the test assumes the game takes under a minute.
			Assert.Matches(@"win animation\s+won\s+Time: 00:00:\d\d", _output.ToString());
		}

		[Fact]
		public void LayoutsPlaceThePilesForDesktopAndPhone()
		{
			ConsoleShell shell = Start();
			PileView tableau = shell.View.GetPileView("Tableau0");
			PileView free = shell.View.GetPileView("Free0");

			Assert.Equal(PileView.Display.FoundationClub, shell.View.GetPileView("Foundation0").DisplayType);
			// At 1920 by 1080, the desktop layout is expected to put Tableau0 at (-0.4375, -0.1)
			// and Free0 at (-0.4792, -0.33), compared within 0.0001.
			Assert.Equal(new[] {-0.4375f, -0.1f, -0.4792f, -0.33f}, new[] {tableau.LogicalScreenPos.X, tableau.LogicalScreenPos.Y, free.LogicalScreenPos.X, free.LogicalScreenPos.Y}, (a, b) => Math.Abs(a - b) < 0.0001f);

			// The same PileView objects are read again, so the layout is expected to move the
			// existing views rather than replace them.
			shell.Run("layout phone");
			// The phone layout is expected to put Tableau0 at (0, -1.625) and Free0 at (-0.3,
			// -1.625), with a card scale of 2.4.
			Assert.Equal(new[] {0f, -1.625f, -0.3f, -1.625f}, new[] {tableau.LogicalScreenPos.X, tableau.LogicalScreenPos.Y, free.LogicalScreenPos.X, free.LogicalScreenPos.Y}, (a, b) => Math.Abs(a - b) < 0.0001f);
			Assert.Equal(2.4f, shell.View.CardScale, 4);

			// Only the width changes and the height stays 1080. Back on desktop, the card scale is
			// expected to be 1.1111112 × 0.85, about 0.9444.
			EngineManagers.Display.Width = 1440;
			shell.Run("layout desktop");
			Assert.Equal(1.1111112f * 0.85f, shell.View.CardScale, 4);
		}

		[Fact]
		public void KeysMoveTheFocusAndEnterClicksItsTopCard()
		{
			ConsoleShell shell = Start();
			// From the default focus, Left is expected to reach Free0 on desktop.
			shell.Run("key Left");
			Assert.Equal("Free0", shell.Focus.Pile.Name);

			shell.Run("key Right");
			// Switching to phone is expected to change where the keys lead: Left then reaches
			// Tableau7.
			shell.Run("layout phone");
			shell.Run("key Left");
			Assert.Equal("Tableau7", shell.Focus.Pile.Name);

			// Enter is expected to click the focused pile's top card, which highlights it.
			shell.Run("key Enter");
			Assert.True(shell.View.GetCardView(Pile(shell, "Tableau7").Top).IsHighlighted);
		}

		[Fact]
		public void ClickSelectsThenMovesOrReselects()
		{
			ConsoleShell shell = Start();
			// This leaves 10S on top of KS, so KS lies under a card that is not one lower than it.
			Put(shell.Authority.CardSupply, "Tableau0", "KS", "10S");
			Put(shell.Authority.CardSupply, "Tableau1", "9H");
			Put(shell.Authority.CardSupply, "Tableau2", "9C");

			// KS cannot be picked up with 10S above it, so the host is expected to print the
			// move-cards tip and highlight nothing.
			shell.Run("click KS");
			Assert.Contains("tip: Tips_FreeCell_MoveCards", _output.ToString());
			Assert.False(View(shell, "KS").IsHighlighted);

			// The first click selects 9H. The click on 10S then moves 9H there: a red nine on a
			// black ten.
			shell.Run("click 9H");
			shell.Run("click 10S");
			Assert.Equal("9H", Pile(shell, "Tableau0").Top.ToString());

			// 9C cannot go onto 9H, so the second click is expected to move the selection to 9H
			// rather than move any card.
			shell.Run("click 9C");
			shell.Run("click 9H");
			Assert.Equal("9C", Pile(shell, "Tableau2").Top.ToString());
			Assert.True(View(shell, "9H").IsHighlighted);
			Assert.False(View(shell, "9C").IsHighlighted);
		}

		[Fact]
		public void DoubleClickSendsAnAceHomeAndRightClickACardToAFreePile()
		{
			ConsoleShell shell = Start();
			Put(shell.Authority.CardSupply, "Tableau0", "AH");
			Put(shell.Authority.CardSupply, "Tableau1", "7C");

			// A double click is expected to send the ace to Foundation1, the hearts pile. A right
			// click is expected to send 7C to Free0.
			shell.Run("dclick AH");
			shell.Run("rclick 7C");

			Assert.Equal("AH", Pile(shell, "Foundation1").Top.ToString());
			Assert.Equal("7C", Pile(shell, "Free0").Top.ToString());
		}

		[Fact]
		public void ClickOnAnEmptyPileMovesTheHighlightedCard()
		{
			ConsoleShell shell = Start();
			Put(shell.Authority.CardSupply, "Tableau0", "5D");

			// The click highlights 5D. "empty Free2" then clicks that empty pile, which moves the
			// highlighted card there.
			shell.Run("click 5D");
			shell.Run("empty Free2");

			Assert.Equal("5D", Pile(shell, "Free2").Top.ToString());
		}

		[Fact]
		public void DropLandsOnTheFirstLegalPile()
		{
			ConsoleShell shell = Start();
			Put(shell.Authority.CardSupply, "Tableau0", "8S");
			Put(shell.Authority.CardSupply, "Tableau1", "9D");
			Put(shell.Authority.CardSupply, "Tableau2", "9S");

			// Drop piles are tried in the order given: 9S takes no black eight, 9D does, and only
			// the legal-move sound may play.
			shell.Run("drag 8S Tableau2 Tableau1");
			Assert.Equal("8S", Pile(shell, "Tableau1").Top.ToString());
			Assert.Contains("sound: legalMove", _output.ToString());
			Assert.DoesNotContain("illegalMove", _output.ToString());

			// With 8S now on Tableau1, neither 9S nor the empty club foundation takes it, so it
			// stays and the illegal-move sound plays.
			shell.Run("drag 8S Tableau2 Foundation0");
			Assert.Equal("8S", Pile(shell, "Tableau1").Top.ToString());
			Assert.Contains("sound: illegalMove", _output.ToString());
		}

		[Fact]
		public void ClickOutsideClearsTheSelection()
		{
			ConsoleShell shell = Start();
			// The test expects a click on a dealt top card to highlight it.
			CardView top = shell.View.GetCardView(Pile(shell, "Tableau0").Top);
			shell.Run("click " + top.Card);
			Assert.True(top.IsHighlighted);

			shell.Run("outside");

			Assert.False(top.IsHighlighted);
		}

		[Fact]
		public void MoveAndUndoAnimateTheCardsToTheirPiles()
		{
			ConsoleShell shell = Start();
			Put(shell.Authority.CardSupply, "Tableau0", "9D");
			Put(shell.Authority.CardSupply, "Tableau1", "8S");

			// AssertInPlace shows that the drag left the view under Tableau0 at its spot in the
			// pile.
			shell.Run("drag 8S Tableau0");
			AssertInPlace(shell, View(shell, "8S"), "Tableau0");

			// Undo must move both the card and its view back to Tableau1.
			shell.Run("undo");
			AssertInPlace(shell, View(shell, "8S"), "Tableau1");
			Assert.Equal("8S", Pile(shell, "Tableau1").Top.ToString());

			// The move's completion kept it for undo once.
			shell.Run("undo");
			Assert.Contains("nothing to undo", _output.ToString());
		}

		[Fact]
		public void FoundationEffectFadesOutAndGoes()
		{
			ConsoleShell shell = Start();
			Put(shell.Authority.CardSupply, "Tableau0", "AC");
			// The animator is driven by hand: begin, perform op 0, continue with that op's index,
			// then end with a callback that counts its calls.
			var action = new CardAction(shell.Authority.CardSupply);
			action.Parse("move", "Tableau0", "Foundation0", "1");
			int completions = 0;

			shell.Animator.BeginAnimation(action, false);
			action.Ops[0].Perform();
			shell.Animator.ContinueAnimation(action, 0);
			shell.Animator.EndAnimation(action, done => completions++);
			// Ending a move onto a foundation is expected to add exactly one sprite to the supply
			// view, starting invisible.
			SpriteNode effect = shell.View.Children.OfType<SpriteNode>().Single();
			Assert.Equal(0, effect.Alpha);

			// After 0.2 seconds, the fade-in is expected to be past half.
			Tween.Update(0.2f);
			Assert.True(effect.Alpha > 0.5f);

			// Tween.Update returns true while any tween still runs. Its list is static, so tweens
			// left by earlier tests also run to their end here.
			while (Tween.Update(0.1f))
			{
			}

			// When all tweens are done, the effect must have left the scene, the completion must
			// have run once, and the ace's view must sit in its foundation.
			Assert.Null(effect.Parent);
			Assert.Equal(1, completions);
			AssertInPlace(shell, View(shell, "AC"), "Foundation0");
		}
	}
}
