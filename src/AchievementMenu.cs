/*
 * Builds the achievement list once at start. It creates one description entry for each achievement
 * that AchievementManager returns and lays the entries out in a two-column grid.
 */
using UnityEngine;

public class AchievementMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject _achievementDescriptionPrefab;

    [SerializeField]
    private Transform _achievementList;

    [SerializeField]
    private Vector3 _spacing = new Vector3(100f, 100f, 0f);

    void Start()
    {
        System.Collections.Generic.List<AchievementManager.Achievement> achievements = AchievementManager.instance.GetAchievements();
        int child = 0;
        int row = 0;
        foreach (AchievementManager.Achievement achievement in achievements)
        {
            GameObject newGo = Instantiate(_achievementDescriptionPrefab) as GameObject;
            newGo.transform.parent = _achievementList.transform;
            newGo.GetComponent<AchievementDescription>().Init(achievement);
            // Entries fill left to right, then step down; with the default spacing the third
            // achievement lands at (0, -100) and the fourth at (100, -100).
            newGo.transform.localPosition = new Vector3(child * _spacing.x, -row * _spacing.y, 0f);
            child++;
            // The two-column limit is fixed here; _spacing only sets the distances.
            if (child == 2)
            {
                child = 0;
                row++;
            }
        }
    }
}
