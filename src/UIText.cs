/*
 * On start, copies the shared UI font and font color from the MenuManager singleton onto this
 * object's TextMeshProUGUI component.
 */
using UnityEngine;
using TMPro;

public class UIText : MonoBehaviour {
    [TextArea]
    public string Notes = "Fetch TMP font and font color from MenuManager.";

    void Start() {
        updateFont();    
    }

    void updateFont() {
        GetComponent<TextMeshProUGUI>().font = MenuManager.instance.globalUIFont;
        GetComponent<TextMeshProUGUI>().color = MenuManager.instance.globalUIFontColor;
    }

}
