/*
 * Loads a JSON table of key/value strings from Resources, named after a culture code such as
 * "vi-VN", and pushes those strings into registered UITextLocalized labels and a set of language
 * toggles. SetLocalized picks the culture, updates the flag image from the matching toggle, then
 * starts the DoLoadLocalized coroutine, which rebuilds the dictionary and calls UpdateView.
 * Toggles are matched to cultures by GameObject name, so a toggle named "fr-FR" stands for French.
 * The static Key lookup goes through the singleton instance, so Awake must have run and a load
 * must have finished before it returns real text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class LocalizationHelper : MonoBehaviour
{
    public Image imageCode;
    public List<Toggle> languagesToggle;
    public static LocalizationHelper instance;
    /// <summary>
    /// Current culture code; it is also the Resources asset name that gets loaded and the toggle
    /// name that gets switched on.
    /// </summary>
    public string localize = "vi-VN";
    public List<UITextLocalized> textLocalizedList = new List<UITextLocalized>();
    /// <summary>
    /// Replaced by a new empty dictionary at the start of every load, so lookups made while a load
    /// is still running get the error text.
    /// </summary>
    private Dictionary<string, string> localizedText;
    /// <summary>
    /// False while a load is running; set by the status callbacks once loading ends.
    /// </summary>
    public bool isLoaded = false;

    /// <summary>
    /// Prefix for missing keys, e.g. key play gives [ERROR] "play".
    /// </summary>
    private string missingTextString = "[ERROR] ";
    
    /// <summary>
    /// Only the first component becomes instance, but every Awake still clears its own label list
    /// and starts a load, and SetLocalized writes to the instance's fields.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        textLocalizedList = new List<UITextLocalized>();
        SetLocalized(string.Empty, s =>
        {
            isLoaded = s;
        });
    }

    public void SetLocalized(string fileName = "", Action<bool> status = null)
    {
        isLoaded = false;
        // An explicit culture is stored as the saved preference; otherwise the saved preference
        // wins and the device language is only the default when nothing has been saved.
        if (!string.IsNullOrEmpty(fileName))
        {
            instance.localize = fileName;
            PlayerPrefs.SetString("localize", instance.localize);
            PlayerPrefs.Save();
        }
        else
        {
            // Example: a Japanese device with no saved preference ends up with ja-JP; Chinese and
            // ChineseSimplified both map to zh-Hans, and any unlisted language gives en-UK.
            var lang = Application.systemLanguage;

            var cultureInfo = "en-UK";
            switch (lang)
            {
                case SystemLanguage.German:
                    cultureInfo = "de-DE";
                    break;
                case SystemLanguage.Spanish:
                    cultureInfo = "es-ES";
                    break;
                case SystemLanguage.French:
                    cultureInfo = "fr-FR";
                    break;
                case SystemLanguage.Indonesian:
                    cultureInfo = "id-ID";
                    break;
                case SystemLanguage.Japanese:
                    cultureInfo = "ja-JP";
                    break;
                case SystemLanguage.Korean:
                    cultureInfo = "ko-KR";
                    break;
                case SystemLanguage.Portuguese:
                    cultureInfo = "pt-BR";
                    break;
                case SystemLanguage.Russian:
                    cultureInfo = "ru-RU";
                    break;
                case SystemLanguage.Vietnamese:
                    cultureInfo = "vi-VN";
                    break;
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.Chinese:
                    cultureInfo = "zh-Hans";
                    break;
                case SystemLanguage.ChineseTraditional:
                    cultureInfo = "zh-Hant";
                    break;
                default:
                    cultureInfo = "en-UK";
                    break;
            }

            instance.localize = PlayerPrefs.GetString("localize", cultureInfo);
        }

        // The flag image takes the sprite of the toggle named after the culture; if no toggle
        // matches or its graphic is not an Image, the flag is left as it was.
        var toggle = languagesToggle.FirstOrDefault(x => x.name == instance.localize);
        if (toggle && toggle.targetGraphic is Image targetImage)
        {
            instance.imageCode.sprite = targetImage.sprite;
        }

        instance.StartCoroutine(instance.DoLoadLocalized(instance.localize, status));
    }

    /// <summary>
    /// Runs as a coroutine on the instance, polling the asynchronous load once per frame until it
    /// is done.
    /// </summary>
    public IEnumerator DoLoadLocalized(string fileName = "", Action<bool> status = null)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            fileName = instance.localize = PlayerPrefs.GetString("localize", "en-UK");
        }

        localizedText = new Dictionary<string, string>();
        var request = Resources.LoadAsync<TextAsset>(fileName);
        while (!request.isDone)
        {
            yield return null;
        }
        if (request.isDone && request.asset != null)
        {
            string dataAsJson = (request.asset as TextAsset).ToString();
            // The asset must have the shape {"items":[{"key":...,"value":...}]} to fill
            // LocalizationData.
            LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(dataAsJson);

            for (int i = 0; i < loadedData.items.Length; i++)
            {
                // Dictionary.Add throws on a repeated key, which ends the coroutine before
                // UpdateView and the status callback run.
                localizedText.Add(loadedData.items[i].key, loadedData.items[i].value);
            }
            UpdateView();
            status?.Invoke(true);
        }
        else
        {
            // A missing asset resets the preference to en-UK and restarts the load, which then
            // reads en-UK back from PlayerPrefs; the caller gets false right away, before the
            // retry finishes.
            Debug.LogError("Cannot find file! " + fileName);
            PlayerPrefs.SetString("localize", "en-UK");
            PlayerPrefs.Save();
            SetLocalized(string.Empty, s =>
            {
                isLoaded = s;
            });
            status?.Invoke(false);
        }
    }

    /// <summary>
    /// Toggles are synced before the labels are rewritten.
    /// </summary>
    public void UpdateView()
    {
        UpdateToggle();
        UpdateText();
    }

    /// <summary>
    /// Duplicates are checked by reference, then all toggle states are resynced to the current
    /// culture.
    /// </summary>
    public void AddToggleToList(Toggle toggle)
    {
        if (!languagesToggle.Contains(toggle))
        {
            languagesToggle.Add(toggle);
        }
        UpdateToggle();
    }
    
    /// <summary>
    /// Duplicates here are checked by name, and only the first toggle that is on is used; a reload
    /// starts only when its name differs from the current culture.
    /// </summary>
    public void LanguageToggle(Toggle toggle)
    {
        if (!languagesToggle.Any(x => x.name == toggle.name))
        {
            languagesToggle.Add(toggle);
        }

        if (languagesToggle != null && languagesToggle.Any())
        {
            var selectedToggle = languagesToggle.FirstOrDefault(x => x.isOn);
            if (selectedToggle != null)
            {
                if (selectedToggle.name != localize)
                {
                    SetLocalized(selectedToggle.name, status =>
                    {
                        isLoaded = status;
                        if (StageListView.instance != null)
                        {
                            // After the new language has loaded, the stage list is refilled and
                            // scrolled to one past UserData.lastPlayStage.
                            StageListView.instance.FillData(false, _ =>
                            {
                                StageListView.instance.uiListView.ScrollTo(GameUIManager.UserData.lastPlayStage + 1);
                            });
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Exactly the toggle whose name equals the culture ends up on; if none matches, all are off.
    /// </summary>
    public void UpdateToggle()
    {
        if (languagesToggle != null)
        {
            foreach (var toggle in languagesToggle)
            {
                if (toggle.name == localize)
                {
                    toggle.isOn = true;
                }
                else
                {
                    toggle.isOn = false;
                }
            }
        }
    }

    IEnumerator SetValue(UITextLocalized ui, Action<string> value)
    {
        while (instance == null || !instance.localizedText.Any())
        {
            yield return null;
        }

        if (!string.IsNullOrEmpty(ui.key))
        {
            ui.text.text = Key(ui.key);
        }
    }
    /// <summary>
    /// Returns the stored string, or the error prefix plus the quoted key, which is also logged
    /// through UILogView.
    /// </summary>
    public static string Key(string key)
    {
        var s = instance.missingTextString + "\"" + key + "\"";

        if (instance.localizedText.ContainsKey(key))
        {
            s = instance.localizedText[key];
        }
        else
        {
            UILogView.LogError(s);
        }

        return s;
    }
    /// <summary>
    /// Rewrites every registered label from the current dictionary.
    /// </summary>
    public void UpdateText()
    {
        foreach (var textLocalized in textLocalizedList)
        {
            UpdateText(textLocalized);
            UpdateFont(textLocalized.text);
        }
    }
    public void UpdateFont(Text text)
    {
    }

    /// <summary>
    /// Labels with an empty key keep their text.
    /// </summary>
    public void UpdateText(UITextLocalized ui)
    {
        if (!string.IsNullOrEmpty(ui.key))
        {
            ui.text.text = Key(ui.key);
        }
    }
}
/// <summary>
/// JsonUtility only fills [Serializable] classes through their public fields, so these names must
/// match the JSON.
/// </summary>
[Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}
[Serializable]
public class LocalizationItem
{
    public string key;
    public string value;
}
