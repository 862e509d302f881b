// Stands in for the maker's card views contracts: the members through which the collection's shell drives a game.
using System;
using System.Collections.Generic;
using Torrarex.CardLogic;
using Torrarex.GameEngine.Rendering;

namespace Torrarex.CardUI
{
	public delegate void AnimationCompletionDelegate(CardAction action);
	public delegate void ShuffleFinishedDelegate();

	public interface IGameTemplate
	{
		IGameAuthority CreateAuthority(IChallengeDefinition challenge);
		IGameInputInterpreter CreateInputInterpreter(IGameAuthority authority);
		ICardAnimator CreateCardAnimator(SupplyView supplyView);
		void DoLayoutPiles(IRenderManager renderManager, SupplyView supplyView);
		string[] EndGameStatStrings { get; }
		string[] GetEndGameStats();
		string GameName { get; }
	}

	public interface IGameInputInterpreter
	{
		CardAction ClickCard(CardView cardClicked, bool rightClicked);
		CardAction ClickEmptyPile(PileView pileClicked);
		void ClickOutside();
		bool Drag(CardView cardDragged, float distance);
		CardAction Drop(CardView cardDropped, List<PileView> dropPiles);
		void NotifyCardsMoved();
	}

	public interface ICardAnimator
	{
		event ShuffleFinishedDelegate OnShuffleFinished;
		void BeginShuffleAnimation();
		void BeginAnimation(CardAction action, bool isUndoing);
		void ContinueAnimation(CardAction action, int opNum);
		void EndAnimation(CardAction action, AnimationCompletionDelegate callThisWhenFinished);
		void TriggerWinAnimation(Action endAnimationCallback);
		bool ShouldShowEndingPopup();
	}

	public interface IGameEndAnimator
	{
		void BeginAnimation(Action endAnimationCallback, object arg1, object arg2, bool arg3);
		void EndAnimation();
		bool ShouldShowEndingPopup();
	}
}
