// Stand-in for the Godot engine: vectors, colours, maths, random numbers, clock and GD.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Godot
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 Zero => new Vector2(0, 0);
		public static Vector2 One => new Vector2(1, 1);

		public readonly float Length() => MathF.Sqrt(X * X + Y * Y);

		public readonly Vector2 Normalized()
		{
			float length = Length();
			return length == 0 ? Zero : this / length;
		}

		public readonly float DistanceTo(Vector2 to) => (to - this).Length();

		public readonly Vector2 Lerp(Vector2 to, float weight) => this + (to - this) * weight;

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
		public static Vector2 operator *(Vector2 v, float s) => new Vector2(v.X * s, v.Y * s);
		public static Vector2 operator /(Vector2 v, float s) => new Vector2(v.X / s, v.Y / s);
		public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
		public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

		public readonly bool Equals(Vector2 other) => X == other.X && Y == other.Y;
		public override readonly bool Equals(object obj) => obj is Vector2 v && Equals(v);
		public override readonly int GetHashCode() => HashCode.Combine(X, Y);
		public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X}, {Y})");
	}

	public struct Color : IEquatable<Color>
	{
		public float R;
		public float G;
		public float B;
		public float A;

		public Color(float r, float g, float b, float a = 1f)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>From "rrggbb" or "rrggbbaa", with or without a leading '#'.</summary>
		public Color(string code)
		{
			// Godot also accepts three- and four-digit codes and colour names, which this stub
			// does not read.
			code = code.TrimStart('#');
			float Channel(int i) => int.Parse(code.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
			R = Channel(0);
			G = Channel(1);
			B = Channel(2);
			A = code.Length >= 8 ? Channel(3) : 1f;
		}

		public readonly Color Lerp(Color to, float weight) =>
			new Color(R + (to.R - R) * weight, G + (to.G - G) * weight, B + (to.B - B) * weight, A + (to.A - A) * weight);

		public static Color operator *(Color a, Color b) => new Color(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);

		public readonly bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
		public override readonly bool Equals(object obj) => obj is Color c && Equals(c);
		public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
		public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({R:0.###}, {G:0.###}, {B:0.###}, {A:0.###})");
	}

	public static class Colors
	{
		public static readonly Color Aqua = new Color("00ffff");
		public static readonly Color Crimson = new Color("dc143c");
		public static readonly Color ForestGreen = new Color("228b22");
		public static readonly Color Red = new Color("ff0000");
		public static readonly Color White = new Color("ffffff");
		public static readonly Color WhiteSmoke = new Color("f5f5f5");
	}

	public static class Mathf
	{
		public static float Max(float a, float b) => Math.Max(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Exp(float s) => MathF.Exp(s);
		public static float Sin(float s) => MathF.Sin(s);
		public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
		public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
	}

	public class RandomNumberGenerator : GodotObject
	{
		private ulong _seed;
		private Random _random = new Random();

		public ulong Seed
		{
			get => _seed;
			set
			{
				_seed = value;
				// System.Random stands in for Godot's generator, so the same seed gives a
				// different sequence than in Godot.
				_random = new Random(unchecked((int)(value ^ (value >> 32))));
			}
		}

		/// <summary>Seeds from the global generator, so GD.Seed makes it repeatable.</summary>
		public void Randomize() => Seed = (ulong)GD.Random.NextInt64();

		public int RandiRange(int from, int to) => _random.Next(from, to + 1);

		public float RandfRange(float from, float to) => from + (float)_random.NextDouble() * (to - from);
	}

	public static class Time
	{
		/// <summary>
		/// The count starts at the first use of Time, whereas Godot counts from engine start.
		/// </summary>
		private static readonly Stopwatch Clock = Stopwatch.StartNew();

		public static ulong GetTicksUsec() => (ulong)(Clock.ElapsedTicks * 1_000_000 / Stopwatch.Frequency);
	}

	public static class GD
	{
		internal static Random Random = new Random();

		public static void Print(params object[] what) => Console.WriteLine(Join(what));

		public static void PrintErr(params object[] what) => Console.Error.WriteLine(Join(what));

		public static void PushError(params object[] what) => Console.Error.WriteLine("ERROR: " + Join(what));

		public static Resource Load(string path) => ResourceLoader.Load(path);

		public static T Load<T>(string path) where T : class => (T)(object)ResourceLoader.Load(path);

		public static float Randf() => (float)Random.NextDouble();

		public static void Seed(ulong seed) => Random = new Random(unchecked((int)(seed ^ (seed >> 32))));

		private static string Join(object[] what) => string.Concat(what.Select(w => Str(w, false)));

		/// <summary>A value as the engine prints it; strings inside collections are quoted.</summary>
		internal static string Str(object value, bool quoted) => value switch
		{
			null => "<null>",
			string s => quoted ? "\"" + s + "\"" : s,
			bool b => b ? "true" : "false",
			IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
			_ => value.ToString()
		};
	}
}
