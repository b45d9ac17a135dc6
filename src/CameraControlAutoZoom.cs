using UnityEngine;

/// <summary>
/// Moves the rig to the average of the active targets and zooms so all of them stay in view, within
/// bounds.
/// </summary>
public class CameraControlAutoZoom : MonoBehaviour
{
    public float m_DampTime = 0.2f;                 // Approximate time for the camera to refocus.
    public float m_ScreenEdgeBuffer = 4f;           // Space between the top/bottom most target and the screen edge.
    public float m_MinSize = 6.5f;                  // The smallest orthographic size the camera can be.
    public Transform[] m_Targets;                   // All the targets the camera needs to encompass.
    public Camera m_Camera;                         // Used for referencing the camera.
    public Camera cameraPP;
    public Rect bounds;

    private float m_ZoomSpeed;                      // Reference speed for the smooth damping of the orthographic size.
    private Vector3 m_MoveVelocity;                 // Reference velocity for the smooth damping of the position.
    private Vector3 m_DesiredPosition;              // The position the camera is moving towards.
    private float m_DesiredSize;

    private void Awake()
    {
    }

    private void FixedUpdate()
    {
        // If there are no targets, it can't move, so return.
        if (m_Targets.Length == 0)
            return;

        // Move the camera towards a desired position.
        Move();

        // Change the size of the camera based.
        Zoom();
    }


    private void Move()
    {
        // Find the average position of the targets.
        FindAveragePosition();
        // Clamping uses m_DesiredSize from the previous step, because Zoom runs after Move.
        Bounds();

        // Smoothly transition to that position.
        transform.position = Vector3.SmoothDamp(transform.position, m_DesiredPosition, ref m_MoveVelocity, m_DampTime);
    }


    private void FindAveragePosition()
    {
        Vector3 averagePos = new Vector3();
        int numTargets = 0;

        // Go through all the targets and add their positions together.
        for (int i = 0; i < m_Targets.Length; i++)
        {
            // If the target isn't active, go on to the next one.
            if (m_Targets[i] == null || !m_Targets[i].gameObject.activeSelf)
                continue;

            // Add to the average and increment the number of targets in the average.
            averagePos += m_Targets[i].position;
            numTargets++;
        }

        // If there are targets divide the sum of the positions by the number of them to find the average.
        if (numTargets > 0)
            averagePos /= numTargets;

        // Keep the same z value.
        averagePos.z = transform.position.z;

        // The desired position is the average position;
        m_DesiredPosition = averagePos;
    }

    private void Bounds()
    {
        float desiredX = m_DesiredPosition.x;
        float desiredY = m_DesiredPosition.y;
        float desiredZoom = m_DesiredSize;
        float desiredAspect = m_Camera.aspect;

        // If the view is narrower than the bounds, the centre is clamped so the edges stay inside;
        // otherwise it is centred horizontally.
        if ((desiredZoom * desiredAspect) * 2 < bounds.width)
        {
            // Half-width equals orthographic size times aspect; for example, size 6 at 16:9 gives
            // about 10.67.
            desiredX = Mathf.Clamp(desiredX, bounds.xMin + (desiredZoom * desiredAspect), bounds.xMax - (desiredZoom * desiredAspect));
        }
        else
        {
            desiredX = (bounds.xMin + bounds.xMax) / 2;
        }

        // No check is made on height, so a view taller than the bounds gives a min above the max.
        desiredY = Mathf.Clamp(desiredY, bounds.yMin + desiredZoom, bounds.yMax - desiredZoom);

        m_DesiredPosition.x = desiredX;
        m_DesiredPosition.y = desiredY;
    }


    private void Zoom()
    {
        // Find the required size based on the desired position and smoothly transition to that size.
        m_DesiredSize = FindRequiredSize();
        m_Camera.orthographicSize = Mathf.SmoothDamp(m_Camera.orthographicSize, m_DesiredSize, ref m_ZoomSpeed, m_DampTime);
        // The second camera takes the size just set, so both show the same view.
        cameraPP.orthographicSize = m_Camera.orthographicSize;
    }


    private float FindRequiredSize()
    {
        // Find the position the camera rig is moving towards in its local space.
        Vector3 desiredLocalPos = transform.InverseTransformPoint(m_DesiredPosition);

        // Start the camera's size calculation at zero.
        float size = 0f;

        // Go through all the targets...
        for (int i = 0; i < m_Targets.Length; i++)
        {
            // ... and if they aren't active continue on to the next target.
            if (m_Targets[i] == null || !m_Targets[i].gameObject.activeSelf)
                continue;

            // Otherwise, find the position of the target in the camera's local space.
            Vector3 targetLocalPos = transform.InverseTransformPoint(m_Targets[i].position);

            // Find the position of the target from the desired position of the camera's local space.
            Vector3 desiredPosToTarget = targetLocalPos - desiredLocalPos;

            // Choose the largest out of the current size and the distance of the tank 'up' or 'down' from the camera.
            size = Mathf.Max(size, Mathf.Abs(desiredPosToTarget.y));

            // Choose the largest out of the current size and the calculated size based on the tank being to the left or right of the camera.
            size = Mathf.Max(size, Mathf.Abs(desiredPosToTarget.x) / m_Camera.aspect);
        }

        // Add the edge buffer to the size.
        size += m_ScreenEdgeBuffer;

        // Make sure the camera's size isn't below the minimum.
        size = Mathf.Max(size, m_MinSize);

        return size;
    }

    /// <summary>
    /// Snaps to the framing without damping; bounds are not applied here.
    /// </summary>
    public void SetStartPositionAndSize()
    {
        // Find the desired position.
        FindAveragePosition();

        // Set the camera's position to the desired position without damping.
        transform.position = m_DesiredPosition;

        // Find and set the required size of the camera.
        m_Camera.orthographicSize = FindRequiredSize();
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(new Vector3(bounds.x + bounds.width / 2, bounds.y + bounds.height / 2, 0), new Vector3(bounds.width, bounds.height, 1));
    }
}
