/*
 * Turns drags, drops and clicks into FreeCell CardAction commands. Each command starts as a noop
 * and is replaced by a move once a target is found. A click selects a card by highlighting it, and
 * a later click on another pile tries to move the highlighted card there. A right click, or a
 * second click on the same card within 700 ms, sends the card to a foundation or else to the first
 * empty free cell. The highlighted card and its click time are the shared state, and most paths
 * clear the highlight.
 */
using System;
using System.Collections.Generic;
using Torrarex.CardLogic;
using Torrarex.CardUI;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.GameEngine.Tween;

namespace Torrarex.Solitaire.FreeCell
{
	public class FreeCellInputInterpreter : IGameInputInterpreter
	{
		/// <summary>
		/// Milliseconds of game time between two clicks on the highlighted card that still count as
		/// a double click.
		/// </summary>
		private const double DoubleClickThreshold = 700;

		public bool IsClickedOnCard { get; set; }

		private readonly FreeCellAuthority _authority;

		/// <summary>
		/// Foundations are tried in this order; for aces the index is fixed by suit.
		/// </summary>
		private static readonly string[] TryFoundationPiles = {"Foundation0", "Foundation1", "Foundation2", "Foundation3"};
		private static readonly string[] TryFreePiles = {"Free0", "Free1", "Free2", "Free3"};

		private CardView _highlightedCard;

		public bool InputEnabled { get; set; }

		/// <summary>
		/// Game time in ms when the highlight was set or last refreshed; -1 when nothing is
		/// highlighted.
		/// </summary>
		private double _highlightTime = -1;
        public FreeCellInputInterpreter(FreeCellAuthority authority)
		{
			InputEnabled = true;
            _authority = authority;
		}

		/// <summary>
		/// A drag longer than 50 units drops any highlight; a drag is never refused.
		/// </summary>
		public bool Drag(CardView cardDragged, float distance)
		{
            if (IsCardHighlighted() && distance > 50f)
            {
                ClearHighlight();
            }

            return true;
		}

        public void NotifyCardsMoved()
        {
            ClearHighlight();
        }

		/// <summary>
		/// Builds the move command, with the card's position counted from the end of its pile as
		/// the last argument.
		/// </summary>
		private void DoMoveCard(Card card, Pile fromPile, Pile toPile, ref CardAction action)
		{
			int fromPos = fromPile.GetCardPosFromEnd(card);

			action.Parse("move", fromPile.Name, toPile.Name, fromPos.ToString());
		}

		/// <summary>
		/// Tries the drop piles in order and plays the foundation or legal-move sound for the first
		/// allowed move. If none succeeds, it plays the illegal-move sound.
		/// </summary>
		public CardAction Drop(CardView cardDropped, List<PileView> dropPiles)
		{
			bool performedValidMove = false;

			CardAction action = new CardAction(cardDropped.Card.Supply);
            action.Parse("noop");

			if (!InputEnabled)
			{
				return action;
			}

			foreach (PileView p in dropPiles)
			{
				Card card = cardDropped.Card;
				Pile fromPile = card.Pile;
				Pile toPile = p.Pile;

				// A drop back on the source pile ends the search, so piles after it are not tried.
				if (fromPile == toPile)
				{
					break;
				}

				ClearHighlight();
				DoMoveCard(card, fromPile, toPile, ref action);
				// A rejected pile does not end the search; the next one is tried.
				if (!action.IsAllowed())
				{
					continue;
				}

				if (toPile.Type == "Foundation")
				{
                    EngineManagers.Sounds.PlaySound("foundation");
					performedValidMove = true;
					break;
				}

				EngineManagers.Sounds.PlaySound("legalMove");
				performedValidMove = true;
				break;
			}

			if (!performedValidMove)
			{
                EngineManagers.Sounds.PlaySound("illegalMove");
			}

			return action;
		}

