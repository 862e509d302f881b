// Stands in for the maker's engine maths: a matrix holds only a scale and a translation, as nothing rotates here.
namespace Torrarex.GameEngine.Maths
{
	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X - b.X, a.Y - b.Y);
		}
	}

	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float value) : this(value, value, value)
		{
		}

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
		{
			return new Vector3(v.X * m.Scale.X + m.Translation.X, v.Y * m.Scale.Y + m.Translation.Y, v.Z * m.Scale.Z + m.Translation.Z);
		}

		public static Vector3 TransformNormal(Vector3 v, Matrix m)
		{
			return new Vector3(v.X * m.Scale.X, v.Y * m.Scale.Y, v.Z * m.Scale.Z);
		}
	}

	public struct Quaternion
	{
	}

	public struct Matrix
	{
		internal Vector3 Scale;
		internal Vector3 Translation;

		internal Matrix(Vector3 scale, Vector3 translation)
		{
			Scale = scale;
			Translation = translation;
		}

		// The child's transform followed by this one.
		internal Matrix Combine(Matrix child)
		{
			return new Matrix(Vector3.TransformNormal(child.Scale, this), Vector3.TransformCoordinate(child.Translation, this));
		}

		internal Matrix Inverse()
		{
			var scale = new Vector3(1 / Scale.X, 1 / Scale.Y, 1 / Scale.Z);
			return new Matrix(scale, new Vector3(-Translation.X * scale.X, -Translation.Y * scale.Y, -Translation.Z * scale.Z));
		}

		public void Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
		{
			scale = Scale;
			rotation = new Quaternion();
			translation = Translation;
		}
	}
}
