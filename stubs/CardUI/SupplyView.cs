// Stands in for the maker's supply view: it keeps a view for each pile and card in place, and draws nothing.
using System;
using System.Collections.Generic;
using Torrarex.CardLogic;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Scenes.Nodes;

namespace Torrarex.CardUI
{
	public class SupplyView : SceneNode
	{
		public enum LayoutState
		{
			Desktop,
			Phone,
			COMPACT = Phone
		}

		private readonly Dictionary<Pile, PileView> _pileViews = new Dictionary<Pile, PileView>();
		internal readonly Dictionary<Card, CardView> CardViews = new Dictionary<Card, CardView>();

		public SupplyView(Supply supply)
		{
			CardSupply = supply;

			foreach (Pile pile in supply.GetPileList())
			{
				var pileView = new PileView(pile);
				_pileViews.Add(pile, pileView);
				AddChildAt(pileView, Children.Count);
			}

			foreach (Card card in supply.GetCardList())
			{
				CardViews.Add(card, new CardView(card, this));
			}

			UpdatePileChildren(false);
		}

		public Supply CardSupply { get; }
		public LayoutState CurrentLayout { get; set; }
		public PileView DefaultKeyboardFocus { get; set; }
		public float CardScale { get; set; } = 1;
		public bool IsCardDragging { get; set; }

		public PileView GetPileView(Pile pile)
		{
			return _pileViews[pile];
		}

		public PileView GetPileView(string name)
		{
			return GetPileView(CardSupply.GetPile(name));
		}

		public CardView GetCardView(Card card)
		{
			return CardViews[card];
		}

		// Puts each card's view under its pile's view, at its place in the pile.
		public void UpdatePileChildren(bool animate)
		{
			foreach (Pile pile in CardSupply.GetPileList())
			{
				PileView pileView = GetPileView(pile);

				for (int n = pile.Count; n >= 1; n--)
				{
					CardView cardView = GetCardView(pile.NthFromTop(n));

					if (cardView.Parent != pileView)
					{
						pileView.AddChildAt(cardView, pileView.Children.Count);
					}

					Vector2 place = cardView.GetCardPositionInPile(null, false);
					cardView.SetPosition(new Vector3(place.X, place.Y, pile.Count - n));
					cardView.ScaleUniform = CardScale;
				}
			}
		}

		public IGameEndAnimator CreateGameEndAnimator()
		{
			return new EndAnimator();
		}

		// Nothing is drawn: the animation says that it runs and ends at once.
		private class EndAnimator : IGameEndAnimator
		{
			public void BeginAnimation(Action endAnimationCallback, object arg1, object arg2, bool arg3)
			{
				Console.WriteLine("win animation");
				endAnimationCallback?.Invoke();
			}

			public void EndAnimation()
			{
			}

			public bool ShouldShowEndingPopup()
			{
				return true;
			}
		}
	}
}
