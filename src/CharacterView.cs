/*
 * Refreshes one character tile: it turns the toggle on when this view is the stored choice, and
 * sets lock state and caption from its id and from the total of stage ranks. It relies on
 * CharacterListView.instance and on valueToUnlock having been set by the list before FillData
 * runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class CharacterView : MonoBehaviour
{
    public CharacterData data;
    
	public Toggle characterToggle;
    public Image mainImage;
    public Text description;
    public GameObject player;
    public PlayerTrail playerTrail;
    public ParticleSystem particleOnBeat;

    #region Methods

    public void FillData()
    {
        // Uses the same position-among-active-views-minus-one mapping as
        // CharacterListView.Seclect, so the two must change together.
        characterToggle.isOn = GameUIManager.UserData.currentChar == CharacterListView.instance.characterViewList.Where(x=>x.gameObject.activeSelf).ToList().IndexOf(this) - 1;
        if (characterToggle.isOn)
            GameUIManager.curCharView = this;

        if (data.id != "random" && data.id != "comingsoon")
        {
            // Summed over every stage on each call; an empty stages list gives 0, which still
            // unlocks a view whose threshold is 0.
            int value = GameUIManager.UserData.stages.Sum(x=>x.rank);
            if (value < data.valueToUnlock)
            {
                // Locked while the sum is below the threshold; the caption shows
                // value/threshold.
                data.isUnlocked = false;
                characterToggle.interactable = data.isUnlocked;
                description.text = LocalizationHelper.Key("Collect").ToLower() + "\n" + "<color=#FFCC00>" + value + "/" + data.valueToUnlock + "*" + "</color>" + "\n" + LocalizationHelper.Key("toUnlockIt").ToLower();   
            }
            else
            {
                data.isUnlocked = true;
                characterToggle.interactable = data.isUnlocked;
                description.text = string.Empty;
            }
        }
        else if (data.id == "random")
        {
            // The random and comingsoon entries always count as unlocked, so they are included in
            // CharacterListView.CheckNewUnlock.
            data.isUnlocked = true;
            characterToggle.interactable = true;
            description.text = LocalizationHelper.Key("base_Random").ToLower();
        }
        else if (data.id == "comingsoon")
        {
            data.isUnlocked = true;
            characterToggle.interactable = data.isUnlocked;
            description.text = LocalizationHelper.Key("base_ComingSoon").ToLower();   
        }
        else
        {
            data.isUnlocked = true;
            characterToggle.interactable = data.isUnlocked;
            description.text = "!?";
        }
    }
    #endregion
}
