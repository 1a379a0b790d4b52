/*
 * Game-over popup. Show saves the result, may unlock the next track, then animates the title and
 * calls CheckResult, which picks buttons by rank 0 to 3. Ranks 1 and 2 offer a reborn through the
 * DoCheckReborn countdown, and when it ends the normal buttons appear. CheckDieToShowSkipAds then
 * decides whether to show the interstitial. The dieCount, rebornCount and totalPlayTime counters
 * persist between shows and are changed from outside through AddRebornCount, ResetDieCount,
 * ResetRebornCount and the public fields.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class PopupGameOver : MonoBehaviour
{
    public Text title;
    public Image rankImage;
    public Slider processSlide;
    public Text processText;
    public Text note;

    [Header("Reborn Button")]
    public Button buttonRebornByAds;
    public Image timerRebornByAds;
    public Button buttonRebornByNone;
    public Image timerRebornByNone;

    [Header("Normal Button")]
    public Button buttonBack;
    public Button buttonRestart;
    public Button buttonShare;
    public Button buttonNext;

    public List<Sprite> rankImageList;

    [HideInInspector]
    public UIAnimation anim;

    [Header("Ads on GameOver")]
    public int currentRank;
    public int dieCount = 0;
    public int rebornCount = 0;
    public float totalPlayTime = 0;
    /// <summary>
    /// Refreshed in each Show from GameUIManager; CheckDieToShowSkipAds compares both dieCount and
    /// totalPlayTime with it.
    /// </summary>
    private int dieCountToShowAds = 0;
    private int rebornCountToShowAds = 0;
    public AdIronSourceInterstitialHelper adSkip;

    private bool isClickReborn = false;
    private string perfectStatus = string.Empty;

    private int nextProcess = 0;

    void Awake()
    {
        anim = GetComponent<UIAnimation>();
    }


    public void Show(int score, int perfect, int rank, int process)
    {
        // Computed outside the try block, so the perfect message is ready even if saving fails.
        perfectStatus = LocalizationHelper.Key("perfectMesList_" + MapRegenaration.instance.player.maxPerfectRanksInGame);

        try
        {
            currentRank = rank;
            adSkip.Load();
            UILogView.Log("[GameOver] " + GameUIManager.curTrack.name + " dieCount: " + dieCount + " / " + dieCountToShowAds + " rebornCount: " + rebornCount + " / " + rebornCountToShowAds +
            "\ntotalPlay: " + GameUIManager.curStage.totalPlay + " totalTime: " + totalPlayTime + "/" + GameUIManager.curStage.totalTime);
            
            //Button
            buttonRebornByNone.gameObject.SetActive(false);
            buttonRebornByAds.gameObject.SetActive(false);
            buttonBack.gameObject.SetActive(false);
            buttonNext.gameObject.SetActive(false);
            buttonRestart.gameObject.SetActive(false);
            buttonShare.gameObject.SetActive(false);
            
            //Content
            title.text = "<size=48>" + GameUIManager.curTrack.name.Trim() + "</size>\n";
            note.text = string.Empty;
            processSlide.value = 0;
            processText.text = string.Empty;

            // Rank
            rankImage.sprite = rankImageList[rank];
            if (rank > 0)
            {
                UIManager.instance.PlaySound("get_star_" + rank);
            }
            if (rank >= 2) {
                AnalyticsHelper.instance.LevelProcess("Finish");
            }

            dieCountToShowAds = GameUIManager.GetMaxDieCountToShowAds();
            rebornCountToShowAds = GameUIManager.GetMaxRebornCountToShowAds();

            // Reaching the configured rank records the following stage index as newly unlocked,
            // which later shows the Next button.
            if(rank >= GameUIManager.GetRankToUnlockNewStage()) {
                //Remove LOCK
                GameUIManager.newTrackUnlock = GameUIManager.curStage.index + 1;
            }

            bool isSaved = false;

            // New unlock notify
            if (GameUIManager.newTrackUnlock > 0)
            {
                // Runs only once the stage's unlockTemp tick value has passed.
                if (GameUIManager.curStage.unlockTemp < System.DateTime.Now.Ticks)
                {
                    // With newTrackUnlock 3, track 4 is read only if at least 4 tracks have a
                    // non-empty id.
                    if (GameUIManager.newTrackUnlock + 1 <= GameUIManager.UserData.tracks.Count(x => !string.IsNullOrEmpty(x.id)))
                    {
                        var nextTrack = GameUIManager.UserData.tracks[GameUIManager.newTrackUnlock + 1];
                        // First throws if no stage matches the track; the catch below logs that
                        // case.
                        var nextStage = GameUIManager.UserData.stages.First(x => x.id == nextTrack.id && x.index == nextTrack.index);
                        // Only a still-locked stage is unlocked, and that path saves with the
                        // first flag true; isSaved makes every other path save once with it false.
                        if (nextStage.unlock== 0) {
                            //Unlock new
                            nextStage.unlock = 1;
                            nextStage.unlockTemp = 0;

                            UIToast.instance.ShowUnlock(LocalizationHelper.Key("Unlocked") + " “" + nextTrack.name.Trim() + "”...");
                            GameUIManager.SaveUserData(true, score, perfect, rank, process, false);
                            isSaved = true;
                        }
                    }    
                }
            }

            if (!isSaved)
            {
                GameUIManager.SaveUserData(false, score, perfect, rank, process, false);
            }
        }
        catch (System.Exception e)
        {
            UILogView.LogError("[GameOver] Exception: " + e.Message);
        }


        // The result animation starts only after the popup has finished showing.
        anim.Show(false, null, () =>
        {
            if (rank == 3)
            {
                // Tween length is perfect percent times 0.01, clamped to 0.25 to 0.75 seconds: 40
                // gives 0.4 s, 100 gives 0.75 s.
                DOVirtual.Float(0, perfect, Mathf.Clamp(perfect * 0.01f, 0.25f, 0.75f), (p) =>
                {
                    title.text = "<size=48>" + GameUIManager.curTrack.name.Trim() + "</size>\n";
                    title.text += (int)p + "% " + LocalizationHelper.Key("perfect");

                }).OnComplete(() =>
                {
                    CheckResult(score, perfect, rank, process);
                });
            }
            else
            {
                // The gap to the next star is the checkpoint for this rank, clamped to index 2,
                // floored, minus progress; for example, a checkpoint of 66.7 and progress 50 give
                // 16, counted up over 0.25 s.
                nextProcess = Mathf.FloorToInt(MapRegenaration.instance.realCheckpointProcess[Mathf.Clamp(rank, 0, 2)]) - process;
                DOVirtual.Float(0, nextProcess, Mathf.Clamp(nextProcess * 0.01f, 0.25f, 0.75f), (p) =>
                {
                    title.text = "<size=48>" + GameUIManager.curTrack.name.Trim() + "</size>\n";
                    title.text += LocalizationHelper.Key("NeedMore") + " " + (int)p + "% " + LocalizationHelper.Key("toGet") + " " + (rank + 1) + " " + LocalizationHelper.Key("stars");

                }).OnComplete(() =>
                {
                    CheckResult(score, perfect, rank, process);
                });
            }
        });
    }

    /// <summary>
    /// The visible reborn timer loses 0.0025 per frame, so a full countdown lasts 400 frames and
    /// pauses while a toast is showing; RemoveRebornCountdown halves what is left. When it reaches
    /// zero the reborn buttons are replaced by the normal ones, and the ad check runs only if
    /// AddRebornCount was not called meanwhile.
    /// </summary>
    IEnumerator DoCheckReborn()
    {
        isClickReborn = false;
        timerRebornByAds.fillAmount = 1;
        timerRebornByNone.fillAmount = 1;
        if (buttonRebornByAds.gameObject.activeSelf)
        {
            while (timerRebornByAds.fillAmount > 0f)
            {
                if (UIToast.instance.anim.state != UIAnimation.State.IsShow)
                {
                    timerRebornByAds.fillAmount -= 0.0025f;
                }
                yield return null;
            }
        }
        else if (buttonRebornByNone.gameObject.activeSelf)
        {
            while (timerRebornByNone.fillAmount > 0f)
            {
                if (UIToast.instance.anim.state != UIAnimation.State.IsShow)
                {
                    timerRebornByNone.fillAmount -= 0.0025f;
                }
                yield return null;
            }
        }

        note.text = perfectStatus;

        buttonBack.gameObject.SetActive(true);
        buttonRestart.gameObject.SetActive(true);

        // A newly unlocked track shows Next in place of Share.
        if (GameUIManager.newTrackUnlock > 0)
        {
            buttonNext.gameObject.SetActive(true);
            buttonShare.gameObject.SetActive(false);
        }
        else
        {
            buttonNext.gameObject.SetActive(false);
            buttonShare.gameObject.SetActive(true);
        }

        buttonRebornByNone.gameObject.SetActive(false);
        buttonRebornByAds.gameObject.SetActive(false);

        if (!isClickReborn)
        {
            CheckDieToShowSkipAds();
        }
    }

    public void ResetDieCount() {
        dieCount = 0;
    }

    public void ResetRebornCount()
    {
        rebornCount = 0;
    }

    /// <summary>
    /// The reborn count grows only for players with ads still on, and dieCount is lowered but never
    /// below zero; the isClickReborn flag stops the countdown's end from checking for an ad.
    /// </summary>
    public void AddRebornCount()
    {
        if(!GameUIManager.UserData.removedAds) {
            rebornCount++;
        }
        if (dieCount > 0) {
            dieCount--;
        }
        isClickReborn = true;
    }

    public void CheckResult(int score, int perfect, int rank, int process)
    {
        if (rank == 0)
        {
            buttonBack.gameObject.SetActive(true);
            buttonNext.gameObject.SetActive(false);
            buttonShare.gameObject.SetActive(true);
            buttonRebornByNone.gameObject.SetActive(false);
            buttonRebornByAds.gameObject.SetActive(false);
            buttonRestart.gameObject.SetActive(true);
            note.text = string.Empty;
            CheckDieToShowSkipAds();
        }
        else if (rank == 1 || rank == 2)
        {

            // Once reborns reach the configured maximum, continuing requires a video; below it,
            // the reborn is free.
            if (!GameUIManager.UserData.removedAds && rebornCount >= GameUIManager.GetMaxRebornCountToShowAds())
            {
                buttonRebornByAds.gameObject.SetActive(true);
                buttonRebornByNone.gameObject.SetActive(false);
                note.text = LocalizationHelper.Key("WatchAVideo") + "\n" + LocalizationHelper.Key("ToContinueFromLastCheckpoint");
                StartCoroutine(DoCheckReborn());
            }
            else
            {
                buttonRebornByAds.gameObject.SetActive(false);
                buttonRebornByNone.gameObject.SetActive(true);
                note.text = LocalizationHelper.Key("ContinueFromLastCheckpoint");
                StartCoroutine(DoCheckReborn());
            }

        }
        else if (rank == 3)
        {
            buttonBack.gameObject.SetActive(false);
            buttonNext.gameObject.SetActive(true);
            buttonRestart.gameObject.SetActive(true);
            buttonShare.gameObject.SetActive(true);
            buttonRebornByNone.gameObject.SetActive(false);
            buttonRebornByAds.gameObject.SetActive(false);

            note.text = perfectStatus;
            CheckDieToShowSkipAds();
        }
    }

    public void CheckDieToShowSkipAds()
    {
        // rebornCount is zeroed first, so the second test below holds whenever the maximum is
        // above zero.
        if (!GameUIManager.UserData.removedAds)
        {
            rebornCount = 0;
            if(currentRank >= 3)
            {
                totalPlayTime = 9999f; //Trick for always show ads
            }
            // Play time in seconds adds one die per whole minute, at least one: 150 s adds 2, and
            // the rank-3 value 9999 adds 166; the time then restarts at 0.
            if (totalPlayTime > dieCountToShowAds)
            {
                int numToAdd = (int)(totalPlayTime / 60f);
                if (numToAdd >= 1)
                {
                    dieCount += numToAdd;
                }
                else
                {
                    dieCount += 1;
                }
                totalPlayTime = 0;
            }
            if (dieCount >= dieCountToShowAds && rebornCount < GameUIManager.GetMaxRebornCountToShowAds())
            {
                // Show plays the interstitial now; otherwise Load only prepares one for a later
                // call.
                adSkip.Show();
            }
            else
            {
                adSkip.Load();
            }
        }
    }

    public void RemoveRebornCountdown()
    {
        if(buttonRebornByAds.gameObject.activeSelf && timerRebornByAds.fillAmount > 0f)
        {
            // Halving each call shortens the countdown that DoCheckReborn keeps running.
            timerRebornByAds.fillAmount -= timerRebornByAds.fillAmount / 2;
            AnalyticsHelper.instance.ShowAd_ToReborn("Cancel");
        }
        else if(buttonRebornByNone.gameObject.activeSelf && timerRebornByNone.fillAmount > 0f)
        {
            timerRebornByNone.fillAmount -= timerRebornByNone.fillAmount/2;
        }
    }

    public void BackToMain()
    {
        anim.Hide(delegate
        {
            //CHeck rating
            if (!GameUIManager.UserData.isRated && (GameUIManager.curStage.totalPlay + 1) % GameUIManager.GetMaxDieCountToRate() == 0)
            {
                GameUIManager.curStage.totalPlay += 1;

                GameUIManager.MesBox.RateMe(()=>{
                    GameHelper.instance.Rate();
                    GameUIManager.UserData.isRated = true;
                },()=>{
                    UIToast.instance.ShowNotice(LocalizationHelper.Key("ThankYou"), 3f);
                });
            }

            GameUIManager.instance.BackFromGamePlay();
        });
    }

    public void NextToMain()
    {
        anim.Hide(delegate
        {
            //CHeck rating
            if (!GameUIManager.UserData.isRated && (GameUIManager.curStage.totalPlay + 1) % GameUIManager.GetMaxDieCountToRate() == 0)
            {
                GameUIManager.curStage.totalPlay += 1;

                GameUIManager.MesBox.RateMe(()=>{
                    GameHelper.instance.Rate();
                    GameUIManager.UserData.isRated = true;
                },()=>{
                    UIToast.instance.ShowNotice(LocalizationHelper.Key("ThankYou"), 3f);
                });
            }

            GameUIManager.instance.BackFromGamePlay();
        });
    }

    public void Restart()
    {
        anim.Hide(delegate
        {
            // Touch is re-enabled for the player, and any running reborn countdown is halved.
            MapRegenaration.instance.player.EnableTouch(true);

            RemoveRebornCountdown();
        });
    }

}
