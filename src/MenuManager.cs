using UnityEngine;
using TMPro;

/// <summary>
/// Holds the font and colour that every UIText takes.
/// </summary>
public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    public TMP_FontAsset globalUIFont;
    public Color globalUIFontColor = Color.white;

    void Awake()
    {
        instance = this;
    }
}
