using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The one toast panel: notice, loading, error, unlock and warning. Notices hide after their
/// seconds and loading after its time-out; the others after timeAutoHide.
/// </summary>
public class UIToast : MonoBehaviour
{
    public static UIToast instance { get; set; }

    public Text message;

    public UIAnimation anim;

    public ToastType toastType = ToastType.None;

    public float timeAutoHide = 3f;

    private Coroutine hideRoutine;

    void Awake()
    {
        instance = this;
    }

    public void ShowNotice(string value, float seconds)
    {
        Show(ToastType.Notice, value, seconds);
    }

    // Stays until Hide.
    public void ShowLoading()
    {
        Show(ToastType.Loading, LocalizationHelper.Key("LoadingPleaseWait"), 0);
    }

    public void ShowLoading(string value, float seconds)
    {
        Show(ToastType.Loading, value, seconds);
    }

    public void ShowError(string value)
    {
        Show(ToastType.Error, value, timeAutoHide);
    }

    public void ShowUnlock(string value)
    {
        Show(ToastType.Unlock, value, timeAutoHide);
    }

    public void ShowWaring(string value)
    {
        Show(ToastType.Warning, value, timeAutoHide);
    }

    /// <summary>
    /// Hides a loading toast; other toasts stay for their own time.
    /// </summary>
    public void Hide()
    {
        Hide(false);
    }

    /// <summary>
    /// force hides the toast whatever it shows.
    /// </summary>
    public void Hide(bool force)
    {
        if (!force && toastType != ToastType.Loading)
        {
            return;
        }

        StopHide();
        anim.Hide(() =>
        {
            toastType = ToastType.None;
        });
    }

    void Show(ToastType type, string value, float seconds)
    {
        toastType = type;
        message.text = value;
        anim.Show();

        StopHide();
        if (seconds > 0)
        {
            hideRoutine = StartCoroutine(DoHide(seconds));
        }
    }

    void StopHide()
    {
        if (hideRoutine != null)
        {
            StopCoroutine(hideRoutine);
            hideRoutine = null;
        }
    }

    IEnumerator DoHide(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        hideRoutine = null;
        Hide(true);
    }
}
