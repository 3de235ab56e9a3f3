/*
 * Paces online play so neither peer runs far ahead of the other. FixedUpdate counts _steps up to
 * _maxAllowedTime and freezes time on reaching it. The server sends a frame RPC once its steps
 * reach _nextSendTime. The client grants itself _frameSize more steps and acks, and the ack grants
 * the server the same and unfreezes it. While the collide flag is set, neither side grows its
 * limit, so both stop at the same step, where shouldCollide becomes true.
 */
using UnityEngine;
using System.Collections;

public class OnlineFlowController : SingletonBehaviour<OnlineFlowController>
{
    /// <summary>
    /// The number of extra steps each side gets per frame-and-ack exchange.
    /// </summary>
    [SerializeField] int _frameSize = 60;

    int _maxAllowedTime;
    int _nextSendTime;
    int _steps;
    bool _frozen;
    bool _sentFrame;
    bool _receivedAck;
    bool _collideNextFrame;

    public bool isFrozen { get { return _frozen; } }
    public int currentStep { get { return _steps; } }

    /// <summary>
    /// True only at the step where the limit stopped growing, so both peers see it on the same
    /// step.
    /// </summary>
    public bool shouldCollide { get { return _collideNextFrame && _steps == _maxAllowedTime; } }

    void Start()
    {
        if (GameSession.instance.mode != GameSession.Mode.Online)
        {
            // Disabling runs OnDisable, so offline modes never freeze time.
            enabled = false;
        }

        _steps = 0;
        _maxAllowedTime = 0;
        _collideNextFrame = false;
    }

    void OnEnable()
    {
        // Clears only the exchange flags. The step count and the limit carry over.
        Reset();
    }

    void OnDisable()
    {
        DebugUtils.Log("Disabling flow controller");
        // Ensures a disabled controller never leaves timeScale at zero.
        Unfreeze();
    }

    public void Reset()
    {
        DebugUtils.Log("Resetting flow");
        _sentFrame = false;
        _receivedAck = false;
        _collideNextFrame = false;
    }

    public void CollideNextFrame()
    {
        if (OnlineManager.instance.isServer && !_collideNextFrame)
        {
            _collideNextFrame = true;
            DebugUtils.Log("Server saying should collide next frame");
        }
    }

    /// <summary>
    /// Converts the step lag to seconds. Example: at step 130, a stepTime of 100 and a
    /// fixedDeltaTime of 0.02 give 0.6; a future stepTime gives 0.
    /// </summary>
    public float EstimateTimePassed(int stepTime)
    {
        return Mathf.Max(0, _steps - stepTime) * Time.fixedDeltaTime;
    }

    void FixedUpdate()
    {
        if (_steps < _maxAllowedTime)
        {
            _steps += 1;
        } else
        {
            Freeze();
        }
    }

    void Freeze()
    {
        if (!_frozen)
        {
            DebugUtils.Log("Game frozen due to latency");
            // A timeScale of zero stops FixedUpdate, but Update and RPCs still run, which is how
            // the unfreeze arrives.
            Time.timeScale = 0.0f;
            _frozen = true;
        }
    }

    void Unfreeze()
    {
        if (_frozen)
        {
            _frozen = false;
            Time.timeScale = 1.0f;
        }
    }

    void Update()
    {
        if (OnlineManager.instance.isServer)
        {
            if (!_sentFrame)
            {
                // The server sends again once it reaches the limit it had when the last ack came.
                if (_steps >= _nextSendTime)
                {
                    SendFrame();
                }
            } else
            {
                if (_receivedAck)
                {
                    _sentFrame = false;
                    _receivedAck = false;
                    Unfreeze();
                }
            }
        }
    }

    void SendFrame()
    { 
        networkView.RPC("OnFrameReceived", RPCMode.Others, _collideNextFrame.ToString());
        _sentFrame = true;
    }

    void SendAck()
    {
        networkView.RPC("OnAckReceived", RPCMode.Others);
    }

    IEnumerator SendAckIn(float seconds)
    {
        var timeToFinish = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < timeToFinish)
        {
            yield return null;
        }
        SendAck();
    }

    [RPC]
    void OnFrameReceived(string parameters)
    {
        // The flag travels as text from SendFrame's ToString.
        _collideNextFrame = bool.Parse(parameters);
        if (!_collideNextFrame)
        {
            _maxAllowedTime += _frameSize;
        }
        else
        {
            DebugUtils.Log("Received frame from server to collide next frame");
        }
        SendAck();

        Unfreeze();
    }

    [RPC]
    void OnAckReceived()
    {
        _receivedAck = true;
        // Reads the limit before it grows. Example: with a frame size of 60 and a limit of 60, the
        // next send comes at step 60 and the limit becomes 120.
        _nextSendTime = _maxAllowedTime;
        if (!_collideNextFrame)
        {
            _maxAllowedTime += _frameSize;
        }
    }
}
