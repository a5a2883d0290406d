// Stand-in for the Godot engine: the node tree, the SceneTree main loop, timers and the viewport's
// input dispatch. Fixed frames of 1/60 s; no renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Godot
{
	public class Node : GodotObject
	{
		public enum ProcessModeEnum { Inherit, Pausable, Always }

		internal static readonly List<Node> FreeQueue = new();
		private readonly List<Node> _children = new();
		private Node _parent;
		private SceneTree _tree;
		private bool _ready;

		public Node() => Name = GetType().Name;

		public string Name { get; set; }

		public ProcessModeEnum ProcessMode { get; set; }

		public virtual void _EnterTree() { }
		public virtual void _Ready() { }
		public virtual void _Process(double delta) { }
		public virtual void _PhysicsProcess(double delta) { }
		public virtual void _Input(InputEvent @event) { }

		public SceneTree GetTree() => _tree;

		internal bool IsInsideTree() => _tree != null;

		public Node GetParent() => _parent;

		public Godot.Collections.Array<Node> GetChildren() => new Godot.Collections.Array<Node>(_children);

		public void AddChild(Node node)
		{
			// Godot refuses a node that already has a parent; this stub just resets the parent
			// reference without removing the node from the old parent's children.
			node._parent = this;
			_children.Add(node);
			if (_tree != null)
			{
				node.Enter(_tree);
				node.Ready();
			}
		}

		internal void RemoveChild(Node node)
		{
			_children.Remove(node);
			node._parent = null;
			// Leaving the tree here only clears the tree reference; Godot would also run
			// _ExitTree, which this stub's Node does not have.
			node.Exit();
		}

		/// <summary>A relative path of child names; a missing node prints an error and gives null.</summary>
		public Node GetNode(string path)
		{
			Node node = this;
			// The split drops a leading slash, so /root/Name is looked up from this node, unlike
			// Godot, which resolves absolute paths from the tree root.
			foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				node = part == ".." ? node._parent : part == "." ? node : node?._children.FirstOrDefault(c => c.Name == part);
				if (node == null)
				{
					GD.PushError($"Node not found: \"{path}\" (relative to \"{Name}\").");
					return null;
				}
			}
			return node;
		}

		public T GetNode<T>(string path) where T : class => (T)(object)GetNode(path);

		public void QueueFree()
		{
			if (!FreeQueue.Contains(this))
				FreeQueue.Add(this);
		}

		internal void Free()
		{
			_parent?.RemoveChild(this);
			foreach (var node in Subtree())
				node.Freed = true;
		}

		/// <summary>This node and its descendants, in tree order.</summary>
		internal List<Node> Subtree()
		{
			var list = new List<Node> { this };
			foreach (var child in _children.ToList())
				list.AddRange(child.Subtree());
			return list;
		}

		internal bool CanProcess()
		{
			var node = this;
			while (node != null && node.ProcessMode == ProcessModeEnum.Inherit)
				node = node._parent;
			return node?.ProcessMode == ProcessModeEnum.Always || _tree is { Paused: false };
		}

		internal void Enter(SceneTree tree)
		{
			_tree = tree;
			SceneTree.Guard(_EnterTree);
			foreach (var child in _children.ToList())
				child.Enter(tree);
		}

		internal void Ready()
		{
			foreach (var child in _children.ToList())
				child.Ready();
			if (_ready || _tree == null)
				return;
			_ready = true;
			SceneTree.Guard(_Ready);
		}

		private void Exit()
		{
			_tree = null;
			foreach (var child in _children)
				child.Exit();
		}
	}

	public class SceneTree : GodotObject
	{
		public const double FrameTime = 1.0 / 60;
		private readonly List<SceneTreeTimer> _timers = new();
		private readonly MainLoopContext _context = new();

		public SceneTree()
		{
			SynchronizationContext.SetSynchronizationContext(_context);
			Root = new Viewport { Name = "root" };
			Root.Enter(this);
			Root.Ready();
		}

		public Viewport Root { get; }

		internal SynchronizationContext SyncContext => _context;

		public bool Paused { get; set; }

		public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true)
		{
			var timer = new SceneTreeTimer { TimeLeft = timeSec, ProcessAlways = processAlways };
			_timers.Add(timer);
			return timer;
		}

		/// <summary>One frame: physics, area overlaps, process_frame, _Process, timers, awaited continuations, queued frees.</summary>
		public void Step()
		{
			SynchronizationContext.SetSynchronizationContext(_context);
			var nodes = Root.Subtree();
			foreach (var node in nodes.Where(n => n.IsInsideTree() && n.CanProcess()))
			{
				Guard(() => node._PhysicsProcess(FrameTime));
				if (node is RigidBody2D body)
					Guard(() => body._IntegrateForces(new PhysicsDirectBodyState2D()));
			}
			if (!Paused)
			{
				nodes = Root.Subtree();
				foreach (var area in nodes.OfType<Area2D>().Where(a => a.IsInsideTree()))
					area.UpdateOverlaps(nodes);
			}

			EmitSignal("process_frame");
			foreach (var node in Root.Subtree().Where(n => n.IsInsideTree() && n.CanProcess()))
				Guard(() => node._Process(FrameTime));
			foreach (var timer in _timers.ToList().Where(t => t.ProcessAlways || !Paused))
			{
				timer.TimeLeft -= FrameTime;
				if (timer.TimeLeft <= 1e-9)
				{
					_timers.Remove(timer);
					timer.EmitSignal("timeout");
				}
			}
			_context.Run();

			while (Node.FreeQueue.Count > 0)
			{
				var node = Node.FreeQueue[0];
				Node.FreeQueue.RemoveAt(0);
				node.Free();
			}
		}

		/// <summary>Runs a callback; an error in it is printed and the loop goes on, as in the engine.</summary>
		internal static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				while (e is TargetInvocationException { InnerException: not null })
					e = e.InnerException;
				var at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
				GD.PrintErr($"ERROR: {e.GetType().Name}: {e.Message} {at}");
			}
		}

		/// <summary>Awaited continuations and async void errors are posted here and run on the main loop.</summary>
		private class MainLoopContext : SynchronizationContext
		{
			private readonly Queue<(SendOrPostCallback, object)> _queue = new();

			public override void Post(SendOrPostCallback d, object state)
			{
				lock (_queue)
					_queue.Enqueue((d, state));
			}

			public override void Send(SendOrPostCallback d, object state) => d(state);

			internal void Run()
			{
				while (true)
				{
					(SendOrPostCallback d, object state) item;
					lock (_queue)
					{
						if (_queue.Count == 0)
							return;
						item = _queue.Dequeue();
					}
					Guard(() => item.d(item.state));
				}
			}
		}
	}

	public class SceneTreeTimer : GodotObject
	{
		public new class SignalName : GodotObject.SignalName
		{
			public static readonly string Timeout = "timeout";
		}

		internal double TimeLeft;

		internal bool ProcessAlways;
	}

	public class Viewport : Node
	{
		private Vector2 _mouse;

		internal Vector2 GetMousePosition() => _mouse;

		public void WarpMouse(Vector2 position) => _mouse = position;

		/// <summary>
		/// Sends an event to _Input of every node that may process; a mouse button then goes to the
		/// topmost Button or gui_input Control under the mouse, else to each pickable object under it.
		/// </summary>
		public void PushInput(InputEvent @event)
		{
			SynchronizationContext.SetSynchronizationContext(GetTree().SyncContext);
			var nodes = Subtree();
			foreach (var node in nodes.Where(n => n.IsInsideTree() && n.CanProcess()))
				SceneTree.Guard(() => node._Input(@event));
			if (@event is not InputEventMouseButton mouse)
				return;

			var control = nodes.OfType<Control>().LastOrDefault(c => c.IsInsideTree() && c.CanProcess() && c.IsVisibleInTree()
				&& (c is Button || c.HasConnections("gui_input")) && c.HasGlobalPoint(_mouse));
			if (control is Button)
			{
				// Fires pressed when the left button goes down; Godot's buttons by default fire on
				// release.
				if (mouse.Pressed && mouse.ButtonIndex == MouseButton.Left)
					control.EmitSignal("pressed");
				return;
			}
			if (control != null)
			{
				control.EmitSignal("gui_input", @event);
				return;
			}
			foreach (var body in nodes.OfType<CollisionObject2D>().Where(b => b.IsInsideTree() && b.CanProcess() && b.InputPickable && b.HasGlobalPoint(_mouse)))
			{
				SceneTree.Guard(() => body._InputEvent(this, @event, 0));
				body.EmitSignal("input_event", this, @event, 0);
			}
		}
	}
}
