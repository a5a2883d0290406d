using Godot;
using System.Collections.Generic;

public partial class SceneManager : Node
{
	public static SceneManager Instance => _instance;
	// singleton
	private static SceneManager _instance;

	/// <summary>
	/// The open screens, top last; each is a child of this node named after its scene.
	/// </summary>
	private Stack<Node> _screens = new Stack<Node>();

	public override void _EnterTree()
	{
		if (_instance != null)
		{
			QueueFree();
			return;
		}

		_instance = this;
	}

	public override void _Ready()
	{
		Push("MainMenu");
	}

	public void Push(string name, bool pause = false)
	{
		Node screen = GD.Load<PackedScene>($"res://scene/{name}.tscn").Instantiate();
		screen.Name = name;

		if (pause)
		{
			// The paused screen keeps processing so its buttons still work.
			GetTree().Paused = true;
			screen.ProcessMode = ProcessModeEnum.Always;
		}

		_screens.Push(screen);
		AddChild(screen);
	}

	public void Pop()
	{
		_screens.Pop().QueueFree();
		GetTree().Paused = false;
	}

	public void ChangeScene(string name)
	{
		while (_screens.Count > 0)
		{
			_screens.Pop().QueueFree();
		}

		GetTree().Paused = false;
		Push(name);
	}
}
