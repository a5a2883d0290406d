// Stand-in for the Godot engine: resources and their loader. res:// is the working directory; .tres
// text resources become instances of their script class, existing .png files Texture2D, and .tscn
// paths the PackedScene registered for them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Godot
{
	public class Resource : GodotObject
	{
		public string ResourcePath { get; set; } = "";
	}

	public class Texture2D : Resource { }

	public class Shader : Resource { }

	public class Material : Resource { }

	public class ShaderMaterial : Material
	{
		private readonly Dictionary<string, Variant> _parameters = new();

		public void SetShaderParameter(string param, Variant value) => _parameters[param] = value;

		public Variant GetShaderParameter(string param) => _parameters.TryGetValue(param, out var value) ? value : default;
	}

	/// <summary>A scene: the example registers how to build its node tree.</summary>
	public class PackedScene : Resource
	{
		private static readonly Dictionary<string, PackedScene> Registered = new();
		private Func<Node> _build;

		public static void Register(string path, Func<Node> build) =>
			Registered[path] = new PackedScene { _build = build, ResourcePath = path };

		internal static PackedScene Find(string path) => Registered.GetValueOrDefault(path);

		public Node Instantiate() => _build();

		public T Instantiate<T>() where T : class => (T)(object)Instantiate();
	}

	public static class ResourceLoader
	{
		/// <summary>
		/// This stub loads only .tscn paths registered through PackedScene.Register, existing .png
		/// files (as a Texture2D without image data) and .tres files that name a script_class.
		/// Godot loads any resource type it supports.
		/// </summary>
		public static Resource Load(string path)
		{
			string file = path.StartsWith("res://") ? path.Substring(6) : path;
			Resource resource = null;
			if (file.EndsWith(".tscn"))
				resource = PackedScene.Find("res://" + file);
			else if (File.Exists(file) && file.EndsWith(".png"))
				resource = new Texture2D { ResourcePath = path };
			else if (File.Exists(file) && file.EndsWith(".tres"))
				resource = new TextResource(File.ReadAllText(file)).Build(path);
			if (resource == null)
				GD.PushError($"Cannot load resource \"{path}\".");
			return resource;
		}
	}

	/// <summary>
	/// Reads Godot's text resource format: the header's script_class and the [resource] section's
	/// values (strings, numbers, bools, Color(...), typed Array[...](...), Dictionary[...](...)).
	/// </summary>
	internal class TextResource
	{
		private readonly string _text;
		private int _pos;

		public TextResource(string text) => _text = text;

		public Resource Build(string path)
		{
			// A .tres without a script_class, or one naming no Resource type, gives null here,
			// where Godot builds the type its header names.
			var header = _text.Substring(0, _text.IndexOf(']') + 1);
			int start = header.IndexOf("script_class=\"", StringComparison.Ordinal);
			if (start < 0)
				return null;
			start += "script_class=\"".Length;
			var className = header.Substring(start, header.IndexOf('"', start) - start);
			var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
			if (type == null || !typeof(Resource).IsAssignableFrom(type))
				return null;
			var resource = (Resource)Activator.CreateInstance(type);
			resource.ResourcePath = path;

			_pos = _text.IndexOf("[resource]", StringComparison.Ordinal) + "[resource]".Length;
			while (true)
			{
				SkipSpace();
				if (_pos >= _text.Length || _text[_pos] == '[')
					break;
				var key = Identifier();
				SkipSpace();
				_pos++; // '='
				var value = Value();
				if (key != "script")
					resource.Set(key, Variant.From(value));
			}
			return resource;
		}

		private void SkipSpace()
		{
			while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
				_pos++;
		}

		private string Identifier()
		{
			int start = _pos;
			while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_' || _text[_pos] == '/'))
				_pos++;
			return _text.Substring(start, _pos - start);
		}

		private object Value()
		{
			SkipSpace();
			char c = _text[_pos];
			if (c == '"')
				return String();
			if (c == '[')
				return List(']').ToList();
			if (c == '{')
			{
				var map = new Dictionary<object, object>();
				var items = List('}');
				for (int i = 0; i + 1 < items.Count; i += 2)
					map[items[i]] = items[i + 1];
				return map;
			}
			if (c == '-' || char.IsDigit(c))
			{
				int start = _pos++;
				while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || "._eE-".Contains(_text[_pos])))
					_pos++;
				var number = _text.Substring(start, _pos - start);
				return long.TryParse(number, out var whole) ? whole : double.Parse(number, CultureInfo.InvariantCulture);
			}
			var name = Identifier();
			if (name == "true" || name == "false")
				return name == "true";
			for (int depth = 0; _pos < _text.Length && (depth > 0 || _text[_pos] == '['); _pos++)
				depth += _text[_pos] == '[' ? 1 : _text[_pos] == ']' ? -1 : 0; // type arguments such as [String]
			if (_pos >= _text.Length || _text[_pos] != '(')
				return null;
			var args = List(')');
			// Only the Color, Array and Dictionary constructors are read here. Others, such as
			// Vector2 or ExtResource, give null, where Godot turns them into values.
			if (name == "Color")
				return new Color(Convert.ToSingle(args[0]), Convert.ToSingle(args[1]), Convert.ToSingle(args[2]), args.Count > 3 ? Convert.ToSingle(args[3]) : 1f);
			return name.StartsWith("Array") || name.StartsWith("Dictionary") ? args.FirstOrDefault() : null;
		}

		/// <summary>Values up to the closing bracket, separated by commas (and colons in a dictionary).</summary>
		private List<object> List(char close)
		{
			var items = new List<object>();
			_pos++;
			while (true)
			{
				SkipSpace();
				if (_text[_pos] == close)
				{
					_pos++;
					return items;
				}
				if (_text[_pos] == ',' || _text[_pos] == ':')
				{
					_pos++;
					continue;
				}
				items.Add(Value());
			}
		}

		private string String()
		{
			var text = new StringBuilder();
			for (_pos++; _text[_pos] != '"'; _pos++)
			{
				if (_text[_pos] == '\\')
				{
					_pos++;
					text.Append(_text[_pos] == 'n' ? '\n' : _text[_pos]);
				}
				else
					text.Append(_text[_pos]);
			}
			_pos++;
			return text.ToString();
		}
	}
}
