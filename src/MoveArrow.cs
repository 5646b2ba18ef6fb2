/*
 * Shows one step of an interior walking path as a sprite chosen from its incoming and outgoing
 * directions, and steers aliens along a list of trigger zones. Each trigger reports an entry to
 * OnObjectEnter, which sends the alien on to the next zone.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Mark interior path, with arrow indicator. Only for interior moves - not warp.
/// </summary>
[ExecuteInEditMode]
public class MoveArrow : MonoBehaviour {
	public Sprite straightSprite;
	public Sprite cornerSprite;
	public Sprite tboneSprite;
	public Sprite lboneSprite;
	public Sprite allSprite;
	public SpriteRenderer spriteRenderer;
	public Room room;

	public HashSet<Direction> incomingDirections = new HashSet<Direction>();
	public Direction outgoingDirection = Direction.None;
	// use trigger zones to set active step
	public List<Collider2D> path = new List<Collider2D>();
	
	public void SetOutgoing(Direction outgoingDirection) {
		this.outgoingDirection = outgoingDirection;
		RenderArrow();
	}
	
	public void AddIncoming(Direction incomingDirection, bool reset = false) {
		if (reset) {
			incomingDirections.Clear();
		}
		incomingDirections.Add(incomingDirection);
		RenderArrow();
	}
	
	public void RenderArrow() {
		// Direction values times -90 turn the sprite clockwise: Right 0, Down -90, Left -180, Up
		// -270.
		transform.eulerAngles = new Vector3(0,0,(int)outgoingDirection*-90);
		if (incomingDirections.Count == 0) {
			spriteRenderer.sprite = straightSprite;
		} else if (incomingDirections.Count == 1) {
			Direction d = incomingDirections.First();
			// A single incoming side opposite the exit is a straight run; any other is a corner,
			// flipped when it comes from the exit rotated by -1.
			if (d == EnumExtension.Extensions.Opposite(outgoingDirection)) {
				spriteRenderer.sprite = straightSprite;
			} else {
				spriteRenderer.sprite = cornerSprite;
				spriteRenderer.flipY = d == EnumExtension.Extensions.RotateBy(outgoingDirection, -1);
			}
		} else if (incomingDirections.Count == 2) {
			if (incomingDirections.Contains(EnumExtension.Extensions.Opposite(outgoingDirection))) {
				spriteRenderer.sprite = lboneSprite;
				spriteRenderer.flipY = incomingDirections.Contains(EnumExtension.Extensions.RotateBy(outgoingDirection, -1));
			} else {
				spriteRenderer.sprite = tboneSprite;
			}
		} else {
			spriteRenderer.sprite = allSprite;
		}
	}

	public void OnObjectStart(InteriorObject obj) {
		var p = obj as Alien;
		if (p == null) {
			// only for pawns
			return;
		}
		// Adds the first zone's collider offset to the arrow position, so path must hold at least
		// one zone.
		p.SetWalkTarget(transform.position + (Vector3)path[0].offset);
	}

	public void OnObjectEnter(InteriorObject obj, Collider2D trigger) {
		var p = obj as Alien;
		if (p == null || p.room != room) {
			// only for pawns
			return;
		}
		// A trigger not in path gives index -1, so next is 0 and the alien goes back to the first
		// zone; after the last zone no new target is set.
		int next = path.IndexOf(trigger)+1;
		if (path.Count > next) {
			p.SetWalkTarget(path[next].bounds.center);
		}
	}

}
