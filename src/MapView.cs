/*
 * Sets one map entry's toggle, lock state and description from saved user data. The toggle is on
 * only for the entry whose position in MapListView.instance.mapViewList equals the saved
 * currentMap, so that instance must exist first. An entry with an id is unlocked once the sum of
 * all stage ranks reaches its valueToUnlock. An entry without an id is marked unlocked and
 * labelled as coming soon.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class MapView : MonoBehaviour
{
    public MapData data;

    public Toggle mapToggle;

    public Image mainImage;

    public ParticleSystem particleOnBeat;

    public Text description;

    public void FillData()
    {
        mapToggle.isOn = (GameUIManager.UserData.currentMap == MapListView.instance.mapViewList.IndexOf(this));
        if (mapToggle.isOn)
        {
            GameUIManager.curMapView = this;
        }
        if (!string.IsNullOrEmpty(data.id))
        {
            // For example, stage ranks 2, 3 and 1 sum to 6; with valueToUnlock 10 the entry stays
            // locked and reads "6/10*".
            int rank = GameUIManager.UserData.stages.Sum(x => x.rank);
            if (rank < data.valueToUnlock)
            {
                // Locked while the sum is below the threshold; the description shows the
                // progress.
                data.isUnlocked = false;
                mapToggle.interactable = data.isUnlocked;
                description.text = LocalizationHelper.Key("Collect").ToLower() + "\n<color=#FFCC00>" + rank + "/" + data.valueToUnlock + "*</color>\n" + LocalizationHelper.Key("toUnlockIt").ToLower();
            }
            else
            {
                data.isUnlocked = true;
                mapToggle.interactable = data.isUnlocked;
                description.text = string.Empty;
            }
        }
        else
        {
            data.isUnlocked = true;
            mapToggle.interactable = data.isUnlocked;
            description.text = LocalizationHelper.Key("base_ComingSoon").ToLower();
        }
        
    }

}
