/*
 * Tints bubble particles when a draggable object enters the area, coloured by the object's item
 * name, then restores them to white smoke. One object is tracked at a time: _Process recolours
 * every frame while thrown and clears the state after about 1.5 seconds.
 */
using Godot;
using System;

public partial class TrashDetector : Area2D
{
	[Export]
	private Godot.Collections.Array<GpuParticles2D> _bubbleParticles = new Godot.Collections.Array<GpuParticles2D>();
	private DraggableObject _object;
	private Color _color;
	private bool _isThrown = false;
	private double _shownTime = 0;

	[Signal]
	public delegate void ThrownEventHandler(Node body);

	public override void _Ready()
	{
		GD.Print("TRASH READY!");
	}

	public override void _Process(double delta)
	{
		// While thrown, the bubbles are recoloured every frame from the held object.
		if (_shownTime < 2 && _isThrown) {
			foreach (var particles in _bubbleParticles) {
			    particles.Modulate = GenerateColor();
			}
			_shownTime += delta;
		}
		// The 1.5 s reset fires before the 2 s cap is reached, so the tint lasts about 1.5 s,
		// roughly 90 frames at 60 fps.
		if (_shownTime > 1.5) {
			_shownTime = 0;
			_isThrown = false;
			_object = null;
			foreach (var particles in _bubbleParticles) {
			    particles.Modulate = Colors.WhiteSmoke;
			}
		}
	}

	private Color GenerateColor() {
		// Unlisted names fall back to the same white smoke used on reset.
		switch (_object.GetItem().Name) {
			case "Berry":
				return Colors.Crimson;
			case "Crystal":
				return Colors.Aqua;
			case "Herb":
				return Colors.ForestGreen;
			default:
				return Colors.WhiteSmoke;
		}
	}

	private void ModulateBubbleColor(string item)
	{
	    GD.Print(item);
	    switch (item)
	    {
	        case "Berry":
	            _color = new Color(217f, 87f, 99f, 1f);
	            break;
	        case "Crystal":
	            _color = new Color(205f, 208f, 255f, 1f);
	            break;
	        case "Berry Crystal":
	            _color = new Color(173f, 216f, 230f, 1f);
	            break;
	        default:
	            _color = new Color(255f, 255f, 255f, 1f);
	            break;
	    }

	    foreach (var particles in _bubbleParticles)
	    {
	        particles.Modulate = _color;
	    }
	}

	private void OnAreaEntered(Node body)
	{
	    // While an object is tracked, later arrivals are ignored until the reset.
	    if (body is not DraggableObject dobj || _object != null)
	        return;

	    _object = dobj;
	    _isThrown = true;
	}

}
