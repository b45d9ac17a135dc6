using UnityEngine;
public class DebugController : MonoBehaviour
{
    public GameObject explosionPrefab;

    /// <summary>
    /// new hides the camera member inherited from Component.
    /// </summary>
    public new Camera camera;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