		/// <summary>
		/// A card that cannot be dragged, or any card while input is disabled, yields the noop.
		/// </summary>
		public CardAction ClickCard(CardView cardClicked, bool rightClicked)
		{
			CardAction action = new CardAction(cardClicked.Card.Supply);
			action.Parse("noop");

			if (!InputEnabled || !cardClicked.IsDraggable)
			{
				return action;
			}

			if (IsCardHighlighted() || rightClicked)
			{
				//	Check to see if it's the same card, in which case we either
				//	de-highlight it or try to do the foundation thing.
				if ((ReferenceEquals(_highlightedCard, cardClicked) || rightClicked) && cardClicked.Card.Pile.Type != "Foundation")
				{
					double newTime = EngineManagers.Time.TotalGameTime.TotalMilliseconds;

					// A click within 700 ms of the last highlight time counts as a double click,
					// e.g. at 1500 ms after a highlight at 1000 ms. A slower click only refreshes
					// the time.
					if (rightClicked || (newTime - _highlightTime) < DoubleClickThreshold)
					{
						Pile foundation = null;

						//	Special case for aces.
						if (cardClicked.Card.Value == CardValue.ACE)
						{
							// Aces go to a fixed foundation: clubs 0, hearts 1, spades 2, diamonds
							// 3.
							switch (cardClicked.Card.Suit)
							{
								case CardSuit.CLUBS:
									foundation = _authority.CardSupply.GetPile(TryFoundationPiles[0]);
									break;

								case CardSuit.HEARTS:
									foundation = _authority.CardSupply.GetPile(TryFoundationPiles[1]);
									break;

								case CardSuit.SPADES:
									foundation = _authority.CardSupply.GetPile(TryFoundationPiles[2]);
									break;

								case CardSuit.DIAMONDS:
									foundation = _authority.CardSupply.GetPile(TryFoundationPiles[3]);
									break;
							}
						}

						else
						{
							// Other cards go to the first foundation whose top card has the same
							// suit and a value one lower, e.g. the 5 of hearts onto the 4 of
							// hearts; empty foundations are skipped.
							foreach (string foundationName in TryFoundationPiles)
							{
								foundation = _authority.CardSupply.GetPile(foundationName);

								if (!foundation.Empty && (cardClicked.Card.Suit == foundation.Top.Suit &&
														   cardClicked.Card.ValueNum == foundation.Top.ValueNum + 1))
								{
									break;
								}

								foundation = null;
							}
						}

						if (foundation != null)
						{
							DoMoveCard(cardClicked.Card, cardClicked.Card.Pile, foundation, ref action);
                            EngineManagers.Sounds.PlaySound("foundation");
						}

						//	If that didn't find a target foundation pile, now try the free piles.
						else
						{
							Pile freePile = null;

							// With no matching foundation, the card goes to the first empty free
							// cell, and the highlight is cleared only if that move is allowed.
							foreach (string freeName in TryFreePiles)
							{
								Pile free = _authority.CardSupply.GetPile(freeName);

								if (free.Empty)
								{
									freePile = free;
									break;
								}
							}

							if (freePile != null)
							{
								DoMoveCard(cardClicked.Card, cardClicked.Card.Pile, freePile, ref action);
								if (action.IsAllowed())
								{
                                    EngineManagers.Sounds.PlaySound("legalMove");
								    ClearHighlight();
								}
							}
						}
					}
					else
					{
						// On a slow second click, the double-click window restarts from now.
						_highlightTime = EngineManagers.Time.TotalGameTime.TotalMilliseconds;
					}
				}

				//	Otherwise, we can try either to move the source to the target or
				//	change the highlight to the new clicked card.
				else if (_highlightedCard != null)
				{
					Card from = _highlightedCard.Card;
					Pile fromPile = from.Pile;
					Pile toPile = cardClicked.Card.Pile;

                    // A click on another pile tries to move the highlighted card there. If that
                    // fails, the clicked card is highlighted instead, provided it can be picked
                    // up.
                    if (fromPile != toPile)
					{
						DoMoveCard(from, fromPile, toPile, ref action);
						if (action.IsAllowed())
						{
							ClearHighlight();
							// make sure flags are reset if game engine has rules/supply mismatch - SE-4155
							cardClicked.IsDragging = cardClicked.SupplyView.IsCardDragging = false;
						}
						else if (_authority.CanPickupCard(cardClicked.Card))
						{
							//	Move failed.  Highlight the new card instead.
							HighlightCard(cardClicked);
						}
					}
					else if (_authority.CanPickupCard(cardClicked.Card))
					{
						HighlightCard(cardClicked);
					}
					else
					{
						_authority.TriggerTip(new TipEventArgs("Tips_FreeCell_MoveCards"));
					}

					if (action.IsAllowed())
					{
                        EngineManagers.Sounds.PlaySound("legalMove");
					}
				}
			}
			else if (_authority.CanPickupCard(cardClicked.Card))
			{
				HighlightCard(cardClicked);
			}
			else
			{
				//	If we can't pick up this card, we're left with nothing to do.  Force an experience prompt.
				_authority.TriggerTip(new TipEventArgs("Tips_FreeCell_MoveCards"));
			}

			return action;
		}

		/// <summary>
		/// Moves the highlighted card to the clicked empty pile; the highlight is cleared whether
		/// or not the move is allowed.
		/// </summary>
		public CardAction ClickEmptyPile(PileView pileClicked)
		{
			CardAction action = new CardAction(pileClicked.Pile.Supply);
            action.Parse("noop");

			if(!InputEnabled)
			{
				return action;
			}

			if (IsCardHighlighted())
			{
				Card card = _highlightedCard.Card;
				Pile fromPile = card.Pile;
				Pile toPile = pileClicked.Pile;

				DoMoveCard(card, fromPile, toPile, ref action);

				ClearHighlight();
			}

			return action;
		}

		public void ClickOutside()
		{
			ClearHighlight();
		}

		private bool IsCardHighlighted()
		{
			return _highlightedCard != null;
		}

		public CardView GetHighlightedCard()
		{
			return _highlightedCard;
		}

		/// <summary>
		/// Records the click time that the double-click check compares against.
		/// </summary>
		private void HighlightCard(CardView card)
		{
			_highlightedCard = card;
			_highlightedCard.Highlight();

			_highlightTime = EngineManagers.Time.TotalGameTime.TotalMilliseconds;

			Console.WriteLine("HighlightCard({0})", card.Card);
		}

		/// <summary>
		/// Also resets the highlight time to -1, so the next double-click check starts fresh.
		/// </summary>
		public void ClearHighlight()
		{
			if (_highlightedCard != null)
			{
				_highlightedCard.ClearHighlight();
				_highlightedCard = null;
				_highlightTime = -1;
			}

			Console.WriteLine("ClearHighlight()");
		}

		public bool ShouldMoveKeyboard(CardAction action, Card card)
		{
			return false;
		}

		public void DealNextFromStock(SupplyView supplyView)
		{

		}
	}
}
