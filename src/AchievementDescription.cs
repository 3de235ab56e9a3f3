/*
 * Displays one achievement as a UI entry. Init stores the achievement and sets its name once.
 * Update then re-reads the achievement every frame, so the description, icons and progress label
 * follow any change to its earned state or percentage.
 */
using UnityEngine;

public class AchievementDescription : MonoBehaviour
{
    [SerializeField]
    private SpriteText _name;

    [SerializeField]
    private SpriteText _description;

    [SerializeField]
    private GameObject _achievedIcon;

    [SerializeField]
    private GameObject _unachievedIcon;

    [SerializeField]
    private SpriteText _percentComplete;

    private AchievementManager.Achievement _achievement;

    public void Init(AchievementManager.Achievement achievement)
    {
        _achievement = achievement;
        _name.Text = _achievement.name;
    }

    void Update()
    {
        // Before Init runs, the achievement is null and nothing is refreshed.
        if (_achievement != null)
        {
            _description.Text = _achievement.earned ? _achievement.earnedDescription : _achievement.preEarnedDescription;
            _achievedIcon.active = _achievement.earned;
            _unachievedIcon.active = !_achievement.earned;
            if (!_achievement.earned)
            {
                int percent = _achievement.percentComplete;
                // Progress shows only for an unearned achievement above zero percent: 40 shows
                // "40%", while 0 hides the label.
                if (percent > 0)
                {
                    _percentComplete.gameObject.active = true;
                    _percentComplete.Text = percent.ToString() + "%";
                }
                else
                {
                    _percentComplete.gameObject.active = false;
                }
            }
            else
            {
                _percentComplete.gameObject.active = false;
            }
        }
    }
}
