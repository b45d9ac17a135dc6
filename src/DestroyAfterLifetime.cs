using UnityEngine;

public class DestroyAfterLifetime : MonoBehaviour
{
    public float lifetime = 5.0f;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Destroyed on the frame after the lifetime drops below zero.
        if(lifetime < 0)
        {
            Destroy(gameObject);
        }

        lifetime -= Time.deltaTime;
    }
}
