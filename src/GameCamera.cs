/*
 * Each physics step, eases the camera's field of view toward targetFov. When a target is set, it
 * also moves the camera to the target's x while keeping its own y and z.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    [SerializeField]
    private float _smoothTime = 1f;
    public float targetFov;
    public Transform followTarget;
    private Vector3 _cameraVelocity;

    private void Awake()
    {
        targetFov = camera.fov;
        _cameraVelocity = Vector3.zero;
    }

    private void OnEnable()
    {
        _cameraVelocity = Vector3.zero;
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime is the physics step, so at 1/60 s about 1.7% of the
        // remaining gap closes per step.
        camera.fov = Mathf.Lerp(camera.fov, targetFov, Time.deltaTime);
        if (followTarget != null)
        {
            Vector3 position = followTarget.position;
            position.z = transform.position.z;
            position.y = transform.position.y;
            transform.position = position;
        }
    }
}
