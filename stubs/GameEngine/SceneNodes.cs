// Stands in for the maker's scene graph: nodes keep their place, scale and fade, and nothing is drawn.
using System.Collections.Generic;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Scenes.Nodes
{
	public interface ISceneNode
	{
		SceneNode Parent { get; }
	}

	public class SceneNode : ISceneNode
	{
		public SceneNode Parent { get; private set; }
		public List<SceneNode> Children { get; } = new List<SceneNode>();
		public Vector3 Position { get; set; }
		public Vector3 Scale { get; set; } = new Vector3(1);
		public float Alpha { get; set; } = 1;
		public bool InputEnabled { get; set; }

		public float Z
		{
			get { return Position.Z; }
		}

		public float ScaleUniform
		{
			set { Scale = new Vector3(value); }
		}

		public Matrix SceneTransform
		{
			get
			{
				var local = new Matrix(Scale, Position);
				return Parent == null ? local : Parent.SceneTransform.Combine(local);
			}
		}

		public Matrix InverseSceneTransform
		{
			get { return SceneTransform.Inverse(); }
		}

		public void SetPosition(Vector3 position)
		{
			Position = position;
		}

		public void SetScale(Vector3 scale)
		{
			Scale = scale;
		}

		public Vector3 ToGlobal(Vector3 local)
		{
			return Vector3.TransformCoordinate(local, SceneTransform);
		}

		public void AddChildAt(SceneNode node, int index)
		{
			node.Parent?.RemoveChild(node);
			Children.Insert(index, node);
			node.Parent = this;
		}

		public void RemoveChild(ISceneNode node)
		{
			if (Children.Remove(node as SceneNode))
			{
				(node as SceneNode).Parent = null;
			}
		}
	}

	public class SpriteNode : SceneNode
	{
		// No art is loaded here.
		public SpriteNode(string texture)
		{
		}

		public bool TextureAlphaEnabled { get; set; }
	}
}
