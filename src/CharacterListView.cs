/*
 * Drives the character picker. Awake collects the player objects of active character views into
 * static lists and loads the stored unlock count. FillData gives each view its unlock threshold
 * before the view refreshes itself, then CheckNewUnlock compares the new unlocked count with the
 * stored one to decide the notice. Seclect saves the chosen view as its position among active
 * views minus one, and charaterIndex reads that back, picking at random below zero and clamping to
 * playerList.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class CharacterListView : MonoBehaviour
{
    public GameObject notice;
    public GameObject chaDefault;
    public GameObject chaComing;
    public List<CharacterView> characterViewList;
    /// <summary>
    /// Filled only in Awake, from active views whose player is set; a trail is added only when that
    /// view also has one, so the two lists can differ in length.
    /// </summary>
    public static List<GameObject> playerList;
    public static List<PlayerTrail> trailList;
    public static CharacterListView instance;
		
    public float discount = 0.61f;
    /// <summary>
    /// Count of unlocked views minus one, persisted under the chasUnlock key; -1 when nothing was
    /// stored yet.
    /// </summary>
    public static int chasUnlock;

    static int _charaterIndex;
    public static int charaterIndex
    {
        get
        {
            //Random
            if (GameUIManager.UserData.currentChar >= 0)
            {
                _charaterIndex = GameUIManager.UserData.currentChar;

            }
            else
            {
                // Random.Range with ints excludes the upper bound, so this picks from 0 to
                // chasUnlock - 1; with chasUnlock at -1 or 0 the range is empty and Unity returns
                // the lower bound.
                _charaterIndex = Random.Range(0, chasUnlock);
            }

            _charaterIndex = Mathf.Clamp(_charaterIndex, 0, playerList.Count - 1);

            return _charaterIndex;
        }
    }

    void Awake()
    {
        instance = this;

        playerList = new List<GameObject>();
        trailList = new List<PlayerTrail>();
        for (int i = 0; i < characterViewList.Count; i++)
        {
            CharacterView chara = characterViewList[i];
            if (chara.gameObject.activeSelf && chara.player != null)
            {
                playerList.Add(chara.player);
                if (chara.playerTrail)
                    trailList.Add(chara.playerTrail);
            }
        }

        chasUnlock = PlayerPrefs.GetInt("chasUnlock", -1);
    }

    public void FillData()
    {
        int count = 0;
        int valueToUnlock = 0;
        foreach (CharacterView x in characterViewList)
        {
            // Inactive views get a threshold but do not advance the counters, so they share the
            // next active view's value. With discount 0.61 the sum runs 0, 1, 3, 6, 10 over active
            // views, giving thresholds 0, 0, 1, 3, 6.
            x.data.valueToUnlock = Mathf.FloorToInt((valueToUnlock + count) * discount);
            x.FillData();
            if (x.gameObject.activeSelf)
            {
                count += valueToUnlock;
                valueToUnlock++;
            }
        }

        CheckNewUnlock();
    }

    public void CheckNewUnlock()
    {
        // Counts unlocked views among all of them, active or not; on a first run the stored -1
        // against, say, 0 here shows the notice.
        int charaUnlock = characterViewList.Where(x => x.data.isUnlocked).Count() - 1;
        ShowNotice(chasUnlock < charaUnlock);

        chasUnlock = charaUnlock;
        PlayerPrefs.SetInt("chasUnlock", chasUnlock);
        PlayerPrefs.Save();
    }

    public void ShowNotice(bool show)
    {
        notice.gameObject.SetActive(show);
    }

    public void Seclect()
    {
        CharacterView chara = characterViewList.FirstOrDefault(x=>x.gameObject.activeSelf && x.characterToggle.isOn);
        if (chara && chara.characterToggle.isOn && chara.characterToggle.interactable)
        {
            // The first active view maps to -1, which charaterIndex treats as a random pick.
            GameUIManager.UserData.currentChar = characterViewList.Where(x=>x.gameObject.activeSelf).ToList().IndexOf(chara) - 1;
            if (GameUIManager.curCharView != chara)
            {
                GameUIManager.curCharView = chara;

                UIManager.instance.PlaySound("sfx_eyepop");

                if (this.gameObject.activeSelf)
                {
                    AnalyticsHelper.instance.CharacterClick(chara.data.id);
                    UILogView.Log("Character Seclect: index: " + GameUIManager.UserData.currentChar + " id: " + chara.data.id);
                }
            }
        }
    }
}
