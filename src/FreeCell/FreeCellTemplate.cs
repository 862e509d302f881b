/*
 * Sets up FreeCell: it builds the game authority, creates the input interpreter and card animator,
 * and positions every pile view with its keyboard navigation links. CreateAuthority stores the
 * authority it returns in a field, and GetEndGameStats later reads the elapsed time from that
 * field, so CreateAuthority must run first. DoLayoutPiles first clears the keypress handlers of
 * every pile view and then re-registers them. It uses one of two layouts, phone or wide screen,
 * and both finish by applying a shared card scale.
 */
using System;
using Torrarex.GameEngine.Core;
using Torrarex.CardLogic;
using Torrarex.CardUI;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.Solitaire.FreeCell;
using Torrarex.GameEngine.Rendering;

namespace Torrarex.Solitaire
{
	/// <summary>
	/// Game template for FreeCell; the auto-solve, cleanup and option load/save members do nothing
	/// for this game.
	/// </summary>
	public class FreeCellWindowsTemplate : IGameTemplate
	{
		
		/// <summary>
		/// Holds the authority from the most recent CreateAuthority call; GetEndGameStats reads the
		/// elapsed time from it.
		/// </summary>
		FreeCellAuthority _authorityReference;
			
		public IGameAuthority CreateAuthority ()
		{
			// Passing null skips the challenge branch, so a plain FreeCellAuthority is built.
			return CreateAuthority (null);
		}
		
		public IGameAuthority CreateAuthority (IChallengeDefinition challenge)
		{
			// A challenge builds its own authority; otherwise a default FreeCellAuthority is
			// created.
			var authority = ((challenge != null) ? challenge.ConstructAuthority () : new FreeCellAuthority ()) as FreeCellAuthority;
			
			authority.Setup ();
			
			// This runs after Setup, so the deck seed ends up null whatever Setup or the challenge
			// assigned.
			authority.CardSupply.DeckSeed = null;
			
			_authorityReference = authority;
			
			return authority;
		}
		
		public void Cleanup ()
		{
		}

		public IGameInputInterpreter CreateInputInterpreter (IGameAuthority authority)
		{
			// Casts to FreeCellAuthority, so it expects an authority produced by CreateAuthority.
			return new FreeCellInputInterpreter (authority as FreeCellAuthority);
		}
		
		public ICardAnimator CreateCardAnimator (SupplyView supplyView)
		{
			return new FreeCellCardAnimator (supplyView);
		}
		
		/// <summary>
		/// Auto-solving is not provided here, so this call and StopAutoSolving have no effect.
		/// </summary>
		public void TryAutoSolve (SupplyView supplyView)
		{
		}
		
		public void StopAutoSolving ()
		{
		}

