// Stand-in for Unity's value types and maths: Vector2, Vector3, Quaternion (plain Euler angles),
// Color, Rect, Mathf and a seeded Random, so that runs repeat.
namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public static readonly Vector2 zero = new Vector2( 0f, 0f );

		public Vector2( float x, float y ) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;

		public static readonly Vector3 zero = new Vector3( 0f, 0f, 0f );

		public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator *( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }

		public static Vector3 Lerp( Vector3 a, Vector3 b, float t ) { return a + ( b - a ) * Mathf.Clamp( t, 0f, 1f ); }

		public override string ToString() { return string.Format( "({0:F1}, {1:F1}, {2:F1})", x, y, z ); }
	}

	/// <summary>
	/// Only Euler angles are held, with no rotation maths, whereas Unity's Quaternion stores x, y,
	/// z and w.
	/// </summary>
	public struct Quaternion
	{
		public Vector3 eulerAngles;

		public static readonly Quaternion identity = new Quaternion();

		public static Quaternion Euler( float x, float y, float z ) { return new Quaternion { eulerAngles = new Vector3( x, y, z ) }; }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color( float r, float g, float b, float a = 1f ) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect( float x, float y, float width, float height ) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public static class Mathf
	{
		public const float PI = (float)System.Math.PI;

		public static float Sqrt( float f ) { return (float)System.Math.Sqrt( f ); }
		public static float Sin( float f ) { return (float)System.Math.Sin( f ); }
		public static float Cos( float f ) { return (float)System.Math.Cos( f ); }
		public static float Atan2( float y, float x ) { return (float)System.Math.Atan2( y, x ); }
		public static float Floor( float f ) { return (float)System.Math.Floor( f ); }
		public static int RoundToInt( float f ) { return (int)System.Math.Round( f ); }
		public static float Clamp( float v, float min, float max ) { return v < min ? min : v > max ? max : v; }
	}

	public static class Random
	{
		internal static System.Random rng = new System.Random( 1 );

		/// <summary>
		/// NextDouble never returns 1, while Unity's Random.value can, so Range(float) here never
		/// reaches max.
		/// </summary>
		public static float value { get { return (float)rng.NextDouble(); } }

		public static float Range( float min, float max ) { return min + ( max - min ) * value; }

		public static int Range( int min, int max ) { return max > min ? rng.Next( min, max ) : min; }
	}
}
