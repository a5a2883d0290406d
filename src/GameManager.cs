/*
 * Runs a day-based customer-serving loop as a Godot node singleton. A string state machine in
 * _Process moves from PAUSE through RESUME to RUNNING, then to WIN or GAME_OVER, which push a
 * scene through SceneManager and drop back to PAUSE. While running, each frame advances the clock,
 * may spawn a customer into the world, and drains patience and health. Customers whose desired
 * item matches a counter item are served, and both are freed. Callers drive it with Resumes,
 * Pause, Reset and SetCounter, which supplies the counter's items.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameManager : Node
{
    /// <summary>
    /// Set in _EnterTree by the first instance to enter the tree; any later instance frees itself.
    /// </summary>
    public static GameManager Instance => _instance;
    // singleton
    private static GameManager _instance;

    /// <summary>
    /// Resumes sets RESUME, which _Process turns into RUNNING on the next frame.
    /// </summary>
    private string _state = "PAUSE";
    private int _day = 1;

    /// <summary>
    /// Advances by 0.05 per second of delta while running, and reaching 12 ends the day, so a day
    /// lasts 240 seconds of running time.
    /// </summary>
    private double _time = 0;
    private double _health = 100;
    private double _difficulty = 0.01;

    private PackedScene _customerScene;

    private int _customersServed = 0;
    private int _customersLeft = 0;

    /// <summary>
    /// Waiting customers in arrival order; that order sets each customer's QueuePosition.
    /// </summary>
    private Queue<Customer> _customers = [];

    private HashSet<Node2D> _counter = [];

    private Dictionary<DraggableObject, bool> _usedCounterItems = [];

    [Signal] public delegate void GameOverEventHandler();
    [Signal] public delegate void WinEventHandler();
    [Signal] public delegate void ResumeEventHandler();

    [Signal] public delegate void CustomerSpawnedEventHandler(Customer customer);
    [Signal] public delegate void CustomerLeftEventHandler(Customer customer);
    [Signal] public delegate void CustomerServedEventHandler(Customer customer);


    public int Day => _day;
    public double Time => _time;
    public double Health => _health;
    public double Difficulty => _difficulty;
    public int CustomersServed => _customersServed;
    public int CustomersLeft => _customersLeft;
    public string State => _state;
    public HashSet<Node2D> Counter => _counter;


    public override void _Ready()
    {
        _customerScene = GD.Load<PackedScene>("res://entity/customer/Customer.tscn");
    }


    public override void _EnterTree()
    {
        if (_instance != null)
        {
            QueueFree();
            return;
        }

        _instance = this;
    }


    // override process
    public override void _Process(double delta)
    {
        switch (_state)
        {
            case "PAUSE":
                break;
            case "RESUME":
                _state = "RUNNING";
                break;
            case "RUNNING":
                // Update time and health

                _time += 0.05 * delta;

                // Spawn chance per frame is difficulty × delta × 20, with at most 6 waiting. At
                // difficulty 0.01 and 60 fps, that is about 0.0033 per frame, so roughly one spawn
                // every 5 seconds.
                if (_customers.Count < 6 && GD.Randf() < _difficulty * (float)(delta * 20))
                {
                    SpawnCustomer();
                }

                SimulateCustomerPatience();

                // Check for game over condition
                if (_health <= 0)
                {
                    _state = "GAME_OVER";
                }
                else if (_time >= 12)
                {
                    // Day, difficulty (×1.1) and clock are advanced here, before WIN is handled on
                    // the next frame.
                    _state = "WIN";

                    _day += 1;
                    _difficulty *= 1.1f;
                    _time = 0;
                }
                break;

            case "WIN":
                // WIN and GAME_OVER each act once and then drop to PAUSE, so their scene is pushed
                // only once.
                SceneManager.Instance.Push("GameWin");
                _state = "PAUSE";
                break;
            case "GAME_OVER":
                SceneManager.Instance.Push("GameOver");
                Reset();
                _state = "PAUSE";
                break;
        }
    }

    private void SpawnCustomer()
    {
        if (_customerScene == null)
        {
            GD.PrintErr("Customer scene not loaded properly.");
            return;
        }

        Customer customer = _customerScene.Instantiate<Customer>();
        _customers.Enqueue(customer);
        GetTree().Root.GetNode("SceneManager/Game/World").AddChild(customer);
    }

    private void SimulateCustomerPatience() {

        // Counts only customers still waiting, so anyone behind a departed or served customer
        // moves up within the same pass.
        int queuePosition = 0;
        // Removals go to this copy, which replaces _customers at the end, because changing a Queue
        // while enumerating it throws.
        Queue<Customer> newQueue = new Queue<Customer>(_customers);

        HashSet<DraggableObject> newCounter = new HashSet<DraggableObject>();

        foreach (var customer in _customers)
        {
            // Applied per frame rather than scaled by delta, so drain speed follows the frame
            // rate.
            customer.Patience -= _difficulty * 0.0001;
            _health -= 0.0001 * _difficulty;
            customer.QueuePosition = queuePosition;

            if (customer.Patience <= 0)
            {
                newQueue = new Queue<Customer>(newQueue.Where(c => c != customer));

                _customersLeft++;

                // Leaving costs 5 × difficulty health, while serving gains 10 × difficulty.
                _health -= _difficulty * 5;

                customer.QueueFree();
                EmitSignal(nameof(CustomerLeft), customer);
            }
            else
            {
                foreach (Node2D objectNode in _counter)
                {
                    if (objectNode is DraggableObject counterItem)
                    {
                        // newCounter holds items already used in this pass, so one item cannot
                        // serve two customers.
                        if (!newCounter.Contains(counterItem) && RecipeManager.Instance.ItemCompare(counterItem.GetItem(), customer.DesiredItem))
                        {
                            _customersServed++;

                            _health += _difficulty * 10;

                            EmitSignal(nameof(CustomerServed), customer);

                            customer.Served = true;

                            newQueue = new Queue<Customer>(newQueue.Where(c => c != customer));

                            newCounter.Add(counterItem);

                            counterItem.QueueFree();
                            customer.QueueFree();

                            // Stops at the first matching item, so each customer takes one item.
                            break;
                        }
                    }
                    else
                    {
                        GD.Print("Counter item is not of type DraggableObject or null");
                    }
                }

                queuePosition++;
            }
        }

        _customers = newQueue;
    }


    public void Resumes()
    {
        _state = "RESUME";
    }

    public void Pause()
    {
        _state = "PAUSE";
    }

    public void Reset()
    {
        _day = 1;
        _time = 0;
        _health = 100;
        _difficulty = 1;
        _state = "PAUSE";
        _usedCounterItems.Clear(); // Clear used items on reset
    }

    public void SetCounter(HashSet<Node2D> counter)
    {
        // Keeps the caller's set object itself, so later changes the caller makes to it are seen
        // here.
        _counter = counter;
        _usedCounterItems.Clear(); // Reset usage when counter is set
    }
}