		public void DoLayoutPiles (IRenderManager renderManager, SupplyView supplyView)
		{
			// Find the aspect ratio of the display which the game is running on.
			
			float aspectRatio = (float)EngineManagers.Display.Width / EngineManagers.Display.Height;
			// Used only by the phone layout, which scales everything relative to a 1080-pixel-high
			// screen.
			float screenHeight = EngineManagers.Display.Height;
		
			// Reset keyboard handling of all Piles.

			foreach(var pile in supplyView.CardSupply.GetPileList())
			{
				// Piles without a pile view are skipped so that only existing views have their
				// handlers cleared before being re-registered below.
				if(pile != null)
				{
					var pileView = supplyView.GetPileView(pile);
				
					if(pileView != null) pileView.Keyboard.ResetKeypressHandlers();
				}
			}

			// Default layout parameters.
			
			var foundationSuitArr = new PileView.Display[] {PileView.Display.FoundationClub, PileView.Display.FoundationHeart, PileView.Display.FoundationSpade, PileView.Display.FoundationDiamond};
			// These defaults apply to the wide layout; the phone branch overwrites the card and
			// pile scale but multiplies into the spacing.
			float defaultCardScale = 1.1111112f;
			float pileScale = 1f;
			float cellSpacing = 0.041666668f;
			
			// Make the layout adapt to screen size hints.
			
			if(aspectRatio < 1.5f)
			{
				// Narrower screens such as 4:3 (about 1.33) shrink everything by 0.85, for example
				// card scale 1.1111 becomes about 0.944 and spacing 0.041667 becomes about
				// 0.035417.
				defaultCardScale *= 0.85f;
				pileScale *= 0.85f;
				cellSpacing *= 0.85f;
			}

			// Adjust the layout for phone screens.

			if(supplyView.CurrentLayout == SupplyView.LayoutState.Phone)
			{
				// Worked example: at 1080 pixels high the multiplier is 1, giving card scale 2.4
				// and pile scale 2.5; at 720 pixels it is about 0.667, giving 1.6 and about 1.667.
				float screenHeightMult = screenHeight / 1080.0f;
				defaultCardScale = 2.4f * screenHeightMult;
				pileScale = 2.5f * screenHeightMult;
				// Cell spacing keeps any earlier 0.85 reduction and is then scaled by the new card
				// scale.
				cellSpacing *= defaultCardScale;
				// At multiplier 1 the free cells and foundations sit at x = -0.3, the tableau rows
				// start at x = 0.0 and fanned cards are 0.8 apart.
				float freeCellX = -0.4f + screenHeightMult * 0.1f;
				float pileSpacing = 0.8f * screenHeightMult;
				float tableauCellX = -0.35f + screenHeightMult * 0.35f;
				// Eight evenly spaced row heights, about 0.182 apart before scaling, one per
				// tableau row. The free cells reuse the first four and the foundations the last
				// four, so each cell sits level with a tableau row.
				float[] rowYPosArr = new float[] { -0.65f * pileScale, -0.4681818f * pileScale, -0.2863636f * pileScale, -0.104545414f * pileScale, 0.07727277f * pileScale, 0.25909096f * pileScale, 0.44090915f * pileScale, 0.6227273f * pileScale };

				// On phones each tableau pile is a horizontal row: the fan spacing is only in x.
				for(int arrIdx = 0; arrIdx < 8; arrIdx++)
				{
					var pileView = supplyView.GetPileView("Tableau" + arrIdx);
					
					pileView.CardFacing = PileView.Facing.FaceUp;
					pileView.PileMode = PileView.Layout.Fan;
					pileView.DefaultPileSpacing = new Vector2(pileSpacing, 0f);
					pileView.LogicalScreenPos = new Vector2(tableauCellX, rowYPosArr[arrIdx]);
					pileView.InteractionMode = PileView.Interaction.AcceptRelease;
					pileView.DisplayType = PileView.Display.Tableau;
					pileView.HeightLimit = 0.98f;
					pileView.ScaleX = 1f;
					pileView.ScaleY = 1f;
					
					// Keyboard navigation configuration (circular L/R navigation).

					pileView.KeyboardMode = PileView.KeyboardModes.Vertical | PileView.KeyboardModes.Horizontal;

					// Left and Right cycle through the rows, with row 0 and row 7 wrapping to each
					// other.
					switch(arrIdx)
					{
						case 0:
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Left, supplyView.GetPileView("Tableau7"));
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Right, supplyView.GetPileView("Tableau1"));
						break;
						
						case 7:
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Left, supplyView.GetPileView("Tableau6"));
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Right, supplyView.GetPileView("Tableau0"));
						break;
						
