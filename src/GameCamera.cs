using UnityEngine;

/// <summary>
/// Eases the field of view toward targetFov and, when a target is set, follows only its x position.
/// </summary>
public class GameCamera : MonoBehaviour
{
    [SerializeField]
    private float _smoothTime = 1f;
    public float targetFov;
    public Transform followTarget;
    private Vector3 _cameraVelocity;

    private void Awake()
    {
        this.targetFov = this.camera.fov;
        this._cameraVelocity = Vector3.zero;
    }

    private void OnEnable()
    {
        // Clears any leftover velocity each time the component is re-enabled.
        this._cameraVelocity = Vector3.zero;
    }

    private void FixedUpdate()
    {
        // Lerp with the frame time as the factor is an approach that slows as it nears the target,
        // not a fixed-length animation.
        this.camera.fov = Mathf.Lerp(this.camera.fov, this.targetFov, Time.deltaTime);
        if (this.followTarget != null)
        {
            Vector3 position = this.followTarget.position;
            position.z = base.transform.position.z;
            position.y = base.transform.position.y;
            base.transform.position = position;
        }
    }
}
