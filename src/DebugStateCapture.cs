/*
 * Snapshots both players into two StateCapture components and pauses the editor with Debug.Break.
 * Restore writes those snapshots back onto the same players, so it needs an earlier Capture to
 * have stored them.
 */
using UnityEngine;

public class DebugStateCapture : MonoBehaviour
{
    [SerializeField] StateCapture _player1State;
    [SerializeField] StateCapture _player2State;

    public void Capture()
    {
        DebugUtils.Log("Captured State");
        _player1State.Capture(GameController.instance.player1.gameObject);
        _player2State.Capture(GameController.instance.player2.gameObject);
        Debug.Break();   
    }

    public void Restore()
    {
        _player1State.Restore(GameController.instance.player1.gameObject);
        _player2State.Restore(GameController.instance.player2.gameObject);
    }

    void Update()
    {
    }
}
