// Stands in for the maker's game authority contracts, which each game implements with its own rules.
using System;

namespace Torrarex.CardLogic
{
	public interface IGameAuthority
	{
		Supply CardSupply { get; }
		bool IsChallenge { get; }
		bool IsGameWon { get; }
		bool IsActionAllowed(CardAction action);
		bool CanPickupCard(Card card);
		CardAction Deal();
		event EventHandler<TipEventArgs> TipTriggered;
	}

	public interface IChallengeDefinition
	{
		IGameAuthority ConstructAuthority();
	}

	public class TipEventArgs : EventArgs
	{
		public TipEventArgs(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}
