/*
 * Drives one cell of the stage list: FillData copies a Stage and Track into the cell and picks the
 * cell's look, SetFocus marks the cell as current in the static GameUIManager fields and may play
 * the track's music, and Click either scrolls the list to this cell or runs CheckStageToPlay.
 * Entries whose track id is empty are not playable; track.index then picks between a rating entry
 * (-1), a "get more" entry (9999 with stage.numb up to 10) and a "to be continued" entry. Playable
 * entries are drawn locked or unlocked. CheckStageToPlay starts a tweened transition into
 * GameUIManager.LoadStage, opens the unlock box, resets game data or asks for a rating, using the
 * same track and stage values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Analytics;
using DG.Tweening;

public class StageViewSnap : MonoBehaviour
{
	/// <summary>
	/// Position of the cell in the list: its parity picks the left or right labels, index % 3 picks
	/// the locked icon, and Click compares it with the list's current index.
	/// </summary>
	public int index;

	public Text titleTextLeft;
	public Text statusTextLeft;

	public Text titleTextRight;
	public Text statusTextRight;

	public Text numbText;
	public Text isLockedIcon;

	public Image imageRank;
	public Image imageBackground;
	public Image imageInSide;

	public ParticleSystem particleOnBeat;

	public LineRectScript line;
	public Button button;

	public Stage stage;

	public Track track;

	/// <summary>
	/// Arguments left at null or -1 keep the values stored earlier, so FillData() with no arguments
	/// redraws the cell. Returns false only when an exception was caught and logged; if stage or
	/// track is still null nothing is drawn and it returns true.
	/// </summary>
	public bool FillData(Stage _stage = null, Track _track = null, int _index = -1)
	{
		try
		{
			if (_stage != null)
			{
				stage = _stage;
			}
			if (_track != null)
			{
				track = _track;
			}
			if (_index != -1)
			{
				index = _index;
			}

			if (stage != null && track != null)
			{
				// Stages numbered up to unlockDefault are marked permanently unlocked on the Stage
				// object itself, not just on screen.
				if (stage.numb <= GameUIManager.GameConfig.unlockDefault)
				{
					stage.unlock = 1;
				}

				// A temporary unlock counts only while its stored tick value is still later than
				// the current time.
				var stageWasUnlocked = stage.unlock == 1 || stage.unlockTemp >= DateTime.Now.Ticks;
				var statusText = LocalizationHelper.Key("Loading");

				titleTextLeft.gameObject.SetActive(true);
				statusTextLeft.gameObject.SetActive(true);
				titleTextRight.gameObject.SetActive(true);
				statusTextRight.gameObject.SetActive(true);

				// Even index shows the left labels and odd the right, e.g. index 4 uses the left
				// side and index 5 the right.
				var currentIndex = index % 2;
				if (currentIndex == 0)
				{
					titleTextLeft.gameObject.SetActive(true);
					statusTextLeft.gameObject.SetActive(true);

					titleTextRight.gameObject.SetActive(false);
					statusTextRight.gameObject.SetActive(false);
					// Names under five characters get three spaces on the inner side, written back
					// into track.name, so each call that still finds the name under five
					// characters pads it again.
					if (track.name.Length < 5)
					{
						track.name = "   " + track.name;
					}
				}
				else
				{
					titleTextLeft.gameObject.SetActive(false);
					statusTextLeft.gameObject.SetActive(false);

					titleTextRight.gameObject.SetActive(true);
					statusTextRight.gameObject.SetActive(true);

					if (track.name.Length < 5)
					{
						track.name = track.name + "   ";
					}
				}

				// An empty track id marks a non-playable entry; its rank and number are filled in
				// but kept hidden.
				if (string.IsNullOrEmpty(track.id))
				{
					imageBackground.sprite = StageListView.instance.statusStage[0];
					imageInSide.color = new Color32(0, 0, 0, 150);
					// stage.rank is used as an index into rankStage, so it has to lie within that
					// array.
					imageRank.sprite = StageListView.instance.rankStage[stage.rank];
					imageRank.color = new Color32(255, 200, 000, 255);
					imageRank.gameObject.SetActive(false);
					isLockedIcon.text = "\ue006";
					isLockedIcon.color = new Color32(255, 200, 000, 255);
					isLockedIcon.gameObject.SetActive(true);
					numbText.text = stage.numb.ToString();
					numbText.gameObject.SetActive(false);

					// The -1 entry is the rating entry, matching the -1 branch of
					// CheckStageToPlay.
					if (track.index == -1)
					{
						imageInSide.color = new Color32(255, 200, 000, 255);
						isLockedIcon.text = "\ue00a";
						isLockedIcon.color = new Color32(255, 255, 255, 255);
						titleTextLeft.text = LocalizationHelper.Key("RateMeOnMain");
						statusTextLeft.text = LocalizationHelper.Key("ThankYou");
						titleTextRight.text = LocalizationHelper.Key("RateMeOnMain");
						statusTextRight.text = LocalizationHelper.Key("ThankYou");
					}
					else if (track.index == 9999 && stage.numb <= 10)
					{
						// Index 9999 with stage.numb up to 10 is the same condition
						// CheckStageToPlay uses to reset game data.
						isLockedIcon.text = "\ue006";
						isLockedIcon.color = new Color32(255, 200, 000, 255);
						titleTextLeft.text = LocalizationHelper.Key("getMore");
						statusTextLeft.text = LocalizationHelper.Key("LoveIt");
						titleTextRight.text = LocalizationHelper.Key("getMore");
						statusTextRight.text = LocalizationHelper.Key("LoveIt");
					}
					else
					{
						isLockedIcon.text = "\ue006";
						isLockedIcon.color = new Color32(255, 200, 000, 255);
						// Any other placeholder shows only the "to be continued" title, with both
						// status labels hidden.
						titleTextLeft.text = LocalizationHelper.Key("toBeContinue");
						statusTextLeft.gameObject.SetActive(false);
						titleTextRight.text = LocalizationHelper.Key("toBeContinue");
						statusTextRight.gameObject.SetActive(false);
					}
				}
				else
				{
					if (!stageWasUnlocked)
					{
						imageBackground.sprite = StageListView.instance.statusStage[0];
						imageInSide.color = new Color32(0, 0, 0, 150);
						imageRank.sprite = StageListView.instance.rankStage[stage.rank];
						imageRank.gameObject.SetActive(false);

						// Index % 3 picks one of two lock icons: 0 gives the first, 1 or 2 the
						// second, e.g. index 3 gets the first and 4 the second.
						var left = index % 3;
						if (left == 0)
						{
							isLockedIcon.text = "\ue8b2";
						}
						else
						{
							isLockedIcon.text = "\ue1f6";
						}
						
						isLockedIcon.gameObject.SetActive(true);
						numbText.text = stage.numb.ToString();
						numbText.gameObject.SetActive(false);

						statusTextLeft.gameObject.SetActive(false);
						statusTextRight.gameObject.SetActive(false);
					}
					else
					{
						imageBackground.sprite = StageListView.instance.statusStage[1];
						imageInSide.color = new Color32(255, 255, 255, 255);
						imageRank.sprite = StageListView.instance.rankStage[stage.rank];
						imageRank.gameObject.SetActive(true);

						isLockedIcon.text = "\ue1f7";
						isLockedIcon.gameObject.SetActive(false);

						numbText.text = stage.numb.ToString();
						numbText.gameObject.SetActive(true);

						// The status line shows the stage's perfect percentage, e.g. perfect 85
						// gives "85% " followed by the localized "perfect".
						statusText = stage.perfect + "% " + LocalizationHelper.Key("perfect");
						statusTextLeft.text = statusText;
						statusTextRight.text = statusText;
					}

					// Only the visible side's title is written, and the padding here changes the
					// displayed text, not track.name.
					if (currentIndex == 0)
					{
						if (track.name.Length < 5)
						{
							titleTextLeft.text = "   " + track.name;
						}
						else
						{
							titleTextLeft.text = track.name;
						}
					}
					else
					{
						if (track.name.Length < 5)
						{
							titleTextRight.text = track.name + "   ";
						}
						else
						{
							titleTextRight.text = track.name;
						}

					}
				}
			}
		}
		catch (Exception ex)
		{
			UILogView.LogError("[StageView] FillData: " + ex.Message);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Acts only for cells with a button and a real track (index 0 or more). Music plays only when
	/// the list is not scrolling, the stages canvas is fully shown and loadStage is not Idle.
	/// </summary>
	public void SetFocus()
	{
		if (button && track.index >= 0)
		{
			button.Select();
			GameUIManager.curStageView = this;
			GameUIManager.curStage = stage;
			GameUIManager.curTrack = track;

			if (!StageListView.instance.uiListView.isChanging && GameUIManager.instance.stagesCanvas.state == UIAnimation.State.IsShow)
			{
				if (GameUIManager.instance.loadStage != AssetBundleStatus.Idle)
				{
					UIManager.MusicPlay(GameUIManager.curTrack.source);
				}
			}
		}
	}

	public void Click()
	{
		// A click on a cell that is not centred scrolls to it and clears playMusicIsChecking; only
		// a click on the centred cell moves on to CheckStageToPlay.
		var currentIndex = StageListView.instance.uiListView.currentIndex;
		if (index != currentIndex)
		{
			UIManager.instance.playMusicIsChecking = false;
			StageListView.instance.uiListView.ScrollTo(index);
		}
		else
		{
			CheckStageToPlay();
		}
	}

	public void CheckStageToPlay()
	{
		if (!string.IsNullOrEmpty(track.id))
		{
			GameUIManager.curStageView = this;
			GameUIManager.curTrack = track;
			GameUIManager.curStage = stage;
			// A temporary unlock that has run out, or any stage that is permanently unlocked, has
			// unlockTemp reset to 0.
			if (GameUIManager.curStage.unlockTemp <= DateTime.Now.Ticks || GameUIManager.curStage.unlock == 1)
			{
				GameUIManager.curStage.unlockTemp = 0;
			}
				
            // With no lives left and no infinite life, the IAP popup opens and nothing is loaded or unlocked.
            if (GameUIManager.UserData.currentLife <= 0 && GameUIManager.UserData.infinityLifeCountDown <= 0)
            {
                GameUIManager.instance.popupIAP.Show();
                return;
            }

			// Play is allowed with a permanent unlock or a temporary unlock whose end is still
			// ahead.
			if (GameUIManager.curStage.unlock == 1 || GameUIManager.curStage.unlockTemp > DateTime.Now.Ticks)
			{
				// Loading starts only while imageLoad.fillAmount is exactly zero.
				if (GameUIManager.instance.imageLoad.fillAmount == 0)
				{
					UIToast.instance.ShowLoading();
					GameUIManager.instance.loadStage = AssetBundleStatus.Checking;

					// Missing tuning gets defaults: speed 0 becomes 0.135, a smoothCam of 0 or
					// less becomes 5, and a null zoomCam gets four zoom values.
					if (GameUIManager.curTrack.speed == 0)
					{
						GameUIManager.curTrack.speed = 0.135f;
					}
					if (GameUIManager.curTrack.smoothCam <= 0)
					{
						GameUIManager.curTrack.smoothCam = 5;
					}
					if (GameUIManager.curTrack.zoomCam == null)
					{
						GameUIManager.curTrack.zoomCam = new float[] { 8, 7.5f, 8.5f, 9 };
					}

                    // In debug mode with a slider present the slider sets the speed; otherwise the
                    // track speed is kept at 0.125 or more, e.g. 0.1 becomes 0.125 while 0.135
                    // stays. Smoothing is kept at 1 or more.
                    var defaultSpeed = 0.125f;
					if (MapRegenaration.instance.speedSlider != null && UILogView.isDebugMode)
                    {
						defaultSpeed = MapRegenaration.instance.speedSlider.GetValueScaled();
                    }
					else
					{
						defaultSpeed = Mathf.Max(GameUIManager.curTrack.speed, 0.125f);
					}
					int defaultSmooth = Mathf.Max(GameUIManager.curTrack.smoothCam, 1);

					string startZoomCon = string.Empty;
					if (GameUIManager.curMapView)
					{
						startZoomCon = GameUIManager.curMapView.data.id;
					}

					MapRegenaration.instance.Init(startZoomCon,
						defaultSpeed, defaultSmooth);

					GameUIManager.curStage = stage;
					GameUIManager.curTrack = track;
					GameUIManager.curStageView = this;
					GameUIManager.instance.imageLoad.fillAmount = 0;

					// The load canvas starts at the centred view's second child. Once the stages
					// canvas has hidden, it moves to the world origin and scales from 1 to 1.35
					// over 0.3 s, and LoadStage runs only when the scale tween completes.
					var currentView = StageListView.instance.uiListView.GetCurrentView<Transform>();
					var endBezierCenterObject = currentView.GetChild(1);
					GameUIManager.instance.loadStageCanvas.position = endBezierCenterObject.position;
					GameUIManager.instance.loadStageCanvas.SetScale(1f);
					GameUIManager.instance.loadStageCanvas.gameObject.SetActive(true);

					var loadStageTime = 0.3f;
					GameUIManager.instance.stagesCanvas.Hide(() => {

						GameUIManager.instance.loadStageCanvas.DOMove(Vector3.zero, loadStageTime, false);
						GameUIManager.instance.loadStageCanvas.DOScale(1.35f, loadStageTime).OnComplete(() =>
						{
							GameUIManager.instance.LoadStage();
						});
					});
				}
			}
			else if (GameUIManager.curStage.index >= 0)
			{
				// A locked stage with index 0 or more opens the unlock message box instead of
				// loading.
				GameUIManager.MesBox.Unlock();
			}

			// Every playable-entry path logs here except the early return to the IAP popup.
			UILogView.Log("[StageView] " + GameUIManager.curTrack.name.Trim()
				+ "\nspeed: " + GameUIManager.curTrack.speed + " camera: " + GameUIManager.curTrack.smoothCam + "\nperfect: " + GameUIManager.curStage.perfect + " process: " + GameUIManager.curStage.process
				+ "\nrank: " + GameUIManager.curStage.rank + " unlock: " + GameUIManager.curStage.unlock + " unlockTemp: " + GameUIManager.curStage.unlockTemp);

		}
		else if (string.IsNullOrEmpty(track.id) && track.index == 9999 && stage.numb <= 10)
		{
			// Resetting game data needs a connection; without one only an error toast is shown.
			if (ConnectionHelper.IsConnected)
			{
				GameUIManager.instance.ResetGameData(false);
			}
			else
			{
				UIToast.instance.ShowError(LocalizationHelper.Key("Oops") + "\n" + LocalizationHelper.Key("NoInternetNotice"));
			}
		}
		else if (track.index == -1)
		{
			// The rating entry counts the user's stages with rank 2 or more; with three or more it
			// opens the rating, otherwise it shows a thank-you toast for 3 s.
			var stageComplete = GameUIManager.UserData.stages.Count(x => x.rank >= 2);
			if (stageComplete >= 3)
			{
				GameHelper.instance.Rate();
			}
			else
			{
				UIToast.instance.ShowNotice(LocalizationHelper.Key("ThankYou"), 3f);
			}
		}
		else
		{
			// Other placeholders show a message box whose callback opens the rating and sets
			// isRated.
			GameUIManager.MesBox.Show(LocalizationHelper.Key("LoveIt"), LocalizationHelper.Key("PleaseFeelFreeToRateAndWriteYourReview"), LocalizationHelper.Key("ThankYou"), false,
				() =>
				{
					GameHelper.instance.Rate();
					GameUIManager.UserData.isRated = true;
				});
		}
	}
}
