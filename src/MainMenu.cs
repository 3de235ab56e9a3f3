/*
 * Handles the main menu buttons. Each mode button sets GameSession.mode and resets every
 * CharacterSelect in the scene, and some also enable a preview camera after a short delay. The
 * difficulty buttons set aiDifficulty. Both cameras start disabled and are turned off again on
 * back, and backing out of online mode disconnects.
 */
using UnityEngine;
using System.Collections;

public class MainMenu : MonoBehaviour
{
    [SerializeField]
    private Camera _characterPreviewCamera;

    [SerializeField]
    private Camera _multiplayerPreviewCamera;

    [SerializeField]
    private AudioClip _menuMusic;

    [SerializeField]
    private UIPanelManager _panelManager;

    [SerializeField]
    private GameObject _gamecenterIcon;

    [SerializeField]
    private GameObject _androidAchievementIcon;

    [SerializeField]
    private GameObject _onlineButton;

    [SerializeField]
    private OnlineMenu _onlineMenu;

    void Start()
    {
        _characterPreviewCamera.enabled = false;
        _multiplayerPreviewCamera.enabled = false;

        MusicController.instance.PlayMusic(_menuMusic, false, true);

        _gamecenterIcon.SetActiveRecursively(false);
        _onlineButton.SetActiveRecursively(false);
    }

    private void ResetCharacterSelection()
    {
        // Resets every CharacterSelect, so both player slots return to their defaults together.
        Object[] charSelects = FindObjectsOfType(typeof(CharacterSelect));
        foreach (Object o in charSelects)
        {
            CharacterSelect characterSelect = o as CharacterSelect;
            characterSelect.ResetCharacterSelection();
        }
    }

    private IEnumerator EnableCamera(Camera toEnable, float duration)
    {
        // The camera switches on only after the delay, for example 0.3 seconds after a mode button
        // is pressed.
        yield return new WaitForSeconds(duration);
        toEnable.enabled = true;
    }

    public void QuickJoustPressed()
    {
        // No camera is enabled here; EasyPressed, MediumPressed and HardPressed each enable the
        // character preview camera.
        GameSession.instance.mode = GameSession.Mode.QuickJoust;
        ResetCharacterSelection();
    }

    public void TwoPlayerPressed()
    {
        GameSession.instance.mode = GameSession.Mode.TwoPlayer;
        StartCoroutine(EnableCamera(_multiplayerPreviewCamera, 0.3f));
        ResetCharacterSelection();
    }

    public void TournamentPressed()
    {
        GameSession.instance.mode = GameSession.Mode.Tournament;
        StartCoroutine(EnableCamera(_characterPreviewCamera, 0.3f));
        ResetCharacterSelection();
    }

    public void OnlinePressed()
    {
        // The reset runs while mode still holds its previous value, so CharacterSelect picks its
        // button activation from that mode rather than from Online.
        ResetCharacterSelection();
        GameSession.instance.mode = GameSession.Mode.Online;
        _panelManager.BringIn("Online Menu");
        _onlineMenu.FindMatch();
    }

    public void ShowMultiplayerCameras()
    {
        StartCoroutine(EnableCamera(_multiplayerPreviewCamera, 0.3f));
    }

    public void HideCharacterCameras()
    {
        _characterPreviewCamera.enabled = false;
        _multiplayerPreviewCamera.enabled = false;
    }

    public void BackPressed()
    {
        HideCharacterCameras();

        if (GameSession.instance.mode == GameSession.Mode.Online)
        {
            OnlineManager.instance.Disconnect();
        }
    }

    public void EasyPressed()
    {
        // Difficulty values are 0.5 for easy, 0.75 for medium and 1 for hard.
        GameSession.instance.aiDifficulty = 0.5f;
        StartCoroutine(EnableCamera(_characterPreviewCamera, 0.3f));
    }

    public void HardPressed()
    {
        GameSession.instance.aiDifficulty = 1f;
        StartCoroutine(EnableCamera(_characterPreviewCamera, 0.3f));
    }

    public void MediumPressed()
    {
        GameSession.instance.aiDifficulty = 0.75f;
        StartCoroutine(EnableCamera(_characterPreviewCamera, 0.3f));
    }

    public void GameCenterPressed()
    {
        DebugUtils.Log("Showing achievements");
        // Opens the in-game achievement panel.
        _panelManager.BringIn("Achievement Menu");
    }
}
