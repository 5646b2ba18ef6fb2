/*
 * A button inside a mission window that labels itself from its result value and forwards clicks to
 * the enclosing window. Awake finds the parent window before Start runs, and Start writes the
 * label into a child named RightText if one exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionWindowButton : MonoBehaviour {
    public MissionWindow            missionWindow;
    public MissionWindowResult      result;
    protected Text                  typeText;

    public void                     Awake() {
        missionWindow               = GetComponentInParent<MissionWindow>();
    }

    public void                     Start() {
        // A button without a RightText child keeps its label as it is, and any result not listed
        // gets the unknown label.
        Transform found             = transform.Find("RightText");

        if (found != null) {
            typeText                = found.GetComponent<Text>();

            if (result == MissionWindowResult.NextMission) {
                typeText.text       = "[Next mission]";
            } else if (result == MissionWindowResult.RetryMission) {
                typeText.text       = "[Retry mission]";
            } else if (result == MissionWindowResult.StartMission) {
                typeText.text       = "[Start mission]";
            } else if (result == MissionWindowResult.SkipMission) {
                typeText.text       = "[Skip mission]";
            } else {
                typeText.text       = "[Unknown effect]";
            }
        }
    }

    public void                     OnClick() {
        missionWindow.OnClick(this);
    }
}
