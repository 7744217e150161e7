/*
 * Lets the user choose a star rating from the child checkboxes: clicking star n checks stars 1 to
 * n, and the rate button is enabled only when at least one star is set.
 */
using UnityEngine;

public class UIRateStars : MonoBehaviour
{

    UICheckbox[] starBoxes;
    public int currentSetStars = 1;
    public UIButton rateButton;
    // Use this for initialization
    void Awake()
    {
        starBoxes = GetComponentsInChildren<UICheckbox>();
        SetStarState(0);

        for(int i=0; i < starBoxes.Length; i++) {
            // A fresh local on each pass, so each handler keeps its own star count rather than the
            // loop's final index.
            int stars = i + 1;
            starBoxes[i].onStateChange = (bool state) => { SetStarState(stars); };
        }
    }

    void OnEnable()
    {
        SetStarState(0);

    }

    bool isAlreadySettingsState = false;
    void SetStarState(int count) {
        // Drops any nested call made while the boxes are being updated, for example if setting
        // isChecked raises onStateChange.
        if(isAlreadySettingsState)
            return;
        isAlreadySettingsState = true;
        currentSetStars = count;
        Debug.Log("StarCount:" + count);
        for (int i = 0; i < starBoxes.Length; i++) {
            starBoxes[i].isChecked = i < count;
        }
        rateButton.isEnabled = count > 0;
        isAlreadySettingsState = false;
    }
}
