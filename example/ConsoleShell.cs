// Stands in for the solitaire collection's shell: it loads the FreeCell template, joins its parts,
// turns typed commands into a player's clicks, keys and drags, and prints the table.
using System;
using System.Collections.Generic;
using System.Linq;
using Torrarex.CardLogic;
using Torrarex.CardUI;
using Torrarex.GameEngine.Tween;
using Torrarex.Solitaire.FreeCell;

namespace Torrarex.Solitaire
{
	public class ConsoleShell : IChallengeDefinition
	{
		private readonly Stack<CardAction> _undoStack = new Stack<CardAction>();

		public IGameTemplate Template { get; } = new FreeCellWindowsTemplate();
		public IGameAuthority Authority { get; }
		public SupplyView View { get; }
		public IGameInputInterpreter Interpreter { get; }
		public ICardAnimator Animator { get; }
		public PileView Focus { get; private set; }

		// Options: --challenge, --seed N.
		public ConsoleShell(params string[] args)
		{
			Console.WriteLine(Template.GameName);
			// With --challenge the shell hands itself to the template as the challenge definition,
			// and its ConstructAuthority builds an authority with IsChallenge set. Without that
			// option the template gets null.
			Authority = Template.CreateAuthority(args.Contains("--challenge") ? this : null);
			int seedAt = Array.IndexOf(args, "--seed");

			if (seedAt >= 0)
			{
				// The seed must be set before Deal runs, because Deal picks a random seed only
				// when none is set. For example, --seed 7 makes Deal shuffle with a Random seeded
				// by 7.
				Authority.CardSupply.DeckSeed = int.Parse(args[seedAt + 1]);
			}

			Authority.TipTriggered += (sender, tip) => Console.WriteLine("tip: " + tip.Name);
			View = new SupplyView(Authority.CardSupply);
			Interpreter = Template.CreateInputInterpreter(Authority);
			Animator = Template.CreateCardAnimator(View);
			Layout();
			Focus = View.DefaultKeyboardFocus;
			Animator.OnShuffleFinished += () => Console.WriteLine("dealt, seed " + Authority.CardSupply.DeckSeed);
			Animator.BeginShuffleAnimation();
			// The deal is performed without any rule check, and it is kept out of the undo stack.
			Perform(Authority.Deal(), false, false);
		}

		public static void Main(string[] args)
		{
			var shell = new ConsoleShell(args);
			shell.PrintTable();
			string line;

			// Reads commands until input ends or a line reads quit once surrounding spaces are
			// trimmed.
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				shell.Run(line);
			}
		}

		public IGameAuthority ConstructAuthority()
		{
			return new FreeCellAuthority(true);
		}

		// Runs one typed command, then prints the table.
		public void Run(string line)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// The second word is looked up both as a card and as a pile name, and each command
			// uses whichever one it needs.
			CardView card = words.Length > 1 ? FindCard(words[1]) : null;
			Pile pile = words.Length > 1 ? Authority.CardSupply.GetPile(words[1]) : null;

			switch (words.FirstOrDefault())
			{
				case "click":
				case "rclick":
				case "dclick":
					if (card == null)
					{
						Console.WriteLine("no such card: " + line);
						return;
					}

					// rclick passes true as ClickCard's second argument. dclick sends two plain
					// clicks, and each is played only if the rules allow it.
					Play(Interpreter.ClickCard(card, words[0] == "rclick"));

					if (words[0] == "dclick")
					{
						Play(Interpreter.ClickCard(card, false));
					}

					break;

				case "drag":
					// Pile names that do not resolve are dropped here, so the count check below
					// catches them: drag X Tableau2 Bogus has 4 words but only one drop pile, not
					// 2.
					List<PileView> dropPiles = words.Skip(2).Select(Authority.CardSupply.GetPile).Where(p => p != null).Select(View.GetPileView).ToList();

					if (card == null || dropPiles.Count != words.Length - 2)
					{
						Console.WriteLine("no such card or pile: " + line);
						return;
					}

					// The drop is attempted only when the interpreter accepts the drag.
					if (Interpreter.Drag(card, 100))
					{
						Play(Interpreter.Drop(card, dropPiles));
					}

					break;

				case "empty":
					if (pile == null || !pile.Empty)
					{
						Console.WriteLine(pile == null ? "no such pile: " + line : pile.Name + " holds cards");
						return;
					}

					Play(Interpreter.ClickEmptyPile(View.GetPileView(pile)));
					break;

				case "outside":
					Interpreter.ClickOutside();
					break;

				case "key":
					if (words.Length > 1 && words[1] == "Enter")
					{
						// Enter acts on the focused pile. An empty pile gets an empty-pile click;
						// otherwise its top card gets a plain click.
						Play(Focus.Pile.Empty ? Interpreter.ClickEmptyPile(Focus) : Interpreter.ClickCard(View.GetCardView(Focus.Pile.Top), false));
					}
					else if (words.Length > 1 && Enum.TryParse(words[1], out KeyboardNavigator.KeyPress key) && Enum.IsDefined(key))
					{
						// IsDefined rejects numeric text such as key 42, which TryParse would
						// accept. A key with no target leaves the focus where it was.
						Focus = Focus.Keyboard.Target(key) ?? Focus;
					}
					else
					{
						Console.WriteLine("no such key: " + line);
						return;
					}

					break;

				case "undo":
					if (_undoStack.Count == 0)
					{
						Console.WriteLine("nothing to undo");
						return;
					}

					// Undoing runs the popped action's ops in reverse and does not push the action
					// back, so nothing can be redone.
					Perform(_undoStack.Pop(), true, false);
					break;

				case "layout":
					if (words.Length != 2 || (words[1] != "desktop" && words[1] != "phone"))
					{
						Console.WriteLine("no such layout: " + line);
						return;
					}

					View.CurrentLayout = words[1] == "phone" ? SupplyView.LayoutState.Phone : SupplyView.LayoutState.Desktop;
					// The piles are laid out again to match the new layout.
					Layout();
					break;

				default:
					Console.WriteLine("unknown command: " + line);
					return;
			}

