/*
 * Shows a short message on the Text on the same GameObject using DOTween: the text starts at a
 * given scale, shrinks to scaleMin while fading in, waits, then fades out and, if maxTranY is
 * non-zero, slides up to that height. Show is static and goes through the instance set in Awake.
 * Two static flags hold the shared state: isWaitCurrentAnimaionDone makes Show ignore new calls
 * until the current fade-out completes, and isAnimation chooses the start scale. An idle toast
 * starts transparent at scaleMax, while one that interrupts a running toast starts fully visible
 * at scaleRe.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PerfectToast : MonoBehaviour
{
    public static PerfectToast instance;

    public Vector3 scaleMax = new Vector3(1f, 1f, 1f);
    public Vector3 scaleRe = new Vector3(0.65f, 0.65f, 0.65f);
    public Vector3 scaleMin = new Vector3(0.5f, 0.5f, 0.5f);

    public float maxTranY;

    private Text textMes;
    private RectTransform textMesRectTransform;

    static bool isWaitCurrentAnimaionDone = false;

    void Awake()
    {
        instance = this;
        if (textMes == null)
        {
            textMes = GetComponent<Text>();
            textMesRectTransform = textMes.GetComponent<RectTransform>();
        }
    }

    public static void Show(string mes, float timeAutoHide = 1.5f, bool waitAnimaionDone = false)
    {
        if (isWaitCurrentAnimaionDone)
        {
            return;
        }
        if (waitAnimaionDone)
        {
            isWaitCurrentAnimaionDone = waitAnimaionDone;
        }
        instance.textMes.text = mes;

        // DOKill stops the running tweens without their OnComplete, so isAnimation stays true and
        // the next message starts from scaleRe.
        instance.textMes.DOKill();
        instance.textMesRectTransform.DOKill();

        if (!isAnimation)
        {
            instance.textMes.DOFade(0f, 0f);
            DoAnimation(instance.scaleMax, timeAutoHide);
        }
        else
        {
            instance.textMes.DOFade(1f, 0f);
            DoAnimation(instance.scaleRe, timeAutoHide);
        }
    }

    private static bool isAnimation = false;
    public static void DoAnimation(Vector3 start, float timeAutoHide)
    {
        isAnimation = true;

        if (instance.maxTranY != 0f)
        {
            instance.textMesRectTransform.DOAnchorPosY(0f, 0f);
        }

        instance.textMesRectTransform.DOScale(start, 0f);
        // Phases take 0.25, 0.6 as a delay, and 0.15 of timeAutoHide; with 1.5 that is 0.375 s in,
        // 0.9 s held and 0.225 s out, 1.5 s in total.
        instance.textMes.DOFade(1f, 0.25f * timeAutoHide);

        instance.textMesRectTransform.DOScale(instance.scaleMin, 0.25f * timeAutoHide)
        .OnComplete(() =>
        {
            if (instance.maxTranY != 0f)
            {
                instance.textMesRectTransform.DOAnchorPosY(instance.maxTranY, 0.15f * timeAutoHide).SetDelay(0.6f * timeAutoHide);
            }
            instance.textMes.DOFade(0f, 0.15f * timeAutoHide).SetDelay(0.6f * timeAutoHide)
                .OnComplete(() =>
                {
                    isWaitCurrentAnimaionDone = false;
                    isAnimation = false;
                });
        });
    }
}
