/*
 * Shakes the camera as a single shared instance. Shake raises the strength and restarts a burst of
 * shakeInstanceCount random targets. Update eases the camera's local position toward each target
 * using unscaled time, so the shake also runs while time is scaled. When the burst ends, the
 * target returns to zero and the strength resets.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{   public static CameraShake instance;
    public float shakeMultiplier = 1;
    public float baseAmount = 1;
    public float shakeTime = 0.1f;
    public float dampTime = 0.01f;
    public int shakeInstanceCount = 5;
    private Vector3 desiredPosition = Vector3.zero;
    Vector3 currentPosition = Vector3.zero;
    Vector3 moveVelocity = Vector3.zero;
    public Camera camera;
    float currentAmount = 0;
    int shakeInstance = 0;
    float timer = 0;
    private void Start()
    {
        if (instance == null)
            instance = this;
        else
            Destroy(this);
    }
    void Update()
    {
        currentPosition = Vector3.SmoothDamp(currentPosition, desiredPosition, ref moveVelocity, dampTime, Mathf.Infinity, Time.unscaledDeltaTime);
        // The offset is multiplied by orthographicSize, so the shake looks the same at any zoom.
        camera.transform.localPosition = currentPosition * camera.orthographicSize;
        if (timer <= 0)
        {
            if (shakeInstance > 0)
            {
                RandomizePosition();
                shakeInstance--;
                // For example, 0.1 s over 5 instances picks a new target every 0.02 s.
                timer = shakeTime / shakeInstanceCount;
            }
            else
            {
                desiredPosition = Vector3.zero;
                currentAmount = 0;
            }
        }
        else
        {
            timer -= Time.unscaledDeltaTime;
        }
    }
    void RandomizePosition()
    {
        // Each axis lands between -currentAmount*shakeMultiplier and
        // +currentAmount*shakeMultiplier.
        desiredPosition = new Vector3((UnityEngine.Random.value - 0.5f) * 2 * currentAmount * shakeMultiplier, (UnityEngine.Random.value - 0.5f) * 2 * currentAmount * shakeMultiplier, 0);
    }
    public void Shake(float amount)
    {
        float newAmount = amount * baseAmount;
        // A weaker shake during a stronger burst is ignored, because currentAmount resets only
        // after the burst finishes.
        if (newAmount > currentAmount)
        {
            currentAmount = newAmount;
            shakeInstance = shakeInstanceCount;
        }
    }
}
