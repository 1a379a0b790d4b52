using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Shows and hides a panel with a fade (when it has a CanvasGroup) and a scale. The state is
/// IsAnimation while it moves, then IsShow or IsHide; the GameObject is active while shown.
/// </summary>
public class UIAnimation : MonoBehaviour
{
    public enum State
    {
        IsHide,
        IsAnimation,
        IsShow
    }

    public enum Kind
    {
        None,
        Popup,
        Navigation,
        Menu
    }

    [Tooltip("Popup, navigation or menu: the list of UIManager it registers in")]
    public Kind kind;

    public State state = State.IsHide;

    public float time = 0.25f;

    [Tooltip("Scale of the panel when hidden")]
    public float scaleFrom = 1f;

    private CanvasGroup canvasGroup;
    private float progress;
    private int playId;

    void Start()
    {
        Register();

        // A panel that starts hidden is not left active.
        if (state == State.IsHide)
        {
            gameObject.SetActive(false);
        }
    }

    // Joins the list of its kind; in Start and on each Show, so a kind set after Awake counts.
    void Register()
    {
        canvasGroup = GetComponent<CanvasGroup>();

        switch (kind)
        {
            case Kind.Popup:
                UIManager.listPopup[name] = this;
                break;
            case Kind.Navigation:
                UIManager.listNavigation[name] = this;
                break;
            case Kind.Menu:
                UIManager.listMenu[name] = this;
                break;
        }
    }

    public void Show()
    {
        Show(false, null, null);
    }

    /// <summary>
    /// fromStart replays the animation from the hidden pose even when already shown. onStart runs
    /// once the panel is active, onDone when the animation ends.
    /// </summary>
    public void Show(bool fromStart, Action onStart, Action onDone)
    {
        Register();
        gameObject.SetActive(true);
        if (fromStart || state == State.IsHide)
        {
            SetPose(0f);
        }

        if (kind == Kind.Popup)
        {
            UIManager.screenPopupName = name;
            // The popup shown last comes first, so the back key closes the top one.
            var below = UIManager.listPopup.Where(x => x.Value != this).ToList();
            UIManager.listPopup.Clear();
            UIManager.listPopup[name] = this;
            foreach (var popup in below)
            {
                UIManager.listPopup[popup.Key] = popup.Value;
            }
        }
        else if (kind == Kind.Navigation)
        {
            UIManager.screenMainName = name;
        }

        if (onStart != null)
        {
            onStart();
        }

        Play(1f, () =>
        {
            state = State.IsShow;
            if (onDone != null)
            {
                onDone();
            }
        });
    }

    public void Hide()
    {
        Hide(null);
    }

    public void Hide(Action onDone)
    {
        if (kind == Kind.Popup)
        {
            UIManager.screenPopupName = string.Empty;
        }

        // Already inactive: it is hidden now.
        if (!gameObject.activeSelf)
        {
            playId++;
            state = State.IsHide;
            if (onDone != null)
            {
                onDone();
            }
            return;
        }

        Play(0f, () =>
        {
            state = State.IsHide;
            gameObject.SetActive(false);
            if (onDone != null)
            {
                onDone();
            }
        });
    }

    // A newer Show or Hide takes over: the older tween no longer moves the panel nor ends it.
    void Play(float to, Action onEnd)
    {
        int id = ++playId;
        state = State.IsAnimation;
        DOVirtual.Float(progress, to, time, (x) =>
        {
            if (id == playId)
            {
                SetPose(x);
            }
        }).OnComplete(() =>
        {
            if (id == playId)
            {
                SetPose(to);
                onEnd();
            }
        });
    }

    void SetPose(float value)
    {
        progress = value;
        if (canvasGroup)
        {
            canvasGroup.alpha = value;
        }
        transform.SetScale(Mathf.Lerp(scaleFrom, 1f, value));
    }
}
