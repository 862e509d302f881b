// Stands in for the maker's tween engine: the host calls Update to run each tween's steps in order, as the engine's frame loop would.
using System;
using System.Collections.Generic;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Scenes.Nodes;

namespace Torrarex.GameEngine.Tween
{
	public delegate float Ease(float t);

	public enum TweenableProperty
	{
	}

	public static class Cubic
	{
		public static float EaseOut(float t)
		{
			return 1 - (1 - t) * (1 - t) * (1 - t);
		}
	}

	public static class Quintic
	{
		public static float EaseOut(float t)
		{
			return 1 - (float)Math.Pow(1 - t, 5);
		}
	}

	public class TweenEventArgs : EventArgs
	{
		public TweenEventArgs(object data)
		{
			Data = data;
		}

		public object Data { get; }
	}

	public class Tween
	{
		public delegate void SetPropertyFunc<T>(T value);
		public delegate T GetPropertyFunc<T>();

		// One part of a step: Begin runs when the step starts, Apply with the eased progress on each update.
		private class Part
		{
			public float Seconds;
			public Action Begin;
			public Action<float> Apply;
			public bool Begun;
		}

		private static readonly List<Tween> _running = new List<Tween>();

		private readonly SceneNode _node;
		private readonly List<List<Part>> _steps = new List<List<Part>> { new List<Part>() };
		private int _step;
		private float _elapsed;

		public event EventHandler<TweenEventArgs> Completed;

		private Tween(SceneNode node)
		{
			_node = node;
		}

		public static Tween Start(SceneNode node)
		{
			var tween = new Tween(node);
			_running.Add(tween);
			return tween;
		}

		public static List<Tween> GetTweens(SceneNode node)
		{
			return _running.FindAll(tween => tween._node == node);
		}

		// Runs every tween on by that many seconds; says whether any still run.
		public static bool Update(float seconds)
		{
			foreach (Tween tween in _running.ToArray())
			{
				if (tween.Advance(seconds))
				{
					_running.Remove(tween);
					tween.Completed?.Invoke(tween, new TweenEventArgs(tween._node));
				}
			}

			return _running.Count > 0;
		}

		private bool Advance(float seconds)
		{
			while (_step < _steps.Count)
			{
				List<Part> step = _steps[_step];
				float length = 0;

				foreach (Part part in step.ToArray())
				{
					if (!part.Begun)
					{
						part.Begun = true;
						part.Begin?.Invoke();
					}

					length = Math.Max(length, part.Seconds);
				}

				_elapsed += seconds;

				foreach (Part part in step)
				{
					part.Apply?.Invoke(part.Seconds > 0 ? Math.Min(1, _elapsed / part.Seconds) : 1);
				}

				if (_elapsed < length)
				{
					return false;
				}

				seconds = _elapsed - length;
				_elapsed = 0;
				_step++;
			}

			return true;
		}

		private Tween Add(float seconds, Action begin, Action<float> apply)
		{
			_steps[_steps.Count - 1].Add(new Part { Seconds = seconds, Begin = begin, Apply = apply });
			return this;
		}

		private Tween To(float seconds, Ease ease, Action start, Action<float> apply)
		{
			return Add(seconds, start, t => apply(ease == null ? t : ease(t)));
		}

		private static float Lerp(float from, float to, float t)
		{
			return from + (to - from) * t;
		}

		private static Vector3 Lerp(Vector3 from, Vector3 to, float t)
		{
			return new Vector3(Lerp(from.X, to.X, t), Lerp(from.Y, to.Y, t), Lerp(from.Z, to.Z, t));
		}

		public Tween Then()
		{
			_steps.Add(new List<Part>());
			return this;
		}

		public Tween And()
		{
			return this;
		}

		public Tween Wait(float seconds)
		{
			return Add(seconds, null, null);
		}

		public Tween MoveTo(Vector3 position, float seconds, Ease ease = null)
		{
			Vector3 from = default;
			return To(seconds, ease, () => from = _node.Position, t => _node.Position = Lerp(from, position, t));
		}

		public Tween ScaleTo(Vector3 scale, float seconds, Ease ease = null)
		{
			Vector3 from = default;
			return To(seconds, ease, () => from = _node.Scale, t => _node.Scale = Lerp(from, scale, t));
		}

		public Tween FadeTo(float alpha, float seconds, Ease ease = null)
		{
			float from = 0;
			return To(seconds, ease, () => from = _node.Alpha, t => _node.Alpha = Lerp(from, alpha, t));
		}

		public Tween CustomTo(SetPropertyFunc<float> set, GetPropertyFunc<float> get, float target, float seconds, Ease ease = null)
		{
			float from = 0;
			return To(seconds, ease, () => from = get(), t => set(Lerp(from, target, t)));
		}

		public Tween Call(Action action)
		{
			return Add(0, action, null);
		}

		public Tween Call(Action<ISceneNode> action)
		{
			return Add(0, () => action(_node), null);
		}
	}
}
