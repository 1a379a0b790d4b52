/*
 * Log and LogError both route through Show, which adds a line to the view only when three things
 * hold: isDebugMode is set, the per-call show flag is true, and an awake instance has a view.
 * Otherwise the message reaches only the console. Errors are wrapped in a red rich-text color tag.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// In-game log: every line goes to the console, and to the view while isDebugMode.
/// </summary>
public class UILogView : MonoBehaviour
{
    public static bool isDebugMode;

    public static UILogView instance { get; set; }

    public Text view;

    public int maxLength = 5000;

    void Awake()
    {
        instance = this;
    }

    public static void Log(string msg, bool show = true)
    {
        Debug.Log(msg);
        Show(msg, show);
    }

    public static void LogError(string msg, bool show = true)
    {
        Debug.LogError(msg);
        Show("<color=red>" + msg + "</color>", show);
    }

    static void Show(string msg, bool show)
    {
        if (isDebugMode && show && instance != null && instance.view != null)
        {
            // The newest message goes first, so cutting to maxLength drops the oldest text at the
            // end; with 5000, only characters 0 to 4999 stay.
            var text = msg + "\n" + instance.view.text;
            instance.view.text = text.Length > instance.maxLength ? text.Substring(0, instance.maxLength) : text;
        }
    }
}
