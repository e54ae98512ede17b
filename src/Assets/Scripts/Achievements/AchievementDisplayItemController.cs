/*
 * Fills one achievement row: name and description in French when a LanguageManager is found and
 * reports French, otherwise in English, progress as "progress/target" (e.g. 3/10), and the
 * completion marker once progress reaches target.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementDisplayItemController : MonoBehaviour
{
    public Text nameLabel;
    public Text descriptionLabel;
    public Text progressLabel;
    public GameObject completeDisplay;

    public void ShowAchievement(Achievement _achievement)
    {
        LanguageManager languageManager = FindObjectOfType<LanguageManager>();
        bool french = languageManager != null && languageManager.IsFrench();

        nameLabel.text = french ? _achievement.name_FR : _achievement.name;
        descriptionLabel.text = french ? _achievement.description_FR : _achievement.description;
        progressLabel.text = string.Empty + _achievement.progress + "/" + _achievement.target;
        completeDisplay.SetActive(_achievement.IsComplete());
    }
}
