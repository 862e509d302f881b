// Stands in for the maker's pile view: it keeps the settings that a game's layout gives a pile, and draws nothing.
using System;
using Torrarex.CardLogic;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Scenes.Nodes;

namespace Torrarex.CardUI
{
	public class PileView : SceneNode
	{
		public enum Facing
		{
			FaceUp,
			FaceDown,
			FaceDownPartViewed,
			FACE_UP = FaceUp,
			FACE_DOWN = FaceDown
		}

		public enum Layout
		{
			Single,
			Fan,
			Drop
		}

		public enum Interaction
		{
			None,
			AcceptRelease
		}

		public enum Display
		{
			Tableau,
			FreeCell,
			FoundationClub,
			FoundationDiamond,
			FoundationHeart,
			FoundationSpade
		}

		[Flags]
		public enum KeyboardModes
		{
			Disabled = 0,
			Horizontal = 1,
			Vertical = 2
		}

		private Vector2 _logicalScreenPos;

		internal PileView(Pile pile)
		{
			Pile = pile;
		}

		public Pile Pile { get; }
		public KeyboardNavigator Keyboard { get; } = new KeyboardNavigator();
		public Facing CardFacing { get; set; }
		public Layout PileMode { get; set; }
		public Vector2 DefaultPileSpacing { get; set; }
		public Interaction InteractionMode { get; set; }
		public Display DisplayType { get; set; }
		public float HeightLimit { get; set; }
		public float ScaleX { get; set; }
		public float ScaleY { get; set; }
		public KeyboardModes KeyboardMode { get; set; }

		public Vector2 LogicalScreenPos
		{
			get { return _logicalScreenPos; }
			set
			{
				_logicalScreenPos = value;
				Position = new Vector3(value.X, value.Y, 0);
			}
		}
	}
}
