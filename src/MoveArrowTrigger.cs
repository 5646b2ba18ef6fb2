using UnityEngine;

/// <summary>
/// Trigger zone, to manage direction, in interior arrow sequence. Note that the arrow is on the entity, which switch alien to next on approach.
/// </summary>
public class MoveArrowTrigger : MonoBehaviour {
	public MoveArrow moveArrow;
	// self
	public Collider2D trigger;
	
	/// <summary>
	/// Passes its own collider so the arrow knows which step was reached.
	/// </summary>
	public void OnTriggerEnter2D(Collider2D other) {
		
		var iobj = other.GetComponent<InteriorObject>();
		if (iobj != null) {
			moveArrow.OnObjectEnter(iobj, trigger);
		}
		
	}
}