			// A command that fails returns early above, so it prints only its error and not the
			// table.
			PrintTable();
		}

		public void PrintTable()
		{
			Console.WriteLine("card scale " + View.CardScale);

			foreach (Pile pile in Authority.CardSupply.GetPileList())
			{
				PileView pileView = View.GetPileView(pile);
				// n runs from pile.Count down to 1, so with three cards NthFromTop(3), (2), (1)
				// print the bottom card first and the top card last. Highlighted cards are shown
				// in brackets.
				IEnumerable<string> cards = Enumerable.Range(1, pile.Count).Reverse().Select(n => pile.NthFromTop(n))
					.Select(c => View.GetCardView(c).IsHighlighted ? "[" + c + "]" : c.ToString());
				// The focused pile is marked with > and positions are shown to at most three
				// decimals.
				Console.WriteLine("{0}{1} ({2:0.###}, {3:0.###}) {4}: {5}", pileView == Focus ? "> " : "  ", pile.Name,
					pileView.LogicalScreenPos.X, pileView.LogicalScreenPos.Y, pileView.DisplayType, string.Join(" ", cards));
			}
		}

		private CardView FindCard(string name)
		{
			// Cards are matched by the same ToString text that PrintTable prints, so the names to
			// type are the printed ones.
			Card card = Authority.CardSupply.GetCardList().Find(c => c.ToString() == name);
			return card == null ? null : View.GetCardView(card);
		}

		private void Layout()
		{
			Template.DoLayoutPiles(null, View);
			View.UpdatePileChildren(false);
		}

		// The player's action, when the rules allow it.
		private void Play(CardAction action)
		{
			// Only allowed actions are performed, and only those are kept for undo.
			if (action.IsAllowed())
			{
				Perform(action, false, true);
			}
		}

		private void Perform(CardAction action, bool undoing, bool keepForUndo)
		{
			Animator.BeginAnimation(action, undoing);

			for (int i = 0; i < action.Ops.Count; i++)
			{
				// Undoing walks the ops backward: with three ops, i = 0, 1, 2 gives op = 2, 1, 0,
				// so each op is undone after the ops applied later than it.
				int op = undoing ? action.Ops.Count - 1 - i : i;

				if (undoing)
				{
					action.Ops[op].Undo();
				}
				else
				{
					action.Ops[op].Perform();
				}

				// The animator is given the index of each op just applied or undone.
				Animator.ContinueAnimation(action, op);
			}

			// When the animation ends, the interpreter is told that cards moved. The finished
			// action is pushed for undo if requested, and a won game starts the win animation.
			Animator.EndAnimation(action, done =>
			{
				Interpreter.NotifyCardsMoved();

				if (keepForUndo)
				{
					_undoStack.Push(done);
				}

				if (Authority.IsGameWon)
				{
					Animator.TriggerWinAnimation(ShowEndGameStats);
				}
			});

			// There is no frame loop in a console, so tweens are stepped by 1/60 second per call
			// for as long as Tween.Update returns true.
			while (Tween.Update(1 / 60f))
			{
			}
		}

		private void ShowEndGameStats()
		{
			if (Animator.ShouldShowEndingPopup())
			{
				Console.WriteLine("won");
				string[] stats = Template.GetEndGameStats();

				for (int i = 0; i < stats.Length; i++)
				{
					// Labels and values are paired by index.
					Console.WriteLine(Template.EndGameStatStrings[i] + ": " + stats[i]);
				}
			}
		}
	}
}
