// Stands in for the maker's card view: it keeps a card's place, highlight and flip, and draws nothing.
using Torrarex.CardLogic;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Scenes.Nodes;

namespace Torrarex.CardUI
{
	public class CardView : SceneNode
	{
		private float _flipAngle;

		internal CardView(Card card, SupplyView supplyView)
		{
			Card = card;
			SupplyView = supplyView;
		}

		public Card Card { get; }
		public SupplyView SupplyView { get; }
		public bool IsDraggable { get; set; } = true;
		public bool IsDragging { get; set; }
		public bool IsHighlighted { get; private set; }
		public bool Animating { get; set; }
		public int? LayerWhileAnimating { get; set; }

		// One card is highlighted at a time.
		public void Highlight()
		{
			foreach (CardView view in SupplyView.CardViews.Values)
			{
				view.IsHighlighted = false;
			}

			IsHighlighted = true;
		}

		public void ClearHighlight()
		{
			IsHighlighted = false;
		}

		public void SetCardFlipAngle(float angle)
		{
			_flipAngle = angle;
		}

		public float GetCardFlipAngle()
		{
			return _flipAngle;
		}

		// The card's index in its pile times the pile's spacing; a single pile stacks its cards in one place.
		public Vector2 GetCardPositionInPile(CardView cardView, bool forAnimation)
		{
			PileView pileView = SupplyView.GetPileView(Card.Pile);
			float index = Card.Pile.Count - Card.Pile.GetCardPosFromEnd(Card);

			if (pileView.PileMode == PileView.Layout.Single)
			{
				return new Vector2(0, 0);
			}

			return new Vector2(pileView.DefaultPileSpacing.X * index, pileView.DefaultPileSpacing.Y * index);
		}
	}
}
