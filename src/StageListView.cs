using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One StageViewSnap card per track, in index order, made from the card template and reused on
/// every later fill.
/// </summary>
public class StageListView : MonoBehaviour
{
	public static StageListView instance;

	public Sprite[] statusStage;
	public Sprite[] rankStage;

	public UIListView uiListView;
	public StageViewSnap stageViewTemplate;

	List<StageViewSnap> stageViews = new List<StageViewSnap>();

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// resetPosition puts the first card in the centre; otherwise the centred index is kept.
	/// </summary>
	public void FillData(bool resetPosition, Action<bool> onDone = null)
	{
		var tracks = GameUIManager.UserData.tracks.OrderBy(x => x.index).ToList();
		for (int i = 0; i < tracks.Count; i++)
		{
			if (i >= stageViews.Count)
			{
				var view = Instantiate(stageViewTemplate, uiListView.content);
				view.gameObject.SetActive(true);
				stageViews.Add(view);
			}
			var track = tracks[i];
			var stage = GameUIManager.UserData.stages.FirstOrDefault(x => x.id == track.id && x.index == track.index);
			stageViews[i].transform.localPosition = new Vector3(0, -i * uiListView.spacing, 0);
			stageViews[i].FillData(stage, track, i);
		}
		while (stageViews.Count > tracks.Count)
		{
			Destroy(stageViews[stageViews.Count - 1].gameObject);
			stageViews.RemoveAt(stageViews.Count - 1);
		}

		uiListView.views = stageViews.Select(x => x.transform).ToList();
		uiListView.Place(resetPosition ? 0 : uiListView.currentIndex);

		if (onDone != null)
		{
			onDone(true);
		}
	}

	public static void ResetView()
	{
		foreach (var view in instance.stageViews)
		{
			view.FillData();
		}
	}
}
