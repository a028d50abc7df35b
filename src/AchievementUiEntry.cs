/*
 * One row of the achievement list, showing the icon for the current lock state plus the title and
 * description. It refreshes when given an achievement and again on every enable, so reopening the
 * list reflects unlocks made since.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementUiEntry : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private TMP_Text _title;
    [SerializeField] private TMP_Text _description;
    [SerializeField] private GameObject _separator;

    /// <summary>
    /// Null until SetAchievement runs; OnEnable fires during Instantiate before that call, so
    /// DisplayAchievement returns early while it is empty.
    /// </summary>
    private Achievement? _achievement;

    public void SetAchievement(Achievement achievement)
    {
        _achievement = achievement;
        DisplayAchievement();
    }

    private void OnEnable()
    {
        DisplayAchievement();
    }

    public void HideSeparator()
    {
        _separator.SetActive(false);
    }

    public void DisplayAchievement()
    {
        if (!_achievement.HasValue) return;

        if (AchievementManager.IsAchievementUnlocked(_achievement.Value))
        {
            _icon.sprite = AchievementIconHolder.Instance.GetUnlockedImage(_achievement.Value);
        }
        else
        {
            _icon.sprite = AchievementIconHolder.Instance.GetLockedImage(_achievement.Value);
        }

        _title.text = AchievementPopup.GetAchievementDisplayName(_achievement.Value);
        _description.text = AchievementPopup.GetAchievementDescription(_achievement.Value);
    }
}
