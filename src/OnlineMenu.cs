/*
 * Mirrors OnlineManager's connection state in the online panel and switches panels as the state
 * changes. It resets character selection once a peer connects. Two flags track whether the local
 * character has been applied and whether the opponent's has arrived, and the Play scene loads once
 * both are set, in either order.
 */
using UnityEngine;

public class OnlineMenu : MonoBehaviour
{
    [SerializeField]
    private SpriteText _onlineMessage;

    [SerializeField]
    private UIPanelManager _panelManager;

    [SerializeField]
    private CharacterSelect _characterSelect;

    private bool _sentCharacter;
    private bool _receivedCharacter;
    /// <summary>
    /// Captured from player1 when a search starts; until then it is -1, which GetCharacter clamps
    /// to the first character.
    /// </summary>
    private int _myCharacterIndex = -1;

    void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so the handler stays attached even while
        // the component is disabled.
        OnlineManager.instance.onStateChange += OnOnlineStateChange;
    }

    void OnDestroy()
    {
        OnlineManager.instance.onStateChange -= OnOnlineStateChange;
    }

    private void OnOnlineStateChange(OnlineManager.State newState)
    {
        DebugUtils.Log("Online state changed to " + newState);

        switch (newState)
        {
            case OnlineManager.State.Connecting:
                _onlineMessage.Text = "Connecting to players..";
                break;

            case OnlineManager.State.Searching:
                // Each new search clears both flags and re-reads the local pick.
                _myCharacterIndex = _characterSelect.GetCharacterIndex(GameSession.instance.player1);
                _sentCharacter = false;
                _receivedCharacter = false;
                _onlineMessage.Text = "Searching for match..";
                break;

            case OnlineManager.State.Disconnected:
                _onlineMessage.Text = "Disconnected";
                _panelManager.BringIn("Main menu");
                break;

            case OnlineManager.State.Connected:
                _onlineMessage.Text = "Connected!";
                _panelManager.BringIn("Multiplayer character select");

                (FindObjectOfType(typeof(MainMenu)) as MainMenu).ShowMultiplayerCameras();

                Object[] charSelects = FindObjectsOfType(typeof(CharacterSelect));
                foreach (Object o in charSelects)
                {
                    CharacterSelect characterSelect = o as CharacterSelect;
                    characterSelect.ResetCharacterSelection();
                }      
                break;
        }
    }

    private void SetOpponentCharacter(string opponentIndex)
    {
        // The opponent index arrives as text, and int.Parse throws on non-numeric input.
        int index = int.Parse(opponentIndex);
        // The server plays player1, so the opponent's pick fills player2; on the client it is the
        // reverse.
        if (OnlineManager.instance.isServer)
        {
            GameSession.instance.player2 = _characterSelect.GetCharacter(index);
        }
        else
        {
            GameSession.instance.player1 = _characterSelect.GetCharacter(index);
        }

        _receivedCharacter = true;
        if (_sentCharacter && _receivedCharacter)
        {
            LoadController.instance.LoadLevel("Play");
        }
    }

    /// <summary>
    /// Writes the local pick into the local role's slot; whichever of this and SetOpponentCharacter
    /// runs second loads the level.
    /// </summary>
    private void StartOnlineGame()
    {
        if (OnlineManager.instance.isServer)
        {
            GameSession.instance.player1 = _characterSelect.GetCharacter(_myCharacterIndex);
        }
        else
        {
            GameSession.instance.player2 = _characterSelect.GetCharacter(_myCharacterIndex);
        }

        _sentCharacter = true;
        if (_sentCharacter && _receivedCharacter)
        {
            LoadController.instance.LoadLevel("Play");
        }
    }

    public void FindMatch()
    {
        OnlineManager.instance.FindMatch();
    }

    private void CancelOnline()
    {
        OnlineManager.instance.Disconnect();
    }
}
