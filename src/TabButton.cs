/*
 * Counts left mouse presses on this rect and passes each count to the exported TabController.
 */
using Godot;

public partial class TabButton : TextureRect
{
    [Export]
    private TabController _controller;
    private int _clickCounter = 0;

    [Signal]
    public delegate void ButtonEventHandler();


    private void _isClicked(InputEvent @event)
    {
        if (@event is InputEventMouseButton mouseButton)
        {
            if (mouseButton.ButtonIndex == MouseButton.Left && mouseButton.Pressed)
            {
                _clickCounter++;
                GD.Print("UI CLICK COUNT: " + _clickCounter);
                _controller.IsClicked(_clickCounter);
                
                // The counter resets after reaching 2, so the controller receives 1 and 2 in turn.
                _clickCounter = _clickCounter == 2 ? 0 : _clickCounter;
            }
        }
    }
}
