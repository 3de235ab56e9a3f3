/*
 * Drives one player's character choice. Awake spawns a button for each configured character, and
 * Select previews the pick and writes it to GameSession as player1 or player2. Fight either loads
 * the next scene or, online, waits until both sides are ready. Characters cross the network as
 * indices into _characters, so both peers need the same array order.
 */
using UnityEngine;

public class CharacterSelect : MonoBehaviour
{
    [SerializeField]
    private PlayerCharacter[] _characters;

    [SerializeField]
    private SpriteText _playerName;

    [SerializeField]
    private Player _playerPreview;

    [SerializeField]
    private GameObject _characterButtonPrefab;

    [SerializeField]
    private Transform _characterButtonsRoot;

    [SerializeField]
    private UIPanelManager _panelManager;

    [SerializeField]
    private OnlineMenu _onlineMenu;

    [SerializeField]
    private GameObject _fightButton;

    [SerializeField]
    private GameObject _waitingText;

    /// <summary>
    /// Both flags must be true before an online match loads; Fight sets the local flag,
    /// NetworkPlayerReady sets the remote one, and whichever runs last triggers the load.
    /// </summary>
    private bool _opponentReady;
    private bool _playerReady;

    /// <summary>
    /// Chooses whether this instance reads and writes GameSession.player1 or player2.
    /// </summary>
    [SerializeField]
    private bool _isPlayerOne = true;

    [SerializeField]
    private int _buttonWrap = 3;

    [SerializeField]
    private float _buttonSpacing = 135f;

    void Awake()
    {
        BuildButtons();
    }

    /// <summary>
    /// Buttons are laid out from the root's world position; with a wrap of 3 and spacing of 135,
    /// the fourth button starts a new row 135 units lower at the original x.
    /// </summary>
    void BuildButtons()
    {
        var currentPos = _characterButtonsRoot.position;

        var i = 0;
        foreach (var character in _characters)
        {
            var button = Instantiate(_characterButtonPrefab, currentPos, Quaternion.identity) as GameObject;
            button.transform.parent = _characterButtonsRoot;

            var characterButton = button.GetComponent<CharacterButton>();
            characterButton.Setup(character, this);

            var uiButton = button.GetComponent<UIButton>();
            uiButton.scriptWithMethodToInvoke = characterButton;
            uiButton.methodToInvoke = "Select";

            currentPos.x += _buttonSpacing;
            i++;
            if (i % _buttonWrap == 0)
            {
                currentPos.x = _characterButtonsRoot.position.x;
                currentPos.y -= _buttonSpacing;
            }
        }
    }

    /// <summary>
    /// Runs when the peer calls Select; it only updates the preview and the name, leaving
    /// GameSession untouched.
    /// </summary>
    [RPC]
    public void RemoteSelect(int index)
    {
        var character = GetCharacter(index);
        _playerPreview.Reskin(character);
        _playerName.Text = character.displayName;
    }

    public void Select(PlayerCharacter character)
    {
        _playerPreview.Reskin(character);
        _playerName.Text = character.displayName;

        // The peer receives an index rather than the character and resolves it in its own array.
        if (GameSession.instance.mode == GameSession.Mode.Online && networkView != null)
        {
            networkView.RPC("RemoteSelect", RPCMode.Others, GetCharacterIndex(character));
        }


        if (_isPlayerOne)
        {
            GameSession.instance.player1 = character;
        }
        else
        {
            GameSession.instance.player2 = character;
        }
    }

    void Start()
    {
        // Both instances default to the first character here; ResetCharacterSelection later gives
        // player two the second one.
        Select(_characters[0]);
    }

    public bool IsSelected(PlayerCharacter character)
    {
        if (_isPlayerOne)
        {
            return GameSession.instance.player1 == character;
        }
        else
        {
            return GameSession.instance.player2 == character;
        }
    }

