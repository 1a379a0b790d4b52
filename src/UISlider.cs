using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Slider whose value is kept in PlayerPrefs under its own key; GetValueScaled gives the value
/// times scale.
/// </summary>
public class UISlider : MonoBehaviour
{
    public Slider slider;

    [Tooltip("PlayerPrefs key of the value")]
    public string key;

    public float scale = 1f;

    void Awake()
    {
        slider.value = PlayerPrefs.GetFloat(key, slider.value);
        slider.onValueChanged.AddListener(Save);
    }

    public void SetValue(float value)
    {
        slider.value = value;
        Save(value);
    }

    public float GetValueScaled()
    {
        return slider.value * scale;
    }

    void Save(float value)
    {
        PlayerPrefs.SetFloat(key, value);
        PlayerPrefs.Save();
    }
}
