using UnityEngine;

/// <summary>
/// Lowers child sprite alpha by speed per second. With speed 1, an opaque sprite reaches zero in
/// about one second.
/// </summary>
public class Fade : MonoBehaviour {
    public float speed = 1f;

    private SpriteRenderer[] renderers;

    // Start is called before the first frame update
    void Start()
    {
        renderers = GetComponentsInChildren<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        foreach (var r in renderers) {
            // Skips renderers destroyed since Start.
            if (r != null) {
                var col = r.color;
                col.a -= speed * Time.deltaTime;
                r.color = col;

                // The whole object goes as soon as any one renderer reaches zero alpha.
                if (col.a <= 0) {
                    Destroy(gameObject);
                }
            }
        }
    }
}