    /// <summary>
    /// Needs at least two characters for the player-two instance. Online, buttons stay active only
    /// where the role matches: the server's player-one instance and the client's player-two
    /// instance.
    /// </summary>
    public void ResetCharacterSelection()
    {
        if (_isPlayerOne)
        {
            Select(_characters[0]);
        }
        else
        {
            Select(_characters[1]);
        }

        if (_fightButton != null)
        {
            _fightButton.SetActiveRecursively(true);
        }

        if (_waitingText != null)
        {
            _waitingText.SetActiveRecursively(false);
        }

        _opponentReady = false;
        _playerReady = false;

        if (GameSession.instance.mode == GameSession.Mode.Online)
        {
            var activateButtons = Network.isServer == _isPlayerOne;
            _characterButtonsRoot.gameObject.SetActiveRecursively(activateButtons);
        }
        else
        {
            _characterButtonsRoot.gameObject.SetActiveRecursively(true);
        }
    }

    public void Fight()
    {
        // Single-player modes count picks per character under a PICKED_ key, and the first pick of
        // each character reports one step toward PLAY_ALL_CHARACTERS.
        if (GameSession.instance.mode != GameSession.Mode.TwoPlayer && GameSession.instance.mode != GameSession.Mode.Online)
        {
            string lockString = "PICKED_" + GameSession.instance.player1.displayName;
            if (!P31Prefs.HasKey(lockString))
            {
                P31Prefs.setInt(lockString, 1);
                AchievementManager.instance.Report("PLAY_ALL_CHARACTERS", 1);
            }
            else
            {
                P31Prefs.setInt(lockString, P31Prefs.getInt(lockString) + 1);
            }
        }

        switch (GameSession.instance.mode)
        {
            case GameSession.Mode.QuickJoust:
                // Each of the 100 random draws that differs from player1 overwrites player2, so
                // the last such draw wins.
                for (var i = 0; i < 100; i++)
                {
                    var randPlayer = _characters[Random.Range(0, _characters.Length)];
                    if (randPlayer != GameSession.instance.player1)
                    {
                        GameSession.instance.player2 = randPlayer;
                    }
                }
                LoadController.instance.LoadLevel("Play");
                break;

            case GameSession.Mode.Tournament:
                GameSession.instance.BuildTournament(_characters);
                LoadController.instance.LoadLevel("Roster");
                break;

            case GameSession.Mode.TwoPlayer:
                LoadController.instance.LoadLevel("Play");
                break;

            case GameSession.Mode.Online:
                _fightButton.SetActiveRecursively(false);
                _waitingText.SetActiveRecursively(true);
                _playerReady = true;

                if (networkView != null)
                {
                    // Each side sends its own pick: the server sends player1 and the client sends
                    // player2.
                    var chosenPlayerIndex = GetCharacterIndex(Network.isServer ? GameSession.instance.player1 : GameSession.instance.player2);
                    networkView.RPC("NetworkPlayerReady", RPCMode.Others, chosenPlayerIndex);
                }

                // Loads at once only if the opponent's ready message has already arrived.
                if (_playerReady && _opponentReady)
                {
                    LoadController.instance.LoadLevel("Play");
                }
                break;
        }
    }

    public void Choose()
    {
    }

    [RPC]
    void NetworkPlayerReady(int chosenPlayerIndex)
    {
        var chosenCharacter = GetCharacter(chosenPlayerIndex);

        // The sender's pick goes into the slot opposite the receiver's role: a client stores it as
        // player1 and the server as player2.
        if (Network.isClient)
        {
            GameSession.instance.player1 = chosenCharacter;
        }
        else
        {
            GameSession.instance.player2 = chosenCharacter;
        }

        _opponentReady = true;

        if (_playerReady && _opponentReady)
        {
            LoadController.instance.LoadLevel("Play");
        }
    }

    /// <summary>
    /// Matches by object name and returns -1 when nothing matches; GetCharacter clamps that -1 to
    /// index 0.
    /// </summary>
    public int GetCharacterIndex(PlayerCharacter character)
    {
        for (var i = 0; i < _characters.Length; i++)
        {
            if (character.name == _characters[i].name)
                return i;
        }
        return -1;
    }

    public PlayerCharacter GetCharacter(int index)
    {
        return _characters[Mathf.Clamp(index, 0, _characters.Length - 1)];
    }
}
