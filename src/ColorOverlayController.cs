/*
 * Sets the colour of every SpriteRenderer on this same GameObject. ChangeColor fetches the
 * renderers itself if it is called before Start.
 */
using UnityEngine;

public class ColorOverlayController : MonoBehaviour
{
    SpriteRenderer[] renderers;
    void Start()
    {
        renderers = GetComponents<SpriteRenderer>();
    }

    public void ChangeColor(Color color)
    {
        if(renderers == null)
        {
            renderers = GetComponents<SpriteRenderer>();
        }

        foreach(SpriteRenderer sprite in renderers)
        {
            sprite.color = color;
        }
    }
}
