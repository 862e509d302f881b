// Stands in for the maker's card model: cards and piles, enough for the game's rules and the host to read the table.
using System;
using System.Collections.Generic;

namespace Torrarex.CardLogic
{
	public enum CardSuit
	{
		CLUBS,
		DIAMONDS,
		HEARTS,
		SPADES
	}

	public enum CardValue
	{
		ACE = 1,
		TWO,
		THREE,
		FOUR,
		FIVE,
		SIX,
		SEVEN,
		EIGHT,
		NINE,
		TEN,
		JACK,
		QUEEN,
		KING
	}

	public class Card
	{
		// The card is put on top of the pile.
		public Card(CardSuit suit, CardValue value, Pile pile)
		{
			Suit = suit;
			Value = value;
			Pile = pile;
			pile.Cards.Add(this);
			pile.Supply.Cards.Add(this);
		}

		public CardSuit Suit { get; }
		public CardValue Value { get; }
		public Pile Pile { get; internal set; }

		public int ValueNum
		{
			get { return (int)Value; }
		}

		public Supply Supply
		{
			get { return Pile.Supply; }
		}

		public override string ToString()
		{
			string value = Value == CardValue.ACE || Value > CardValue.TEN ? Value.ToString().Substring(0, 1) : ValueNum.ToString();
			return value + Suit.ToString().Substring(0, 1);
		}
	}

	public class Pile
	{
		// Bottom to top.
		internal readonly List<Card> Cards = new List<Card>();

		internal Pile(string name, Supply supply)
		{
			Name = name;
			Supply = supply;
		}

		public string Name { get; }
		public Supply Supply { get; }

		public string Type
		{
			get { return Name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9'); }
		}

		public int Count
		{
			get { return Cards.Count; }
		}

		public bool Empty
		{
			get { return Cards.Count == 0; }
		}

		public Card Top
		{
			get { return NthFromTop(1); }
		}

		// 1 is the top card; null past the bottom.
		public Card NthFromTop(int n)
		{
			return n >= 1 && n <= Cards.Count ? Cards[Cards.Count - n] : null;
		}

		public int GetCardPosFromEnd(Card card)
		{
			return Cards.Count - Cards.IndexOf(card);
		}

		public void Shuffle(Random random)
		{
			for (int i = Cards.Count - 1; i > 0; i--)
			{
				int j = random.Next(i + 1);
				(Cards[i], Cards[j]) = (Cards[j], Cards[i]);
			}
		}
	}
}
