// Stands in for the maker's engine managers: nothing is drawn; a sound is written to the console, which is how a player hears it here.
using System;
using System.Diagnostics;

namespace Torrarex.GameEngine.Core
{
	public static class EngineManagers
	{
		public static DisplayManager Display { get; } = new DisplayManager();
		public static SoundManager Sounds { get; } = new SoundManager();
		public static TimeManager Time { get; } = new TimeManager();
		public static float TimeScale { get; set; } = 1;

		public class DisplayManager
		{
			public int Width { get; set; } = 1920;
			public int Height { get; set; } = 1080;
		}

		public class SoundManager
		{
			public void PlaySound(string name)
			{
				Console.WriteLine("sound: " + name);
			}

			public void StopSound(string name)
			{
				Console.WriteLine("sound stopped: " + name);
			}
		}

		public class TimeManager
		{
			private readonly Stopwatch _clock = Stopwatch.StartNew();

			public TimeSpan TotalGameTime
			{
				get { return _clock.Elapsed; }
			}
		}
	}
}

namespace Torrarex.GameEngine.Rendering
{
	public interface IRenderManager
	{
	}
}
