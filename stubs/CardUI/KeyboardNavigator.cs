// Stands in for the maker's keyboard navigator: it keeps which pile each key leads to from a pile.
using System.Collections.Generic;

namespace Torrarex.CardUI
{
	public class KeyboardNavigator
	{
		public enum KeyPress
		{
			Left,
			Right,
			Up,
			Down,
			Tab,
			ShiftTab
		}

		private readonly Dictionary<KeyPress, PileView> _handlers = new Dictionary<KeyPress, PileView>();

		public void RegisterKeypressHandler(KeyPress key, PileView target)
		{
			_handlers[key] = target;
		}

		public void ResetKeypressHandlers()
		{
			_handlers.Clear();
		}

		// The pile that the key leads to, or null.
		public PileView Target(KeyPress key)
		{
			return _handlers.GetValueOrDefault(key);
		}
	}
}
