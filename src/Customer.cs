/*
 * Runs one queued customer: on ready it takes a random potion as its order and shows it on a
 * ticket child, then each unpaused frame eases toward its queue slot with a vertical bob, and
 * frees itself once served or out of patience.
 */
using Godot;

public partial class Customer : Node2D
{
    public string Name = "Customer";
    public Item DesiredItem = null;
    public double Patience = 100;
    public int QueuePosition = 1;
    public bool Served = false;
    public bool IsPatientZero = false;

    public PackedScene TicketScenePack { get; private set; }

    private float _time = 0f;
    private const float WaveFrequency = 5f;
    private Vector2 _previousPosition;
    private Ticket _ticketPackInstance;

    public override void _Ready()
    {
        DesiredItem = RecipeManager.Instance.ObtainRandomPotion();
        GlobalPosition = new Vector2(-400, 200);
        _previousPosition = GlobalPosition;
        TicketScenePack = GD.Load<PackedScene>("res://entity/ticket/Ticket.tscn");

        if (TicketScenePack != null)
        {
            _ticketPackInstance = TicketScenePack.Instantiate<Ticket>();
			_ticketPackInstance.ForegroundTexturePath = DesiredItem.Sprite;

			AddChild(_ticketPackInstance);
            UpdateTicketPackPosition();
			_ticketPackInstance.Visible = true;
        }
    }

    private bool _wasSlowSpeed;
    private const float SlowSpeedThreshold = 0.1f;

    public override void _Process(double delta)
    {
        if(GameManager.Instance.State == "PAUSE") return;
        // Checked before any movement, so a served or impatient customer is removed this frame
        // without moving again.
        if (Served || Patience <= 0)
        {
            if (_ticketPackInstance != null)
                _ticketPackInstance.Visible = false;
            QueueFree();
            return;
        }

        if (_ticketPackInstance != null)
            _ticketPackInstance.Visible = true;

        _time += (float)delta * WaveFrequency;

        // Movement target
        Vector2 target = Patience <= 0
            ? new Vector2(1000, GlobalPosition.Y) // move right if impatient
            : new Vector2(QueuePosition * -90 + 550, 200);

        // The slot x is 550 minus 90 per position (position 1 aims at 460, position 2 at 370); a
        // weight of 0.01 closes one percent of the remaining gap per frame, easing out.
        float adjustedLerpSpeed = Patience <= 0 ? 1f : 0.01f;
        GlobalPosition = GlobalPosition.Lerp(target, adjustedLerpSpeed);

        // === Apply some idle wave effects ===
        float speed = GlobalPosition.DistanceTo(_previousPosition) / (float)delta;
        // Speed is in pixels per second and includes last frame's bob, so a moving customer bobs
        // harder; exactly zero speed falls back to a small sway.
        float amplitude = speed > 0 ? speed * 0.01f : 0.075f;

        GlobalPosition = new Vector2(
            GlobalPosition.X,
			GlobalPosition.Y + (amplitude * Mathf.Sin(_time))
        );

        _previousPosition = GlobalPosition;

        
        UpdateTicketPackPosition();
    }

    private void UpdateTicketPackPosition()
    {
        if (_ticketPackInstance != null)
        {
            // Set in global coordinates, so the ticket sits in a top row at 40 per position plus
            // 20 (position 1 gives x 60) instead of following the customer.
            _ticketPackInstance.GlobalPosition = new Vector2(QueuePosition * 40 + 20, 30);
        }
    }

    public void SetQueuePosition(int position)
    {
        QueuePosition = position;
        UpdateTicketPackPosition();
    }
}
