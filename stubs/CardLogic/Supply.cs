// Stands in for the maker's card supply: the game's piles and cards, its deck seed and its clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torrarex.CardLogic
{
	public class Supply
	{
		private readonly List<Pile> _piles = new List<Pile>();
		private readonly Stopwatch _clock = new Stopwatch();

		internal readonly List<Card> Cards = new List<Card>();

		public Supply(IGameAuthority authority)
		{
			Authority = authority;
		}

		public IGameAuthority Authority { get; }
		public int? DeckSeed { get; set; }
		public bool EnforceGameRules { get; set; } = true;

		public int Count
		{
			get { return Cards.Count; }
		}

		// Whole seconds since the clock started.
		public TimeSpan CurrentTime
		{
			get { return TimeSpan.FromSeconds((int)_clock.Elapsed.TotalSeconds); }
		}

		public Pile AddPile(string name)
		{
			var pile = new Pile(name, this);
			_piles.Add(pile);
			return pile;
		}

		public Pile GetPile(string name)
		{
			return _piles.Find(pile => pile.Name == name);
		}

		public List<Pile> GetPileList()
		{
			return _piles;
		}

		public List<Card> GetCardList()
		{
			return Cards;
		}

		public void StartClock()
		{
			_clock.Restart();
		}
	}
}
