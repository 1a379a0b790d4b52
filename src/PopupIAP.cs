/*
 * In-app purchase popup. Show fills the texts and chooses between the VIP marker, the normal VIP
 * button and the discount button from user state and the discount window. IsTimeOfDiscount reads
 * the window settings from GameConfig: the window ends at 23:59:59 on the next configured weekday
 * and starts discountInHours earlier. Reading it also refreshes the countdown text. While the
 * discount button is active, a coroutine started in OnEnable refreshes that text every 0.33
 * seconds, and ScaleOnBeat pulses the button in time with the music.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using DG.Tweening;

public class PopupIAP : MonoBehaviour
{
    public Text titleText;
    public Text watchAdLifeTitle, watchAdLifePrice;
    public GameObject buttonRemoveAds;
    public GameObject buttonInfinity;

    [Header("V.I.P")]
    public GameObject vipGroup;
    public GameObject isVip;
    public GameObject buttonVip;
    public GameObject buttonVipDisCount;
    public Transform buttonVipDisCountTransform;
    public ParticleSystem particleStars;

    public Text discountTimeText;
    // Our target day of the week
    public DayOfWeek discountEndDayOfWeek;
    // Our target
    private DateTime discountEndTime;
    private DateTime discountStartTime;

    private UIAnimation anim;

    private string discountTitleFormat = "<color=#FFFFFF><size=20>[ONLY for YOU]</size></color>";
    private string discountTimeFormat = "end in";
    /// <summary>
    /// Replaced by GameConfig's value each time IsTimeOfDiscount is read.
    /// </summary>
    public int discountInHours = 72; //Time to triger discount

    void Awake()
    {
        anim = GetComponent<UIAnimation>();
    }

    //Call by button
    public void Show(string title = "")
    {
        if (!string.IsNullOrEmpty(title))
        {
            titleText.text = title;
        }
        else
        {
            titleText.text = LocalizationHelper.Key("ThankYouForPlayingOurGame");
        }

        watchAdLifeTitle.text = LocalizationHelper.Key("Get") + " "+ GameUIManager.GetBonusLifeEachAds() + " " + LocalizationHelper.Key("lifes");
        watchAdLifePrice.text = LocalizationHelper.Key("FreeWatchAVideo");

        if (GameUIManager.UserData.vip)
        {
            isVip.SetActive(true);
            buttonRemoveAds.SetActive(false);
            buttonVip.SetActive(false);
            buttonVipDisCount.SetActive(false);
            vipGroup.SetActive(true);
        }
        else
        {
            // Reading this property also recalculates the window and rewrites the countdown text.
            if (IsTimeOfDiscount) //DISCOUNTED
            {
                AnalyticsHelper.instance.IAP("com.evvezo.db.vip_discount", "show");
                buttonVip.SetActive(true);
                buttonVipDisCount.SetActive(true);
                vipGroup.SetActive(true);
            }
            else
            {
                AnalyticsHelper.instance.IAP("com.evvezo.db.vip", "show");
                vipGroup.SetActive(false);
                buttonVip.SetActive(true);
                buttonVipDisCount.SetActive(false);
            }

            isVip.SetActive(false);


            buttonRemoveAds.SetActive(true);
            // The remove-ads button is hidden once ads have been removed.
            if (GameUIManager.UserData.removedAds)
            {
                buttonRemoveAds.SetActive(false);
            }
            else
            {
                buttonRemoveAds.SetActive(true);
            }
        }

        anim.Show();
    }

    void OnEnable()
    {
        if (IsTimeOfDiscount)
        {
            StartCoroutine(DiscountCountDown());
        }
    }

    void OnDisable()
    {
        StopCoroutine(DiscountCountDown());
    }

    IEnumerator DiscountCountDown()
    {
        // The loop ends as soon as the discount button is hidden or destroyed.
        while (buttonVipDisCount != null && buttonVipDisCount.activeSelf)
        {
            UpdateStatus();
            yield return new WaitForSeconds(0.33f);
        }
    }

    public bool IsTimeOfDiscount
    {
        get
        {
            // VIP players never get a discount, and without loaded user data or config the result
            // is false.
            if (GameUIManager.UserData != null && GameUIManager.GameConfig != null && !GameUIManager.UserData.vip)
            {
                discountInHours = GameUIManager.GameConfig.discountInHours;
                discountEndDayOfWeek = (DayOfWeek)GameUIManager.GameConfig.discountEndDayOfWeek;

                DateTime now = DateTime.Today;
                var today = now.DayOfWeek;

                int targetDay = (int)discountEndDayOfWeek;
                int currDay = (int)today;

                // With Friday as the target, Saturday gives 5 + 7 = 12, which is 6 days ahead; on
                // Wednesday it is 2 days; on Friday itself it is 0, ending tonight.
                if (targetDay <= currDay && today != discountEndDayOfWeek)
                {
                    targetDay += 7;
                }

                discountEndTime = now.AddDays(targetDay - currDay).AddHours(23).AddMinutes(59).AddSeconds(59); ;
                // With 72 hours and a Friday end, the window opens on Tuesday at 23:59:59.
                discountStartTime = discountEndTime.AddHours(-discountInHours);

                UpdateStatus();

                // DateTime.Today is midnight, so the current time is taken from DateTime.Now here.
                if (discountStartTime < System.DateTime.Now && System.DateTime.Now < discountEndTime)
                {
                    return true;
                }
            }
            return false;
        }
    }


    void UpdateStatus()
    {
        if (discountTimeText)
        {
            // Total remaining time is split into whole hours, then leftover minutes and seconds;
            // 26 h 5 min 9 s prints as 26:05:09, with "#00" padding each part to two digits.
            int hrs = (int)((discountEndTime - System.DateTime.Now).TotalHours);
            int min = (int)((discountEndTime - System.DateTime.Now).TotalMinutes) - (hrs * 60);
            int sec = (int)((discountEndTime - System.DateTime.Now).TotalSeconds) - (hrs * 60 * 60) - (min * 60);

            discountTimeText.text = discountTitleFormat + "\n" + discountTimeFormat + " -" + string.Format("{0}:{1}:{2}", hrs.ToString("#00"), min.ToString("#00"), sec.ToString("#00"));
        }
        else
        {
            UILogView.LogError("[Discount Helper]: DiscountTimeText NOT FOUND");
        }
    }

    public void ScaleOnBeat(float scale = 1.1f)
    {
        // Pulses only while the discount button or VIP marker is visible; DOKill stops any running
        // pulse first, then the button scales up over 0.1 s and back to 1 over 0.25 s, and one
        // star particle is emitted.
        if (buttonVipDisCount.activeSelf || isVip.activeSelf)
        {
            buttonVipDisCountTransform.transform.DOKill();
            buttonVipDisCountTransform.transform.DOScale(scale, 0.1f).SetEase(Ease.InCubic);
            buttonVipDisCountTransform.transform.DOScale(1f, 0.25f).SetDelay(0.1f).SetEase(Ease.OutCubic);
            particleStars.Emit(1);
        }
    }
}