						default:
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Left, supplyView.GetPileView("Tableau" + (arrIdx - 1)));
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Right, supplyView.GetPileView("Tableau" + (arrIdx + 1)));
						break;
					}
					
					// Up and Down both jump to the cell beside the row: rows 0 to 3 go to Free0 to
					// Free3, and rows 4 to 7 go to Foundation0 to Foundation3.
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Up, arrIdx < 4 ? supplyView.GetPileView("Free" + arrIdx) : supplyView.GetPileView("Foundation" + (arrIdx - 4)));
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Down, arrIdx < 4 ? supplyView.GetPileView("Free" + arrIdx) : supplyView.GetPileView("Foundation" + (arrIdx - 4)));
				}
				
				supplyView.DefaultKeyboardFocus = supplyView.GetPileView("Tableau0");

				// Free cells turn off their own keyboard mode but still get handlers, so focus can
				// move through them.
				for(int arrIdx = 0; arrIdx < 4; arrIdx++)
				{
					var pileView = supplyView.GetPileView("Free" + arrIdx);
					
					pileView.CardFacing = PileView.Facing.FaceUp;
					pileView.PileMode = PileView.Layout.Single;
					pileView.LogicalScreenPos = new Vector2(freeCellX, rowYPosArr[arrIdx]);
					pileView.InteractionMode = PileView.Interaction.AcceptRelease;
					pileView.DisplayType = PileView.Display.FreeCell;
					pileView.KeyboardMode = PileView.KeyboardModes.Disabled;
					pileView.ScaleX = 1f;
					pileView.ScaleY = 1f;
					
					// Keyboard navigation configuration (circular L/R navigation).
					
					if(arrIdx > 0)
					{
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Left, supplyView.GetPileView("Free" + (arrIdx - 1)));
					}
					
					// Free3 continues Right to Foundation0 and Free0 wraps Left to Foundation3, so
					// the free cells and foundations form one ring of eight.
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Right, arrIdx < 3 ? supplyView.GetPileView("Free" + (arrIdx + 1)) : supplyView.GetPileView("Foundation0"));
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Left, arrIdx > 0 ?  supplyView.GetPileView("Free" + (arrIdx - 1)) : supplyView.GetPileView("Foundation3"));
					// Up and Down return to the tableau row with the same index, mirroring the row
					// handlers above.
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Up, supplyView.GetPileView("Tableau" + arrIdx));
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Down, supplyView.GetPileView("Tableau" + arrIdx));
				}

				for(int arrIdx = 0; arrIdx < 4; arrIdx++)
				{
					var pileView = supplyView.GetPileView("Foundation" + arrIdx);
					
					pileView.CardFacing = PileView.Facing.FaceUp;
					pileView.PileMode = PileView.Layout.Single;
					pileView.LogicalScreenPos = new Vector2(freeCellX, rowYPosArr[arrIdx + 4]);
					pileView.InteractionMode = PileView.Interaction.AcceptRelease;
					pileView.DisplayType = foundationSuitArr[arrIdx];
					pileView.KeyboardMode = PileView.KeyboardModes.Disabled;
					pileView.ScaleX = 1f;
					pileView.ScaleY = 1f;
					
					// Keyboard navigation configuration (circular L/R navigation).

					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Left, arrIdx > 0 ? supplyView.GetPileView("Foundation" + (arrIdx - 1)) : supplyView.GetPileView("Free3"));
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Right, arrIdx < 3 ? supplyView.GetPileView("Foundation" + (arrIdx + 1)) : supplyView.GetPileView("Free0"));
					// Each foundation sits beside tableau row index plus 4, so vertical keys
					// return there.
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Up, supplyView.GetPileView("Tableau" + (arrIdx + 4)));
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Down, supplyView.GetPileView("Tableau" + (arrIdx + 4)));
				}

				var stockView = supplyView.GetPileView("Stock");
				// The stock sits one cell spacing right of the cell column and one cell spacing
				// down from zero.
				stockView.LogicalScreenPos = new Vector2(freeCellX + cellSpacing, cellSpacing);
				stockView.DisplayType = PileView.Display.Tableau;
				stockView.CardFacing = PileView.Facing.FaceDown;

				var rootView = supplyView.GetPileView("Root");
				// The subtraction gives (99, 99.39), far beyond the coordinates used for the other
				// piles; the root view also takes no interaction.
				rootView.LogicalScreenPos = new Vector2(0.0f, 0.39f) - new Vector2(-99f, -99f);
				rootView.DefaultPileSpacing = new Vector2(0.0f, 0.0f);
				rootView.CardFacing = PileView.Facing.FaceDownPartViewed;
				rootView.PileMode = PileView.Layout.Single;
				rootView.InteractionMode = PileView.Interaction.None;
			}
			else
			{
				// Eight columns 0.125 apart, symmetric about zero, so the outermost column is at
				// ±0.4375, or ±0.371875 after the 0.85 shrink.
				float[] tableauXPosArr = new float[] { -0.4375f * pileScale, -0.3125f * pileScale, -0.1875f * pileScale, -0.0625f * pileScale, 0.0625f * pileScale, 0.1875f * pileScale, 0.3125f * pileScale, 0.4375f * pileScale };
				
				for(int arrIdx = 0; arrIdx < 8; arrIdx++)
				{
					var pileView = supplyView.GetPileView("Tableau" + arrIdx);
					
					pileView.CardFacing = PileView.Facing.FaceUp;
					// Cards drop downward in each column by a fixed y step, within 97 percent of
					// the available height.
					pileView.PileMode = PileView.Layout.Drop;
					pileView.DefaultPileSpacing = new Vector2(0.0f, 0.22966507f);
					pileView.LogicalScreenPos = new Vector2(tableauXPosArr[arrIdx], -0.099999994f);
					pileView.InteractionMode = PileView.Interaction.AcceptRelease;
					pileView.DisplayType = PileView.Display.Tableau;
					pileView.HeightLimit = 0.97f;
					pileView.ScaleX = 1f;
					pileView.ScaleY = 1f;
					
					// Keyboard navigation configuration.
					
					pileView.KeyboardMode = PileView.KeyboardModes.Vertical | PileView.KeyboardModes.Horizontal;
					// Shift+Tab from any column jumps to the first foundation.
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.ShiftTab, supplyView.GetPileView("Foundation0"));
					
					if(arrIdx > 0)
					{
						// Up and Down step between neighbouring columns; Tableau0 has no Up and
						// Tableau7 has no Down, so vertical movement does not wrap here.
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Up, supplyView.GetPileView("Tableau" + (arrIdx - 1)));
					}
					
					if(arrIdx < 7)
					{
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Down, supplyView.GetPileView("Tableau" + (arrIdx + 1)));
					}
					
					// Columns 0 to 3 link sideways to the free cell of the same index and columns
					// 4 to 7 to the foundation at index minus 4; Right is left out for column 0
					// and Left is kept for all.
					if(arrIdx < 4)
					{
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Left, supplyView.GetPileView("Free" + arrIdx));
						
						if(arrIdx != 0) pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Right, supplyView.GetPileView("Free" + arrIdx));
					}
					else
					{
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Left, supplyView.GetPileView("Foundation" + (arrIdx - 4)));
						
						if(arrIdx != 7) pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Right, supplyView.GetPileView("Foundation" + (arrIdx - 4)));
					}
				}
				
				supplyView.DefaultKeyboardFocus = supplyView.GetPileView("Tableau0");

				for(int arrIdx = 0; arrIdx < 4; arrIdx++)
				{
					var pileView = supplyView.GetPileView("Free" + arrIdx);
					
					pileView.CardFacing = PileView.Facing.FaceUp;
					pileView.PileMode = PileView.Layout.Single;
					// The free cells sit above the first four columns, shifted left by one cell
					// spacing, while the foundations are shifted right, leaving a gap in the
					// middle of the top row.
					pileView.LogicalScreenPos = new Vector2(tableauXPosArr[arrIdx] - cellSpacing, -0.32999998f);
					pileView.InteractionMode = PileView.Interaction.AcceptRelease;
					pileView.ScaleX = 1f;
					pileView.ScaleY = 1f;
					pileView.DisplayType = PileView.Display.FreeCell;
					pileView.KeyboardMode = PileView.KeyboardModes.Disabled;
					// Tab cycles Free to Foundation0, then to Tableau0, then back to Free via
					// Shift+Tab from the foundations.
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Tab, supplyView.GetPileView("Foundation0"));
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.ShiftTab, supplyView.GetPileView("Tableau0"));

					if(arrIdx > 0)
					{
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Up, supplyView.GetPileView("Free" + (arrIdx - 1)));
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Left, supplyView.GetPileView("Tableau" + arrIdx));
					}
						
					// Down chains Free0 through Free3 and then on to Foundation0, and the
					// foundations' Up chain leads back to Free3, making the eight cells one
					// vertical list.
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Down, arrIdx < 3 ? supplyView.GetPileView("Free" + (arrIdx + 1)) : supplyView.GetPileView("Foundation0"));
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Right, supplyView.GetPileView("Tableau" + arrIdx));
				}

				for(int arrIdx = 0; arrIdx < 4; arrIdx++)
				{
					var pileView = supplyView.GetPileView("Foundation" + arrIdx);
					
					pileView.CardFacing = PileView.Facing.FaceUp;
					pileView.PileMode = PileView.Layout.Single;
					pileView.LogicalScreenPos = new Vector2(tableauXPosArr[arrIdx + 4] + cellSpacing, -0.32999998f);
					pileView.InteractionMode = PileView.Interaction.AcceptRelease;
					pileView.ScaleX = 1f;
					pileView.ScaleY = 1f;
					pileView.DisplayType = foundationSuitArr[arrIdx];
					pileView.KeyboardMode = PileView.KeyboardModes.Disabled;
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Tab, supplyView.GetPileView("Tableau0"));
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.ShiftTab, supplyView.GetPileView("Free0"));
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Up, arrIdx > 0 ?  supplyView.GetPileView("Foundation" + (arrIdx - 1)) : supplyView.GetPileView("Free3"));

					if(arrIdx < 3)
					{
						// Foundation3 is the end of that list, so it gets no Down handler.
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Down, supplyView.GetPileView("Foundation" + (arrIdx + 1)));
					}
						
					if(arrIdx != 3)
					{
						// Left is registered for every foundation but Foundation3; Right always
						// returns to the column below at index plus 4.
						pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Left, supplyView.GetPileView("Tableau" + (arrIdx + 4)));
					}
					
					pileView.Keyboard.RegisterKeypressHandler(KeyboardNavigator.KeyPress.Right, supplyView.GetPileView("Tableau" + (arrIdx + 4)));
				}

				var stockView = supplyView.GetPileView("Stock");
				// In the wide layout the stock sits centred at y = 0.39.
				stockView.LogicalScreenPos = new Vector2(0f, 0.39f);
				stockView.DisplayType = PileView.Display.Tableau;
				stockView.CardFacing = PileView.Facing.FaceDown;

				var rootView = supplyView.GetPileView("Root");
				rootView.LogicalScreenPos = new Vector2(0.0f, 0.39f) - new Vector2(-99f, -99f);
				rootView.DefaultPileSpacing = new Vector2(0.0f, 0.0f);
				rootView.CardFacing = PileView.Facing.FaceDownPartViewed;
				rootView.PileMode = PileView.Layout.Single;
				rootView.InteractionMode = PileView.Interaction.None;
				supplyView.DefaultKeyboardFocus = supplyView.GetPileView("Tableau0");
			}

			// Applied after either branch, so the phone override or the aspect-ratio shrink both
			// take effect.
			supplyView.CardScale = defaultCardScale;
		}
		
		public void LoadGameOptions (Supply supply)
		{
		}
		
		public void SaveGameOptions (Supply supply)
		{
		}
		
		public string[] EndGameStatStrings
		{
			// A single label; GetEndGameStats returns one value at the same position.
			get { return new string[] { "Time" }; }
		}

		public string[] GetEndGameStats()
		{
			// Depends on CreateAuthority having stored an authority first; reports that
			// authority's current time as text.
			return new string[] { _authorityReference.CardSupply.CurrentTime.ToString() };
		}

		public string GameName
		{
			get
			{
				return "FreeCell";
			}
		}

		public string SaveFilename
		{
			get
			{
				// A fixed name identifying this game's saved state.
				return "FREECELL_SAVE_FILE";
			}
		}
	}
}
