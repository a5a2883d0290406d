// Does the engine's part: starts the scene tree with the game's autoloads, runs the main loop and
// turns typed commands into input, printing what the screen would show.
//   mouse X Y | press [right] | release [right] | click X Y [right] | key K | frames N | wait S | show
using System;
using System.Globalization;
using System.Linq;
using Godot;

public static class Program
{
	public static void Main()
	{
		Scenes.Register();
		var tree = new SceneTree();
		Scenes.AddAutoloads(tree);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length > 0)
				Run(tree, words);
		}
	}

	public static void Run(SceneTree tree, string[] words)
	{
		float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
		var button = words.Last() == "right" ? MouseButton.Right : MouseButton.Left;
		switch (words[0])
		{
			case "mouse":
				tree.Root.WarpMouse(new Vector2(Number(1), Number(2)));
				break;
			case "press":
			case "release":
				tree.Root.PushInput(new InputEventMouseButton { ButtonIndex = button, Pressed = words[0] == "press" });
				break;
			case "click":
				tree.Root.WarpMouse(new Vector2(Number(1), Number(2)));
				tree.Root.PushInput(new InputEventMouseButton { ButtonIndex = button, Pressed = true });
				tree.Root.PushInput(new InputEventMouseButton { ButtonIndex = button, Pressed = false });
				break;
			case "key":
				var key = (Key)char.ToUpperInvariant(words[1][0]);
				tree.Root.PushInput(new InputEventKey { Keycode = key, Pressed = true });
				tree.Root.PushInput(new InputEventKey { Keycode = key, Pressed = false });
				break;
			case "frames":
				for (int i = 0; i < int.Parse(words[1]); i++)
					tree.Step();
				break;
			case "wait":
				for (int i = 0; i < (int)Math.Round(Number(1) / SceneTree.FrameTime); i++)
					tree.Step();
				break;
			case "show":
				Show(tree.Root, 0);
				break;
			default:
				Console.WriteLine($"Unknown command: {words[0]}");
				break;
		}
	}

	/// <summary>Each visible node under its parent: class, name, global position and what it shows.</summary>
	private static void Show(Node node, int depth)
	{
		if (node is CanvasItem { Visible: false } or CollisionShape2D)
			return;
		var text = new string(' ', depth * 2) + node.GetType().Name + " " + node.Name;
		if (node is CanvasItem item)
		{
			text += " " + item.GlobalPosition;
			if (!item.Modulate.Equals(Colors.White))
				text += " modulate " + item.Modulate;
			if (!item.SelfModulate.Equals(Colors.White))
				text += " self-modulate " + item.SelfModulate;
		}
		text += node switch
		{
			Label label => $" \"{label.Text}\"",
			Button button => $" [{button.Text}]",
			ProgressBar bar => $" value {bar.Value:0.##}",
			TextureRect { Texture: not null } rect => " " + rect.Texture.ResourcePath,
			Sprite2D { Texture: not null } sprite => " " + sprite.Texture.ResourcePath,
			_ => ""
		};
		Console.WriteLine(text);
		foreach (var child in node.GetChildren())
			Show(child, depth + 1);
	}
}
