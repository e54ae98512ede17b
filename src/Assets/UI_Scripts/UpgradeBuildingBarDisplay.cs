/*
 * Shows one upgradable stat as a name, a current value, an improvement label, two animated fill
 * bars and up to three icon slots. Callers pick an icon with IconNeeded and, for stats that
 * decrease, set a baseline with SetGoal before calling SetBarValues, since both values are only
 * read there. SetBarValues empties the bars and sets their target fills, and Update then eases
 * each bar toward its target every frame. Reset hides the display again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeBuildingBarDisplay : MonoBehaviour
{
    public Text statName;
    public Text statNumCurrent;
    public Text statNumImprove;
    public Image barCurrentLength;
    public Image barNewLength;
    public Sprite lockedIcon;

    public Image slot1;
    public Image slot2;
    public Image slot3;

    public List<Sprite> listOfIcons = new List<Sprite>();

    Sprite currentDisplayIcon;


    float currentLengthGoal;
    float newLengthGoal;
    float startValue;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Each frame moves the bar 5% of the remaining gap toward its goal, so the easing speed
        // depends on the frame rate.
        barCurrentLength.fillAmount = Mathf.Lerp(barCurrentLength.fillAmount, currentLengthGoal, .05f);
        barNewLength.fillAmount = Mathf.Lerp(barNewLength.fillAmount, newLengthGoal, .05f);
    }


    public void Reset()
    {
        this.gameObject.SetActive(false);
    }

    public void IconNeeded(string IconName)
    {
        // The loop does not stop at a match, so the last matching sprite wins, and with no match
        // the previous icon stays.
        for (int i = 0; i < listOfIcons.Count; i++)
        {
            if (listOfIcons[i].name == IconName)
            {
                currentDisplayIcon = listOfIcons[i];
            }
        }
    }


    public void SetBarValues(string Name, float CurrentValue, float ImprovedValue, float TotalValue, bool _displayAsPercent = false)
    {
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
        barCurrentLength.fillAmount = 0f;
        barNewLength.fillAmount = 0f;

        statName.text = Name;
        if (_displayAsPercent)
        {
            // The value is treated as a multiplier, e.g. 1.25 shows as 25%.
            statNumCurrent.text = ((CurrentValue - 1) * 100).ToString("#") + "%";
        }
        else
        {
            statNumCurrent.text = CurrentValue.ToString();
        }

        if (slot1 != null)
        {
            slot1.sprite = currentDisplayIcon;
            // Slot 2 and slot 3 are filled only when ImprovedValue reaches 2 or 3, otherwise they
            // show the lock icon.
            slot2.sprite = (ImprovedValue >= 2f) ? currentDisplayIcon : lockedIcon;
            slot3.sprite = (ImprovedValue >= 3f) ? currentDisplayIcon : lockedIcon;
        }



        if (ImprovedValue > CurrentValue)
        {
            if (_displayAsPercent)
            {
                statNumImprove.text = "+" + ((ImprovedValue - CurrentValue) * 100).ToString("#") + "%";
            }
            else
            {
                statNumImprove.text = "+" + (ImprovedValue - CurrentValue).ToString();
            }
            // Both bars are fractions of TotalValue, e.g. current 3, improved 5 and total 10 give
            // 0.3 and 0.5.
            currentLengthGoal = CurrentValue / TotalValue;
            newLengthGoal = ImprovedValue / TotalValue;
        }
        else
        {
            // For a non-increase the difference is zero or negative, so no plus sign is added and
            // the minus sign comes from ToString.
            statNumImprove.text = (ImprovedValue - CurrentValue).ToString();
            // Bars measure progress from startValue down to TotalValue, e.g. start 10, total 2 and
            // current 8 give 0.25, and improved 6 gives 0.5.
            currentLengthGoal = (startValue - CurrentValue) / (startValue - TotalValue);
            newLengthGoal = (startValue - ImprovedValue) / (startValue - TotalValue);
        }
    }


    public void SetGoal(float StartValue)
    {
        startValue = StartValue;
    }
}
