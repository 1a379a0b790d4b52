using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Text filled from the localization key; LocalizationHelper.UpdateText refills it when the
/// language changes.
/// </summary>
public class UITextLocalized : MonoBehaviour
{
    public string key;

    [HideInInspector]
    public Text text;

    void Awake()
    {
        text = GetComponent<Text>();
    }

    // LocalizationHelper clears its list in Awake, so the text joins it in Start.
    void Start()
    {
        LocalizationHelper.instance.textLocalizedList.Add(this);
        if (LocalizationHelper.instance.isLoaded)
        {
            LocalizationHelper.instance.UpdateText(this);
        }
    }
}
