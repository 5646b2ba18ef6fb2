/*
 * Shows a countdown label for a ship's remaining life support, coloured by urgency, with a
 * translucent backing that appears only when there is text. Every frame it reads the ship's life
 * support source, picks a colour and a text, and, when a room is set, moves itself to that room's
 * screen position. It stays hidden while no ship is assigned or the mission's life support danger
 * is zero.
 */
using UnityEngine;

public class LifeSupportHint : MonoBehaviour {
    public Ship					        ship;
    public Room                         room;
    public UnityEngine.UI.Text			text;
    public UnityEngine.UI.Image         background;
    public RectTransform			    rect;
    public Color                        okColor;
    public Color                        dangerColor;
    public Color                        alertColor;
    public Color                        deathColor;
    public int                          minimumShowSeconds      = 60;

    public void 	                Start() {
    	rect						= GetComponent<RectTransform>();
    }

    public void		                Update() {
        if (ship == null || World.inst.mission.lifeSupportDanger == 0f) {
            text.enabled                = false;
            background.enabled          = false;
            return;
        }

        text.enabled                = true;

        // The code below treats -1 as no countdown running, which gives the ok colour and no text.
        int secondsLeft             = Mathf.FloorToInt(ship.lifeSupportSource.LifeSupportSecondsLeft());

        if (ship.lifeSupportSource.lifeSupport == 0)
            text.color              = deathColor;
        else if (secondsLeft == -1)
            text.color              = okColor;
        else if (secondsLeft < 10)
            text.color              = dangerColor;
        else if (secondsLeft < 30)
            text.color              = alertColor;
        else
            text.color              = okColor;

        // Example with minimumShowSeconds at 60: 45 seconds left shows "45s" in ok colour, 25
        // shows alert colour, 5 shows danger colour, and 75 shows nothing.
        if (ship.lifeSupportSource.lifeSupport == 0)
            text.text               = ":(";
        else if (secondsLeft == -1)
            text.text               = string.Empty;
        else if (secondsLeft >= minimumShowSeconds)
            text.text               = string.Empty;
        else
		    text.text               = secondsLeft + "s";

        // The backing takes the text colour at quarter alpha and is hidden whenever the text is
        // empty.
        background.enabled          = text.text != string.Empty;
        background.color            = new Color(text.color.r, text.color.g, text.color.b, 0.25f);

        if (room != null) {
            Vector2 pos             = RectTransformUtility.WorldToScreenPoint(Camera.main, room.transform.position);
            transform.position      = pos;
        }
    }

}
