/*
 * A clickable airlock door that opens and closes, plays sounds, and keeps the ship's life support
 * connection counts in step with the door state. Clicks toggle the door through SetDoor. SetDoor
 * refuses unless the ship is fixed and, when opening, a partner connection exists. A double click
 * that follows a refused single click bypasses both checks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Airlock : Connection, IPointerClickHandler {
	public GameObject					door;
	public AudioClip					openSound;
    public AudioClip					closeSound;
    public AudioClip					lockSound;

	public bool							firstClickDenied;

	public void							Start() {
		// The door object being inactive means the airlock is open.
		isOpen							= !door.activeSelf;
	}

	public void							OnPointerClick(PointerEventData eventData) {
		bool done						= SetDoor(!isOpen, eventData.clickCount > 1 && firstClickDenied);

		firstClickDenied				= eventData.clickCount == 1 && !done;
	}

	public bool							SetDoor(bool setOpen, bool ignoreControl = false) {
		if (!ignoreControl && !fromRoom.ship.isFixed) {
			return false;
		}

		if (!ignoreControl && setOpen && toConnection == null) {
			return false;
		}

        // Set to +1 when the door opens and -1 when it closes; it stays 0 when nothing changes, so
        // the counts are left alone.
        int connectionChange            = 0;

        if (setOpen && !isOpen) {
			this.GetComponent<AudioSource>().PlayOneShot(openSound);

            connectionChange            = 1;
        }

		if (!setOpen && isOpen) {
			this.GetComponent<AudioSource>().PlayOneShot(closeSound);

            connectionChange            = -1;
        }

        // Opening onto another ship counts only if the far door is already open. Opening onto no
        // room counts toward the own ship's space connections.
        if (toRoom != null && toRoom.ship != fromRoom.ship && connectionChange != 0 && toConnection.isOpen) {
            fromRoom.ship.ChangeLifeSupportConnection(toRoom.ship, connectionChange);
        } else if (toRoom == null && connectionChange != 0) {
            fromRoom.ship.ChangeLifeSupportConnection(null, connectionChange);
        }

        door.SetActive(!setOpen);
		isOpen							= setOpen;
		return true;
	}

	public void							CloseDoor() {
		SetDoor(false);
	}

	public void							OpenDoor() {
		SetDoor(true);
	}

	public void							PlayLock() {
		this.GetComponent<AudioSource>().PlayOneShot(lockSound);
	}
}
