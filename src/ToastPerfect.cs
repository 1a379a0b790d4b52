/*
 * Shows short text toasts on the gameplay canvas. The static Show scans every toast in a shared
 * list: it reuses the text of one that is still animating in, or spawns a new toast from the
 * prefab. A new toast slides down and fades in, or pops in place when a fully shown toast already
 * stands at the target. It then waits timeAutoHide, fades out and recycles itself.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ToastPerfect : MonoBehaviour
{
    /// <summary>
    /// Toasts are added here when spawned; toasts in the IsHide state are skipped in the scan.
    /// </summary>
    private static List<ToastPerfect> allToast = new List<ToastPerfect>();
    public static ToastPerfect instance { get; set; }

    public Text message;

    public float timeAutoHide = 3f;
    private float defaultAutoHide;

    public float timeToIn = .5f;
    public float timeToOut = .2f;

    private UIAnimation.State state = UIAnimation.State.IsHide;
    private RectTransform rectTransform;
    private RectTransform rootCanvasTransform;

    private Vector3 from;
    private Vector3 to;

    private Transform parent;

    /// <summary>
    /// An empty or null value is ignored. An autoHide of 0 means the default captured in Awake.
    /// </summary>
    public static void Show(ToastPerfect prefab, string value, float autoHide = 0)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        var hasBlank = false;
        var isChanging = false;
        for (int i = 0; i < allToast.Count; i++)
        {
            var toast = allToast[i];
            if (toast.state == UIAnimation.State.IsHide)
            {
                continue;
            }

            // The first visible toast receives the new text, and if it is still animating in, no
            // new toast is spawned.
            if (isChanging == false)
            {
                isChanging = toast.state == UIAnimation.State.IsAnimation;
                toast.message.text = value;
            }

            // Set when some toast is fully opaque, at the target position and has text; the new
            // toast then appears in place with a scale pop.
            if (hasBlank == false)
            {
                hasBlank = toast.message.color.a == 1 && toast.rectTransform.anchoredPosition == Vector2.zero && !string.IsNullOrEmpty(toast.message.text);
            }

            // Toasts in IsShow are only waiting out their auto-hide delay; their text is cleared,
            // so a new toast can replace them.
            if (toast.state == UIAnimation.State.IsShow)
            {
                toast.message.text = string.Empty;
            }
        }

        if (isChanging == false)
        {
            var toast = prefab.Spawn();
            toast.Show(value, autoHide, hasBlank);
            allToast.Add(toast);
        }
    }


    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        defaultAutoHide = timeAutoHide;
		// Needs GameUIManager and its gamePlayCanvas to exist already; toasts are placed under the
		// canvas's first child.
		rootCanvasTransform = GameUIManager.instance.gamePlayCanvas.GetComponent<RectTransform>();
		parent = GameUIManager.instance.gamePlayCanvas.transform.GetChild(0);
    }


    private void Show(string value, float autoHide, bool hasPrevious)
    {
        message.text = value;

        timeAutoHide = autoHide != 0 ? autoHide : defaultAutoHide;
        transform.SetParent(parent, false);

        ShowAnimation(hasPrevious);
    }
	
	public void HideAnimation()
    {
        // During the auto-hide delay the state stays IsShow and turns IsHide once the fade-out
        // starts, which is what the static Show checks.
        state = UIAnimation.State.IsShow;

        message.DOKill();
        message.DOFade(0, timeToOut).OnStart(() =>
        {
            state = UIAnimation.State.IsHide;
        }).OnComplete(() =>
        {
			gameObject.Recycle();
        }).SetDelay(timeAutoHide);
    }


    private void ShowAnimation(bool hasPrevious)
    {
        state = UIAnimation.State.IsAnimation;

        float leftAndRight = 0f;
        // Start height is half of (half the canvas height plus the toast height times pivot.y),
        // e.g. canvas 1920, toast 200, pivot 0.5: (960 + 100) * 0.5 = 530.
        float topAndBottom = rootCanvasTransform.rect.height / 2f + rectTransform.rect.height * rectTransform.pivot.y;

        from = new Vector3(leftAndRight, topAndBottom * .5f);
        to = new Vector3(leftAndRight, 0);

        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        
        rectTransform.DOKill();
        message.DOKill();

        // In place: no slide, the text is set fully opaque and scales to 1.1 over 0.15 s, then
        // back to 1 after 0.25 s, and the hide timer starts at once.
        if (hasPrevious)
        {
            rectTransform.anchoredPosition = to;            
            HideAnimation();
            message.SetAlpha(1);
            message.gameObject.transform.DOScale(1.1f, 0.15f).SetEase(Ease.OutCubic);
            message.gameObject.transform.DOScale(1f, 0.25f).SetDelay(0.25f).SetEase(Ease.InCubic);
        }
        else
        {
            rectTransform.anchoredPosition = from;

            // The hide timer starts only when the slide finishes, while the text fades in over
            // half the slide time.
            rectTransform.DOAnchorPos(to, timeToIn).OnComplete(() =>
            {
                HideAnimation();
            });
            message.SetAlpha(0);
            message.DOFade(1, timeToIn * .5f);
        }
    }
}
