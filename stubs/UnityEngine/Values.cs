// Stand-in for the Unity engine's value types (vectors, colours, rects, Hash128): plain data with the
// operations the project's files use.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
	}

	[Serializable]
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		public override string ToString()
		{
			return ToString("F1");
		}

		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x.ToString(format, CultureInfo.InvariantCulture), y.ToString(format, CultureInfo.InvariantCulture), z.ToString(format, CultureInfo.InvariantCulture));
		}
	}

	[Serializable]
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		/// <summary>
		/// The point turned by the rotation: v + 2w(q x v) + 2q x (q x v).
		/// </summary>
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			float lX = 2f * (q.y * v.z - q.z * v.y);
			float lY = 2f * (q.z * v.x - q.x * v.z);
			float lZ = 2f * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * lX + q.y * lZ - q.z * lY,
				v.y + q.w * lY + q.z * lX - q.x * lZ,
				v.z + q.w * lZ + q.x * lY - q.y * lX);
		}

		/// <summary>
		/// Degrees in 0..360, rotation order Z, X, Y as in Unity.
		/// </summary>
		public Vector3 eulerAngles
		{
			get
			{
				float lSinX = 2f * (w * x - y * z);
				float lX = Math.Abs(lSinX) >= 1f ? (float)(Math.PI / 2 * Math.Sign(lSinX)) : (float)Math.Asin(lSinX);
				float lY = (float)Math.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y));
				float lZ = (float)Math.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z));
				return new Vector3(Degrees(lX), Degrees(lY), Degrees(lZ));
			}
		}

		private static float Degrees(float lRadians)
		{
			float lDegrees = lRadians * 180f / (float)Math.PI;
			return lDegrees < 0f ? lDegrees + 360f : lDegrees;
		}
	}

	public struct Matrix4x4
	{
		public Vector3 m_Translation;
		public Quaternion m_Rotation;
		public Vector3 m_Scale;

		/// <summary>
		/// Keeps the three parts as given and builds no matrix entries, whereas Unity's Matrix4x4
		/// holds the sixteen values m00 to m33.
		/// </summary>
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			return new Matrix4x4 { m_Translation = pos, m_Rotation = q, m_Scale = s };
		}
	}

	[Serializable]
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public float yMax { get { return y + height; } }
	}

	[Serializable]
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1f, 1f, 1f); } }
		public static Color red { get { return new Color(1f, 0f, 0f); } }
		public static Color green { get { return new Color(0f, 1f, 0f); } }
		public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f); } }
		public static Color magenta { get { return new Color(1f, 0f, 1f); } }

		public static Color operator *(Color c, float f) { return new Color(c.r * f, c.g * f, c.b * f, c.a * f); }
	}

	[Serializable]
	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		private static byte ToByte(float lValue)
		{
			return (byte)Math.Round(Math.Clamp(lValue, 0f, 1f) * 255f);
		}

		public static implicit operator Color32(Color c) { return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a)); }
		public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }

		public override string ToString()
		{
			return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a);
		}
	}

	/// <summary>
	/// 128 bits written as 32 hex digits in byte order; Parse reads them back the same way.
	/// </summary>
	[Serializable]
	public struct Hash128 : IEquatable<Hash128>
	{
		private ulong m_High;
		private ulong m_Low;

		public static Hash128 Parse(string hashString)
		{
			string lHex = (hashString ?? "").PadRight(32, '0').Substring(0, 32);
			return new Hash128
			{
				m_High = ulong.Parse(lHex.Substring(0, 16), NumberStyles.HexNumber),
				m_Low = ulong.Parse(lHex.Substring(16, 16), NumberStyles.HexNumber)
			};
		}

		public bool Equals(Hash128 other) { return m_High == other.m_High && m_Low == other.m_Low; }
		public override bool Equals(object obj) { return obj is Hash128 && Equals((Hash128)obj); }
		public override int GetHashCode() { return HashCode.Combine(m_High, m_Low); }
		public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
		public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }

		public override string ToString()
		{
			return m_High.ToString("x16") + m_Low.ToString("x16");
		}
	}

	public static class Mathf
	{
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
	}

	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;
	}
}
