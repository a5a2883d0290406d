// Stand-in for the Godot engine: 2D canvas items and controls. Positions only: rotation and scale are
// kept but not carried to children, and nothing is drawn.
using System;

namespace Godot
{
	public class CanvasItem : Node
	{
		public bool Visible { get; set; } = true;

		public Color Modulate { get; set; } = Colors.White;

		public Color SelfModulate { get; set; } = Colors.White;

		public Material Material { get; set; }

		public Material GetMaterial() => Material;

		public Vector2 Position { get; set; }

		/// <summary>The nearest canvas item ancestor's global position plus this one's position.</summary>
		public Vector2 GlobalPosition
		{
			get => GetParent() is CanvasItem parent ? parent.GlobalPosition + Position : Position;
			set => Position = GetParent() is CanvasItem parent ? value - parent.GlobalPosition : value;
		}

		public bool IsVisibleInTree() => Visible && (GetParent() is not CanvasItem parent || parent.IsVisibleInTree());

		public Vector2 GetGlobalMousePosition() => GetTree()?.Root.GetMousePosition() ?? Vector2.Zero;

		public Vector2 GetLocalMousePosition() => GetGlobalMousePosition() - GlobalPosition;
	}

	public class Node2D : CanvasItem
	{
		public float Rotation { get; set; }

		public float RotationDegrees
		{
			get => Rotation * 180f / MathF.PI;
			set => Rotation = value * MathF.PI / 180f;
		}

		public Vector2 Scale { get; set; } = Vector2.One;

		public float GetRotation() => Rotation;
	}

	public class Sprite2D : Node2D
	{
		public Texture2D Texture { get; set; }
	}

	public class GpuParticles2D : Node2D { }

	public class Control : CanvasItem
	{
		public Vector2 Size { get; set; }

		internal bool HasGlobalPoint(Vector2 point)
		{
			var from = GlobalPosition;
			// Tests only the unrotated rectangle given by GlobalPosition and Size; Godot also
			// applies the control's scale and rotation.
			return point.X >= from.X && point.Y >= from.Y && point.X < from.X + Size.X && point.Y < from.Y + Size.Y;
		}
	}

	public class Button : Control
	{
		public string Text { get; set; } = "";
	}

	public class Label : Control
	{
		public string Text { get; set; } = "";
	}

	public class ProgressBar : Control
	{
		/// <summary>
		/// Godot's Range clamps Value to MinValue and MaxValue; this stub keeps any number.
		/// </summary>
		public double Value { get; set; }
	}

	public class TextureRect : Control
	{
		public Texture2D Texture { get; set; }
	}
}
