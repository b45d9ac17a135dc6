using UnityEngine;

/// <summary>
/// Single instance that eases Time.timeScale towards a target, returns it to 1 after a real-time
/// delay, and handles pause.
/// </summary>
public class TimeScaleController : MonoBehaviour {

    public float smoothing = 0.2f;
    private float targetTimeScale = 1f;
    private float snapTreshold = 0.01f;
    private float timer;
    public static TimeScaleController instance = null;

    private float storedTimeScale;
    private bool paused = false;

    // Start is called before the first frame update
    void Start() {
        if (instance == null) {
            instance = this;
        } else {
            // Removes only this component from a duplicate, not its GameObject.
            Destroy(this);
        }
    }

    // Update is called once per frame
    void Update() {
        if (!paused) {
            // Smoothly lerp time back to normal.
            if (Time.timeScale != targetTimeScale) {
                // Smoothing is a per-frame fraction, so the easing speed depends on frame rate.
                Time.timeScale = Mathf.Lerp(Time.timeScale, targetTimeScale, smoothing);
            }
            // Snap time to target once treshold is reached so lerp() doesn't vibrate endlessly.
            if (Mathf.Abs(Time.timeScale - targetTimeScale) < snapTreshold) {
                Time.timeScale = targetTimeScale;
            }

            // Start a timer and at the end, reset timescale.
            if (timer > 0) {
                // Unscaled time so a slowed game does not stretch the reset delay.
                timer -= Time.unscaledDeltaTime;
                if (timer <= 0) {
                    timer = 0;
                    targetTimeScale = 1f;
                }
            }

            //FixedUpdate should always match real time
            Time.fixedDeltaTime = Time.timeScale * 0.02f;
        }
    }

    // Sets the timeScale.
    // resetTime sets the time in seconds until timeScale resets.
    public void SetTimeScale(float timeScale, float resetTime) {
        targetTimeScale = timeScale;
        timer = resetTime;
    }

    // Pause the game by setting the timeScale to 0, but store the current timescale for unpausing.
    public void PauseGame() {
        paused = true;
        // Stores the current, possibly mid-lerp, scale so unpausing resumes from the same value.
        storedTimeScale = Time.timeScale;
        Time.timeScale = 0f;
    }

    // Unpause the game by resetting the timescale.
    public void UnpauseGame() {
        paused = false;
        Time.timeScale = storedTimeScale;
    }
}
