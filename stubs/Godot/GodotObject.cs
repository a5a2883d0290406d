// Stand-in for the Godot engine: objects, meta, exported members and signals.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ExportAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Delegate)]
	public class SignalAttribute : Attribute { }

	/// <summary>A method of an object, called by name when a signal fires.</summary>
	public readonly struct Callable
	{
		public Callable(GodotObject target, string method)
		{
			Target = target;
			Method = method;
		}

		public GodotObject Target { get; }
		public string Method { get; }
	}

	public class GodotObject
	{
		public class SignalName { }

		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private readonly Dictionary<string, Variant> _meta = new();
		private readonly Dictionary<string, List<object>> _connections = new();
		internal bool Freed;

		public void SetMeta(string name, Variant value) => _meta[name] = value;

		public Variant GetMeta(string name, Variant @default = default) => _meta.TryGetValue(name, out var v) ? v : @default;

		public bool HasMeta(string name) => _meta.ContainsKey(name);

		/// <summary>Sets a field or property by name, as a scene or resource file sets exported values.</summary>
		public void Set(string property, Variant value)
		{
			// Reaches any field or property by its C# name, private or not; Godot's Set reaches
			// only properties the engine knows, such as exported ones.
			for (var type = GetType(); type != null; type = type.BaseType)
			{
				var field = type.GetField(property, Members | BindingFlags.DeclaredOnly);
				if (field != null)
				{
					field.SetValue(this, Variant.ConvertTo(value.Obj, field.FieldType));
					return;
				}
				var prop = type.GetProperty(property, Members | BindingFlags.DeclaredOnly);
				if (prop != null && prop.CanWrite)
				{
					prop.SetValue(this, Variant.ConvertTo(value.Obj, prop.PropertyType));
					return;
				}
			}
			GD.PushError($"Property '{property}' not found on {GetType().Name}.");
		}

		/// <summary>
		/// Godot returns an Error and refuses a second identical connection; this stub returns
		/// nothing and adds the duplicate, so it runs once per copy on emit.
		/// </summary>
		public void Connect(string signal, Callable callable) => Handlers(signal).Add(callable);

		protected void AddSignalHandler(string signal, Delegate handler) => Handlers(signal).Add(handler);

		protected void RemoveSignalHandler(string signal, Delegate handler) => Handlers(signal).Remove(handler);

		internal bool HasConnections(string signal) => _connections.TryGetValue(signal, out var list) && list.Count > 0;

		private List<object> Handlers(string signal)
		{
			if (!_connections.TryGetValue(signal, out var list))
				_connections[signal] = list = new List<object>();
			return list;
		}

		public void EmitSignal(string signal, params Variant[] args)
		{
			foreach (var handler in Handlers(signal).ToList())
			{
				object target;
				MethodInfo method;
				if (handler is Action<Variant[]> awaiter)
				{
					SceneTree.Guard(() => awaiter(args));
					continue;
				}
				if (handler is Delegate d)
				{
					target = d.Target;
					method = d.Method;
				}
				else
				{
					var c = (Callable)handler;
					target = c.Target;
					method = FindMethod(c.Target.GetType(), c.Method);
					if (method == null)
					{
						GD.PushError($"Method '{c.Method}' not found on {c.Target.GetType().Name}.");
						continue;
					}
				}
				var parameters = method.GetParameters();
				var values = new object[parameters.Length];
				// Extra arguments are dropped and missing ones stay null; Godot reports an error
				// when the count does not match the method's parameters.
				for (int i = 0; i < parameters.Length && i < args.Length; i++)
					values[i] = Variant.ConvertTo(args[i].Obj, parameters[i].ParameterType);
				SceneTree.Guard(() => method.Invoke(target, values));
			}
		}

		private static MethodInfo FindMethod(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				var method = type.GetMethods(Members | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name);
				if (method != null)
					return method;
			}
			return null;
		}

		/// <summary>Awaitable that resumes once <paramref name="source"/> emits <paramref name="signal"/>.</summary>
		public SignalAwaiter ToSignal(GodotObject source, string signal) => new SignalAwaiter(source, signal);

		public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance.Freed;

		public class SignalAwaiter : INotifyCompletion
		{
			private readonly GodotObject _source;
			private readonly string _signal;
			private Action<Variant[]> _handler;
			private Action _continuation;
			private Variant[] _result;

			internal SignalAwaiter(GodotObject source, string signal)
			{
				_source = source;
				_signal = signal;
				_handler = OnSignal;
				source.Handlers(signal).Add(_handler);
			}

			private void OnSignal(Variant[] args)
			{
				_source.Handlers(_signal).Remove(_handler);
				_result = args;
				IsCompleted = true;
				_continuation?.Invoke();
			}

			public bool IsCompleted { get; private set; }

			public SignalAwaiter GetAwaiter() => this;

			public Variant[] GetResult() => _result;

			public void OnCompleted(Action continuation) => _continuation = continuation;
		}
	}
}
