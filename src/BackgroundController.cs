/*
 * Keeps this object on the camera's x and y every frame. It shifts each background layer by a
 * fraction of that x, wrapped into one tile width, for parallax.
 */
using UnityEngine;

public class BackgroundController : MonoBehaviour
{

    public Transform[] layers;
    public float tileWidth;
    public Transform cam;

    // Update is called once per frame
    void Update()
    {
        //camFollow
        Vector3 pos = transform.position;
        pos.x = cam.position.x;
        pos.y = cam.position.y;
        transform.position = pos;

        for (int i = 0; i < layers.Length; i++)
        {
            //scrollrate
            float temp = -transform.position.x / (i + 2);

            Vector3 newPos = layers[i].localPosition;
            // Layer i scrolls at 1/(i+2) of camera speed. For example, camera x 30 on layer 1
            // gives -10, and Repeat(-10, 8) gives 6.
            newPos.x = Mathf.Repeat(temp, tileWidth);
            layers[i].localPosition = newPos;
        }
    }
}
