using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of views laid out down the content, one spacing apart. The view at currentIndex sits in
/// the centre; a view that becomes centred gets its StageViewSnap focus.
/// </summary>
public class UIListView : MonoBehaviour
{
	public Transform content;
	public float spacing = 400f;
	public float scrollTime = 0.3f;

	public List<Transform> views = new List<Transform>();
	public int currentIndex;
	public bool isChanging;

	Coroutine scrolling;

	public void ScrollTo(int index)
	{
		ScrollTo(index, true, scrollTime, null);
	}

	public void ScrollTo(int index, bool animate, float time, Action onDone)
	{
		index = Mathf.Clamp(index, 0, views.Count - 1);
		if (scrolling != null)
		{
			StopCoroutine(scrolling);
		}
		if (animate && time > 0)
		{
			scrolling = StartCoroutine(DoScrollTo(index, time, onDone));
		}
		else
		{
			Focus(index, onDone);
		}
	}

	IEnumerator DoScrollTo(int index, float time, Action onDone)
	{
		isChanging = true;
		var from = content.localPosition.y;
		for (float t = 0; t < time; t += Time.deltaTime)
		{
			content.localPosition = new Vector3(content.localPosition.x, Mathf.Lerp(from, index * spacing, t / time), content.localPosition.z);
			yield return null;
		}
		Focus(index, onDone);
	}

	void Focus(int index, Action onDone)
	{
		Place(index);
		isChanging = false;
		views[index].GetComponent<StageViewSnap>().SetFocus();
		if (onDone != null)
		{
			onDone();
		}
	}

	/// <summary>
	/// Centres the view at index (clamped) at once, without focus.
	/// </summary>
	public void Place(int index)
	{
		currentIndex = Mathf.Clamp(index, 0, views.Count - 1);
		content.localPosition = new Vector3(content.localPosition.x, currentIndex * spacing, content.localPosition.z);
	}

	public T GetCurrentView<T>()
	{
		return views[currentIndex].GetComponent<T>();
	}
}
