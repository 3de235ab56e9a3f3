/*
 * Switches rendering between a split view of two player cameras and a single collision camera,
 * fading between them with a captured frame, and runs a frozen-time zoom sequence on a killing
 * blow. Game flow code calls SetSplitView, SetCollisionView, FollowTransform and Restart, and each
 * starts the SwitchCameras coroutine with the cameras that should end up enabled. SwitchCameras
 * redirects the enabled cameras into a shared render texture for one frame, swaps which cameras
 * are enabled, then fades out a full-screen sprite that shows that texture. Update polls the
 * damage records each frame and starts the impact sequence once per round, until Restart clears
 * the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : SingletonBehaviour<CameraController>
{
    [SerializeField]
    private Camera _player1Camera;
    [SerializeField]
    private Camera _player2Camera;
    [SerializeField]
    private Camera _collisionCamera;
    [SerializeField]
    private Camera _uiCamera;
    [SerializeField]
    private Camera _transitionCamera;
    [SerializeField]
    private Camera _blankCamera;
    /// <summary>
    /// Pose captured in Start. Restart returns to it, and SetCollisionViewPosition keeps its y and
    /// z while changing only x.
    /// </summary>
    private Vector3 _collisionCameraStartPosition;
    private Quaternion _collisionCameraStartRotation;
    private Vector3 _collisionCameraVelocity;
    private List<Camera> _allCameras;
    private RenderTexture _transitionBuffer;
    private bool _showedImpactCam;

    public override void Awake()
    {
        base.Awake();
        // Non-registered duplicates stop here, so only the singleton builds the camera list.
        if (this != SingletonBehaviour<CameraController>.instance)
        {
            return;
        }
        // Only the two player cameras and the collision camera are toggled by SwitchCameras. The
        // UI, transition and blank cameras are left as they are.
        _allCameras = new List<Camera>();
        _allCameras.Add(_player1Camera);
        _allCameras.Add(_player2Camera);
        _allCameras.Add(_collisionCamera);
    }

    private void Start()
    {
        _collisionCameraStartPosition = _collisionCamera.transform.position;
        _collisionCameraStartRotation = _collisionCamera.transform.rotation;
        _player1Camera.transparencySortMode = TransparencySortMode.Orthographic;
        _player2Camera.transparencySortMode = TransparencySortMode.Orthographic;
        _collisionCamera.transparencySortMode = TransparencySortMode.Orthographic;
        // GameCamera stays off until FollowTransform, so the collision camera moves only where
        // this class places it.
        _collisionCamera.GetComponent<GameCamera>().enabled = false;
        // Screen-sized buffer with a 24-bit depth buffer that receives the last frame before a
        // camera switch.
        _transitionBuffer = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.Default);
        Material material = new Material(Shader.Find("Sprite/Vertex Colored, Fast"));
        material.mainTexture = _transitionBuffer;
        // Orthographic size is half the vertical view in world units, so the view spans
        // Screen.height units, matching the sprite height set below. The integer division drops
        // half a unit on odd heights.
        _transitionCamera.orthographicSize = Screen.height / 2;
        Sprite transitionSprite = _transitionCamera.GetComponentInChildren<Sprite>();
        transitionSprite.renderer.material = material;
        transitionSprite.SetSize(Screen.width, Screen.height);
        transitionSprite.SetUVs(new Rect(0f, 0f, 1f, 1f));
        transitionSprite.UpdateUVs();
        // The transition camera renders only while a fade is running.
        _transitionCamera.enabled = false;
    }

    public void Restart(bool performTransition = false)
    {
        _collisionCamera.transform.position = _collisionCameraStartPosition;
        _collisionCamera.transform.rotation = _collisionCameraStartRotation;
        // The switch is forced because callers have usually already returned to split view.
        // Without forcing, SwitchCameras would skip the fade.
        if (performTransition)
        {
            StartCoroutine(SwitchCameras(new Camera[]
            {
                _player1Camera,
                _player2Camera
            }, 1f, true));
        }
        // Allows the impact sequence to play again in the next round.
        _showedImpactCam = false;
    }

    /// <summary>
    /// The fade uses realtimeSinceStartup, so it keeps running under a slowed or frozen time scale.
    /// Example: with duration 0.1 and 0.05 s elapsed, the sprite alpha is 0.5. The loop ends once
    /// the remaining time reaches zero or below.
    /// </summary>
    private IEnumerator SwitchCameras(Camera[] toCameras, float duration, bool forceTransition = false)
    {
        List<Camera> newCameras = new List<Camera>(toCameras);
        bool noTransitionNeeded = true;
        DebugUtils.Log("Starting transition");
        // Every enabled camera renders into the buffer. A single enabled camera that is not among
        // the targets means a visible change, so a fade is needed. With no camera enabled, the
        // flag stays true.
        foreach (Camera camera in _allCameras)
        {
            if (camera.enabled)
            {
                DebugUtils.Log("Transitioning camera " + camera.gameObject.name);
                camera.targetTexture = _transitionBuffer;
                if (!newCameras.Contains(camera))
                {
                    noTransitionNeeded = false;
                }
            }
        }
        // Example: switching to split view while split view is already on changes nothing, unless
        // forceTransition is set.
        bool skipTransition = noTransitionNeeded && !forceTransition;
        if (skipTransition)
        {
            // The direct switch still clears every target texture set above and enables exactly
            // the target cameras.
            foreach (Camera camera in _allCameras)
            {
                camera.targetTexture = null;
                camera.enabled = newCameras.Contains(camera);
            }
            DebugUtils.Log("No transition needed!");
            yield break;
        }
        // The sprite starts opaque, so it hides the switch until the fade begins.
        _transitionCamera.GetComponentInChildren<Sprite>().Color = Color.white;
        _transitionCamera.enabled = true;
        _blankCamera.targetTexture = _transitionBuffer;
        // Waiting for the end of the frame lets the redirected cameras finish drawing into the
        // buffer before they are released and toggled.
        yield return new WaitForEndOfFrame();
        _blankCamera.targetTexture = null;
        DebugUtils.Log("Captured frame");
        foreach (Camera camera in _allCameras)
        {
            camera.targetTexture = null;
            camera.enabled = newCameras.Contains(camera);
        }
        float fadeTimeLeft = duration;
        float lastTime = Time.realtimeSinceStartup;
        while (fadeTimeLeft > 0f)
        {
            _transitionCamera.GetComponentInChildren<Sprite>().Color = new Color(1f, 1f, 1f, Mathf.Clamp01(fadeTimeLeft / duration));
            // Real elapsed time is measured each frame, which keeps the fade independent of
            // Time.timeScale.
            fadeTimeLeft -= Time.realtimeSinceStartup - lastTime;
            lastTime = Time.realtimeSinceStartup;
            yield return null;
        }
        DebugUtils.Log("Finished transition");
        _transitionCamera.enabled = false;
    }

    public void FollowTransform(Transform toFollow)
    {
        _collisionCamera.GetComponent<GameCamera>().enabled = true;
        _collisionCamera.GetComponent<GameCamera>().followTarget = toFollow;
        // A targetFov of 15 makes GameCamera zoom gradually from its current field of view while
        // it tracks the target along x.
        _collisionCamera.GetComponent<GameCamera>().targetFov = 15f;
        StartCoroutine(SwitchCameras(new Camera[]
        {
            _collisionCamera
        }, 0.1f, false));
    }

    public void SetSplitView()
    {
        StartCoroutine(SwitchCameras(new Camera[]
        {
            _player1Camera,
            _player2Camera
        }, 0.1f, false));
        SingletonBehaviour<UIController>.instance.ShowHUD(true);
    }

    private void SetCollisionViewPosition()
    {
        Vector3 position = _collisionCameraStartPosition;
        Player player1 = SingletonBehaviour<GameController>.instance.player1;
        Player player2 = SingletonBehaviour<GameController>.instance.player2;
        // Predicts where the players meet from their x velocities: timeToMeet is the gap divided
        // by the closing speed, and the camera goes to player1's position at that time. Example:
        // player1 at -10 moving +5 and player2 at 10 moving -5 give timeToMeet 2 and x = 0.
        if (player1.velocity.x != player2.velocity.x)
        {
            float timeToMeet = (player2.position.x - player1.position.x) / (player1.velocity.x - player2.velocity.x);
            position.x = player1.position.x + (timeToMeet * player1.velocity.x);
        }
        else
        {
            // Equal x velocities would divide by zero, so the midpoint is used instead.
            position.x = 0.5f * (SingletonBehaviour<GameController>.instance.player1.position.x + SingletonBehaviour<GameController>.instance.player2.position.x);
        }
        _collisionCamera.transform.position = position;
    }

    public bool ArePlayersInCollisionView()
    {
        // Before the collision camera is active, it is moved to where SetCollisionView would place
        // it. The test then matches the view the switch would produce.
        if (!_collisionCamera.enabled)
        {
            SetCollisionViewPosition();
        }
        Vector3 player1Viewport = _collisionCamera.WorldToViewportPoint(SingletonBehaviour<GameController>.instance.player1.position);
        Vector3 player2Viewport = _collisionCamera.WorldToViewportPoint(SingletonBehaviour<GameController>.instance.player2.position);
        // Viewport x runs from 0 to 1 across the view. The test checks that player1 is right of -1
        // and player2 is left of 1.
        return ((player1Viewport.x > -1f) && (player2Viewport.x < 1f));
    }

    public void SetCollisionView()
    {
        StartCoroutine(SwitchCameras(new Camera[]
        {
            _collisionCamera
        }, 0.1f, false));
        _collisionCameraVelocity = Vector3.zero;
        SingletonBehaviour<UIController>.instance.ShowHUD(false);
        // On the fade path, the collision camera is enabled only after the end-of-frame capture,
        // so its first rendered frame is from this position.
        SetCollisionViewPosition();
    }

    /// <summary>
    /// Freezes time and shows three still shots moving toward the hit point, each held for 0.25 s
    /// of real time. With numShots at 3, 2 and 1, the camera sits 20, 15 and 10 units back along -z
    /// from the hit. Time then resumes at the saved scale, and after one more real second the
    /// camera returns to where it started.
    /// </summary>
    private IEnumerator ImpactCam(Vector3 position)
    {
        DebugUtils.Log("Starting impact cam");
        Vector3 startingCameraPosition = _collisionCamera.transform.position;
        float startingScale = Time.timeScale;
        // A time scale of 0 stops scaled time, so the waits below use realtimeSinceStartup.
        Time.timeScale = 0f;
        int numShots = 3;
        while (numShots > 0)
        {
            Vector3 cameraPosition = position + (Vector3.back * ((numShots * 5f) + 5f));
            _collisionCamera.transform.position = cameraPosition;
            float timer = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < (timer + 0.25f))
            {
                yield return null;
            }
            numShots--;
        }
        Time.timeScale = startingScale;
        float resumeTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < (resumeTime + 1f))
        {
            yield return null;
        }
        _collisionCamera.transform.position = startingCameraPosition;
        DebugUtils.Log("Finishing impact cam");
    }

    private void Update()
    {
        // Hits accumulate until DamageController.Reset, so the flag, not the list, keeps a killing
        // blow from restarting the sequence on later frames.
        if (_collisionCamera.enabled && (Singleton<DamageController>.instance.hits.Count > 0))
        {
            foreach (DamageController.Hit hit in Singleton<DamageController>.instance.hits)
            {
                if (hit.isKillingBlow && !_showedImpactCam)
                {
                    StartCoroutine(ImpactCam(hit.worldPosition));
                    _showedImpactCam = true;
                }
            }
        }
    }
}
