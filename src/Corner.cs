/*
 * Chooses which of four collider shapes a room corner uses, based on whether its left and right
 * sides are open, so that exactly one collider is active for each combination. The Open methods
 * set one or both flags and then apply the choice again.
 */
using UnityEngine;

public class Corner : MonoBehaviour {
	public UnityEngine.Collider2D		fullCollider;
	public UnityEngine.Collider2D		bothOpenCollider;
	public UnityEngine.Collider2D		leftOpenCollider;
	public UnityEngine.Collider2D		rightOpenCollider;
    public bool                         leftOpen                = false;
    public bool                         rightOpen               = false;
	
	public void							OpenLeft(bool isOpen = true) {
        leftOpen                        = isOpen;
		SetOpening();
	}
	
	public void							OpenRight(bool isOpen = true) {
        rightOpen                       = isOpen;
		SetOpening();
	}

    public void                         OpenBoth(bool left, bool right) {
        leftOpen                        = left;
        rightOpen                       = right;
        SetOpening();
    }
	
	public void							SetOpening() {
        // Without a full collider assigned, the corner changes nothing, and the other colliders
        // keep their current state.
        if (fullCollider == null)
            return;
        
		// With both sides closed, the full shape is used; with only the left open, the left-open
		// shape is used, and so on.
		if (!leftOpen && !rightOpen) {
			fullCollider.enabled			= true;
			leftOpenCollider.enabled		= false;
			rightOpenCollider.enabled		= false;
            bothOpenCollider.enabled		= false;
        } else if (leftOpen && rightOpen) {
			fullCollider.enabled			= false;
			leftOpenCollider.enabled		= false;
			rightOpenCollider.enabled		= false;
            bothOpenCollider.enabled		= true;
		} else if (!leftOpen && rightOpen) {
			fullCollider.enabled			= false;
			leftOpenCollider.enabled		= false;
			rightOpenCollider.enabled		= true;
            bothOpenCollider.enabled		= false;
		} else if (leftOpen && !rightOpen) {
			fullCollider.enabled			= false;
			leftOpenCollider.enabled		= true;
			rightOpenCollider.enabled		= false;
            bothOpenCollider.enabled		= false;
		}
	}
}
