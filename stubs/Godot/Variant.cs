// Stand-in for the Godot engine: Variant, the engine's value box, and the conversions the game uses.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace Godot
{
	public readonly struct Variant
	{
		public enum Type { Nil, Bool, Int, Float, String, Vector2, Color, Object }

		public Variant(object value) => Obj = value;

		public object Obj { get; }

		/// <summary>
		/// Arrays, dictionaries and other engine types all report Object here, whereas Godot gives
		/// them types of their own.
		/// </summary>
		public Type VariantType => Obj switch
		{
			null => Type.Nil,
			bool => Type.Bool,
			int or long => Type.Int,
			float or double => Type.Float,
			string => Type.String,
			Vector2 => Type.Vector2,
			Color => Type.Color,
			_ => Type.Object
		};

		public static Variant From<T>(T value) => new Variant(value);

		public static implicit operator Variant(bool value) => new Variant(value);
		public static implicit operator Variant(int value) => new Variant(value);
		public static implicit operator Variant(float value) => new Variant(value);
		public static implicit operator Variant(Color value) => new Variant(value);
		public static implicit operator Variant(GodotObject value) => new Variant(value);

		public static explicit operator bool(Variant value) => (bool)ConvertTo(value.Obj, typeof(bool));

		public override string ToString() => GD.Str(Obj, false);

		/// <summary>
		/// Converts a value to a member's or parameter's type: numbers between number types, lists and
		/// maps (as read from resource files) into Godot collections.
		/// </summary>
		internal static object ConvertTo(object value, System.Type type)
		{
			if (type == typeof(Variant))
				return new Variant(value);
			if (value is Variant v)
				value = v.Obj;
			if (value == null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value))
				return value;
			if (value is IConvertible && (type.IsPrimitive || type.IsEnum))
				return type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			if (type.IsGenericType && value is IEnumerable items)
			{
				var result = Activator.CreateInstance(type);
				var args = type.GetGenericArguments();
				if (value is IDictionary map && args.Length == 2)
				{
					var indexer = type.GetProperty("Item");
					foreach (DictionaryEntry entry in map)
						indexer.SetValue(result, ConvertTo(entry.Value, args[1]), new[] { ConvertTo(entry.Key, args[0]) });
				}
				else
				{
					var add = type.GetMethod("Add");
					foreach (var item in items.Cast<object>())
						add.Invoke(result, new[] { ConvertTo(item, args[0]) });
				}
				return result;
			}
			return value;
		}
	}
}
