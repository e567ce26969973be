/*
 * Each LateUpdate moves a camera target onto the player's position and then shakes this transform
 * locally from a trauma value. If the camera drifts more than 25 units from the target, the
 * virtual camera is snapped onto it. Other code raises trauma through AddTrauma or SetTrauma, and
 * it decays over unscaled time.
 */
using Cinemachine;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public static CameraController Instance;

    public CinemachineVirtualCamera virtualCamera;
    public Transform cameraTarget;
    public float maxXShake;
    public float maxYShake;
    public float maxRotationalShake;

    public float shakeSpeed;
    public float traumaLossSpeed;
    float trauma = 0;
    float shakeSeed;

    private void Awake()
    {
        Instance = this;

        shakeSeed = Random.Range(0f, 100f);
    }

    void LateUpdate()
    {
        cameraTarget.position = new Vector2(PlayerController.Instance.transform.position.x, PlayerController.Instance.transform.position.y);

        // Just in case something REALLY bad happens.
        if (Vector2.Distance(transform.position, cameraTarget.position) > 25)
            virtualCamera.ForceCameraPosition(cameraTarget.position, Quaternion.identity);

        DoCameraShake();
    }

    void DoCameraShake()
    {
        // Squaring trauma makes the shake fade quickly at low trauma: a trauma of 0.5 gives a
        // quarter of the maximum offsets.
        var shake = Mathf.Pow(trauma, 2);

        // Shake Values
        var cameraShakeAngle = maxRotationalShake * shake * (Mathf.PerlinNoise(shakeSeed, Time.unscaledTime * shakeSpeed) * 2 - 1);
        // Seeds offset by 1 and 2 read separate noise rows, so X, Y and angle move independently;
        // the noise times 2 minus 1 is roughly -1 to 1.
        var cameraShakeX = maxXShake * shake * (Mathf.PerlinNoise(shakeSeed + 1, Time.unscaledTime * shakeSpeed) * 2 - 1);
        var cameraShakeY = maxYShake * shake * (Mathf.PerlinNoise(shakeSeed + 2, Time.unscaledTime * shakeSpeed) * 2 - 1);

        transform.localPosition = new Vector2(cameraShakeX, cameraShakeY);
        transform.localEulerAngles = new Vector3(0, 0, cameraShakeAngle);


        // Decay trauma
        AddTrauma(-traumaLossSpeed * Time.unscaledDeltaTime);
    }

    public void AddTrauma(float t)
    {
        // Clamping keeps trauma between 0 and 1, so decay stops at zero and repeated hits cap at
        // one.
        trauma = Mathf.Clamp01(trauma + t);
    }

    public void SetTrauma(float t)
    {
        trauma = Mathf.Clamp01(t);
    }
}
