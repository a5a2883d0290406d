// Stand-in for the Godot engine: 2D collision objects without a solver. Bodies move only when code
// sets their position; circles, layers and masks decide overlaps and mouse picking.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
	public class Shape2D : Resource { }

	public class CircleShape2D : Shape2D
	{
		public float Radius { get; set; } = 10f;
	}

	public class CollisionShape2D : Node2D
	{
		public Shape2D Shape { get; set; }
	}

	public class PhysicsDirectBodyState2D : GodotObject { }

	public class CollisionObject2D : Node2D
	{
		public uint CollisionLayer { get; set; } = 1;

		public uint CollisionMask { get; set; } = 1;

		/// <summary>
		/// Every collision object is pickable by default here; Godot makes physics bodies such as
		/// RigidBody2D unpickable by default and areas pickable.
		/// </summary>
		internal bool InputPickable = true;

		public void SetPickable(bool enabled) => InputPickable = enabled;

		public event Action<Node, InputEvent, long> InputEvent
		{
			add => AddSignalHandler("input_event", value);
			remove => RemoveSignalHandler("input_event", value);
		}

		public virtual void _InputEvent(Viewport viewport, InputEvent @event, int shapeIdx) { }

		private IEnumerable<(Vector2 Center, float Radius)> Circles() =>
			GetChildren().OfType<CollisionShape2D>().Where(s => s.Shape is CircleShape2D)
				.Select(s => (s.GlobalPosition, ((CircleShape2D)s.Shape).Radius));

		internal bool HasGlobalPoint(Vector2 point) => Circles().Any(c => c.Center.DistanceTo(point) <= c.Radius);

		internal bool Overlaps(CollisionObject2D other) =>
			Circles().Any(a => other.Circles().Any(b => a.Center.DistanceTo(b.Center) < a.Radius + b.Radius));
	}

	public class RigidBody2D : CollisionObject2D
	{
		public float GravityScale { get; set; } = 1f;

		public float Mass { get; set; } = 1f;

		public Vector2 LinearVelocity { get; set; }

		public float LinearDamp { get; set; }

		public float AngularDamp { get; set; }

		public virtual void _IntegrateForces(PhysicsDirectBodyState2D state) { }
	}

	public class Area2D : CollisionObject2D
	{
		private readonly HashSet<RigidBody2D> _inside = new();

		public event Action<Node2D> BodyEntered
		{
			add => AddSignalHandler("body_entered", value);
			remove => RemoveSignalHandler("body_entered", value);
		}

		public event Action<Node2D> BodyExited
		{
			add => AddSignalHandler("body_exited", value);
			remove => RemoveSignalHandler("body_exited", value);
		}

		/// <summary>Reports bodies that started or stopped overlapping, or left the tree, since the last frame.</summary>
		internal void UpdateOverlaps(List<Node> nodes)
		{
			// Only RigidBody2D nodes count; Godot's body_entered also reports other physics
			// bodies, such as static and character bodies.
			var now = nodes.OfType<RigidBody2D>()
				.Where(b => b.IsInsideTree() && (CollisionMask & b.CollisionLayer) != 0 && Overlaps(b)).ToHashSet();
			foreach (var body in _inside.Where(b => !now.Contains(b)).ToList())
			{
				_inside.Remove(body);
				EmitSignal("body_exited", body);
			}
			foreach (var body in now.Where(b => !_inside.Contains(b)).ToList())
			{
				_inside.Add(body);
				EmitSignal("body_entered", body);
			}
		}
	}
}
