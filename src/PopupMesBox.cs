using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message box: a title, a content and an OK button with an optional Cancel. Also asks for a
/// rating and offers a rewarded video that unlocks the current stage.
/// </summary>
public class PopupMesBox : MonoBehaviour
{
    public Text titleText;
    public Text contentText;
    public Text okButtonText;
    public GameObject cancelButton;

    [Tooltip("Rewarded video for Unlock; its OnFinished ends in GameUIManager.UnlockStage")]
    public AdIronSourceVideoRewardHelper videoReward;

    [HideInInspector]
    public UIAnimation anim;

    public UIAnimation contentAnim;

    public Action cancelAction;
    private Action okAction;

    void Awake()
    {
        anim = GetComponent<UIAnimation>();
    }

    void OnDisable()
    {
        // The box can be hidden through anim alone (back key): its content is hidden with it.
        contentAnim.state = UIAnimation.State.IsHide;
    }

    /// <summary>
    /// onlyOk hides the Cancel button. An empty buttonText leaves "OK" on the button.
    /// </summary>
    public void Show(string title, string content, string buttonText, bool onlyOk, Action ok, Action cancel = null)
    {
        titleText.text = title;
        contentText.text = content;
        okButtonText.text = string.IsNullOrEmpty(buttonText) ? "OK" : buttonText;
        cancelButton.SetActive(!onlyOk);

        okAction = ok;
        cancelAction = cancel;

        anim.Show();
        contentAnim.Show();
    }

    public void RateMe(Action rate, Action later)
    {
        Show(LocalizationHelper.Key("LoveIt"), LocalizationHelper.Key("PleaseFeelFreeToRateAndWriteYourReview"), LocalizationHelper.Key("ThankYou"), false, rate, later);
    }

    /// <summary>
    /// Offers a rewarded video to unlock the current stage.
    /// </summary>
    public void Unlock()
    {
        Show(GameUIManager.curTrack.name.Trim(), LocalizationHelper.Key("WatchAVideo") + " " + LocalizationHelper.Key("toUnlockIt"), LocalizationHelper.Key("FreeWatchAVideo"), false, () =>
        {
            videoReward.Show();
        });
    }

    //Call by button OK
    public void OK()
    {
        var action = okAction;
        Hide();
        if (action != null)
        {
            action();
        }
    }

    //Call by button Cancel
    public void Cancel()
    {
        var action = cancelAction;
        Hide();
        if (action != null)
        {
            action();
        }
    }

    void Hide()
    {
        contentAnim.Hide();
        anim.Hide();
    }
}
