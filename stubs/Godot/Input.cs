// Stand-in for the Godot engine: input events, as the example pushes them into the viewport.
namespace Godot
{
	public enum MouseButton : long { Left = 1, Right = 2 }

	/// <summary>Letter keys carry their upper-case character code, as in the engine.</summary>
	public enum Key : long { X = 88, Z = 90 }

	public abstract class InputEvent : Resource { }

	public class InputEventMouseButton : InputEvent
	{
		public MouseButton ButtonIndex { get; set; }

		public bool Pressed { get; set; }
	}

	public class InputEventKey : InputEvent
	{
		public Key Keycode { get; set; }

		public bool Pressed { get; set; }
	}
}
