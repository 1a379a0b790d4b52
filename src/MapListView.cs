/*
 * Refreshes every map entry and shows a notice when more maps are unlocked than the count saved in
 * PlayerPrefs under "mapsUnlock". Awake publishes the static instance and loads the saved count,
 * so the entries, which look themselves up through that instance, need it to have run before
 * FillData. FillData fills each entry before CheckNewUnlock, because the check counts the
 * isUnlocked flags that filling sets.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MapListView : MonoBehaviour
{
    public GameObject notice;
    public List<MapView> mapViewList;
    public static MapListView instance;
    /// <summary>
    /// Overwritten in Awake by the saved value, which defaults to 0 there.
    /// </summary>
    private int mapsUnlock = 1;

    void Awake()
    {
        instance = this;
        mapsUnlock = PlayerPrefs.GetInt("mapsUnlock", 0);
    }

    public void FillData()
    {
        foreach (var map in mapViewList)
        {
            map.FillData();
        }
        CheckNewUnlock();
    }

    public void CheckNewUnlock()
    {
        // One unlocked map is left out of the count, so 3 unlocked maps give 2; with 1 stored, the
        // notice shows and 2 is saved, so it won't show again until another map unlocks.
        var count = mapViewList.Count(x => x.data.isUnlocked) - 1;
        ShowNotice(mapsUnlock < count);
        mapsUnlock = count;
        PlayerPrefs.SetInt("mapsUnlock", mapsUnlock);
        PlayerPrefs.Save();
    }

    public void Seclect()
    {
        // The first entry whose toggle is on is taken, and its list position becomes the saved
        // currentMap.
        var enableMap = mapViewList.FirstOrDefault(x => x.mapToggle.isOn);
        if (enableMap && enableMap.mapToggle.isOn && enableMap.mapToggle.interactable)
        {
            GameUIManager.UserData.currentMap = instance.mapViewList.IndexOf(enableMap);
            GameUIManager.curMapView = enableMap;
            if (enableMap.isActiveAndEnabled)
            {
                UIManager.instance.PlaySound("sfx_eyepop");
                AnalyticsHelper.instance.MapClick(enableMap.data.id);
            }
        }
    }

    public void ShowNotice(bool show)
    {
        notice.gameObject.SetActive(show);
    }
}
