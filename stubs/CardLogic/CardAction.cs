// Stands in for the maker's card actions: a move is parsed from words, performed, undone, and allowed by the game's authority.
using System.Collections.Generic;

namespace Torrarex.CardLogic
{
	public class CardOp
	{
		public enum Op
		{
			MOVE
		}

		public enum eMoveParams
		{
			FROM_PILE,
			TO_PILE,
			NUM_CARDS
		}

		private readonly Pile _from;
		private readonly Pile _to;
		private readonly int _count;

		public CardOp(Pile from, Pile to, int count)
		{
			_from = from;
			_to = to;
			_count = count;
		}

		public Op Opcode
		{
			get { return Op.MOVE; }
		}

		public Pile GetPile(eMoveParams param)
		{
			return param == eMoveParams.FROM_PILE ? _from : _to;
		}

		public int GetNumber(eMoveParams param)
		{
			return _count;
		}

		public void Perform()
		{
			Move(_from, _to);
		}

		public void Undo()
		{
			Move(_to, _from);
		}

		// Moves the top cards, keeping their order.
		private void Move(Pile from, Pile to)
		{
			List<Card> cards = from.Cards.GetRange(from.Count - _count, _count);
			from.Cards.RemoveRange(from.Count - _count, _count);
			to.Cards.AddRange(cards);
			cards.ForEach(card => card.Pile = to);
		}
	}

	public class CardAction
	{
		private readonly Supply _supply;

		public CardAction(Supply supply)
		{
			_supply = supply;
		}

		public List<CardOp> Ops { get; } = new List<CardOp>();

		// "noop" or "move FROM TO N"; replaces what the action held.
		public void Parse(params string[] words)
		{
			Ops.Clear();

			if (words[0] == "move")
			{
				Ops.Add(new CardOp(_supply.GetPile(words[1]), _supply.GetPile(words[2]), int.Parse(words[3])));
			}
		}

		public bool IsAllowed()
		{
			return Ops.Count > 0 && (!_supply.EnforceGameRules || _supply.Authority.IsActionAllowed(this));
		}
	}
}
