using UnityEngine;
public class cameraFollow : MonoBehaviour
{
    public GameObject objectToFollow;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (objectToFollow != null)
        {
            // z is fixed at -1 to keep the camera in front of the 2D scene.
            Vector3 temp = new Vector3(objectToFollow.transform.position.x, objectToFollow.transform.position.y, -1f);
            transform.position = temp;
        }
    }
}
