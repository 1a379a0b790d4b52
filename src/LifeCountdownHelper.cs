/*
 * Keeps the player's lives and the infinite-life timer in GameUIManager.UserData and shows them in
 * lifeText. Check catches up on the time spent away. Update then counts one second at a time while
 * the game runs, and AddLife and InfiniteLife change the data from purchases or rewards. Awake
 * must run first, because the static methods go through instance. Every change ends with
 * UpdateView, which picks the infinite, counting or full display.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lives come back one per GameConfig.lifeBySeconds up to lifeMax, counted in
/// UserData.currentLifeCountDown; infinityLifeCountDown is the infinite-life time left, in seconds.
/// </summary>
public class LifeCountdownHelper : MonoBehaviour
{
	public static LifeCountdownHelper instance;

	public Text lifeText;

	float second;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Applies the seconds since the last save (UserData.updateTime).
	/// </summary>
	public void Check()
	{
		var data = GameUIManager.UserData;
		DateTime lastSave;
		if (DateTime.TryParse(data.updateTime, out lastSave))
		{
			// Clamped at 0, so a save time in the future changes nothing.
			var seconds = Math.Max(0, (DateTime.Now - lastSave).TotalSeconds);
			data.infinityLifeCountDown = (long)Math.Max(0, data.infinityLifeCountDown - seconds);
			if (data.currentLife < GameUIManager.GameConfig.lifeMax)
			{
				var total = data.currentLifeCountDown + seconds;
				var lifeBySeconds = GameUIManager.GameConfig.lifeBySeconds;
				// Example: lifeBySeconds 600, currentLifeCountDown 100 and 1250 seconds away give
				// a total of 1350. That adds floor(1350 / 600) = 2 lives and keeps 150 as the new
				// countdown. If the cap is reached, the countdown resets to 0.
				data.currentLife = (int)Math.Min(GameUIManager.GameConfig.lifeMax, data.currentLife + Math.Floor(total / lifeBySeconds));
				data.currentLifeCountDown = data.currentLife < GameUIManager.GameConfig.lifeMax ? (int)(total % lifeBySeconds) : 0;
			}
		}
		// Runs even when updateTime does not parse; in that case the data is left unchanged.
		UpdateView();
	}

	void Update()
	{
		if (GameUIManager.UserData == null)
		{
			return;
		}

		second += Time.deltaTime;
		// Subtracting 1 instead of resetting keeps the fraction for later frames. A frame handles
		// at most one second, and the rest carries over.
		if (second >= 1f)
		{
			second -= 1f;
			var data = GameUIManager.UserData;
			if (data.infinityLifeCountDown > 0)
			{
				data.infinityLifeCountDown--;
			}
			if (data.currentLife < GameUIManager.GameConfig.lifeMax)
			{
				data.currentLifeCountDown++;
				if (data.currentLifeCountDown >= GameUIManager.GameConfig.lifeBySeconds)
				{
					data.currentLife++;
					data.currentLifeCountDown = 0;
				}
			}
			UpdateView();
		}
	}

	public static void AddLife(int life)
	{
		// No cap here. Above lifeMax, Update skips the countdown and UpdateView shows the plain
		// count.
		GameUIManager.UserData.currentLife += life;
		instance.UpdateView();
	}

	public static void InfiniteLife(int hours)
	{
		GameUIManager.UserData.infinityLifeCountDown += (long)TimeSpan.FromHours(hours).TotalSeconds;
		instance.UpdateView();
	}

	/// <summary>
	/// e.g. "7  01:23" (lives, time to the next life), "15" when full, "∞  23:59:59" while infinite.
	/// </summary>
	void UpdateView()
	{
		var data = GameUIManager.UserData;
		if (data.infinityLifeCountDown > 0)
		{
			var left = TimeSpan.FromSeconds(data.infinityLifeCountDown);
			// The hours come from TotalHours, so they go past 24 instead of wrapping. For example,
			// 90061 seconds shows as "∞  25:01:01". The colons are escaped because TimeSpan custom
			// formats need that.
			lifeText.text = "∞  " + ((int)left.TotalHours).ToString("00") + left.ToString("\\:mm\\:ss");
		}
		else if (data.currentLife < GameUIManager.GameConfig.lifeMax)
		{
			lifeText.text = data.currentLife + "  " + TimeSpan.FromSeconds(GameUIManager.GameConfig.lifeBySeconds - data.currentLifeCountDown).ToString("mm\\:ss");
		}
		else
		{
			lifeText.text = data.currentLife.ToString();
		}
	}
}
