/*
 * Draws a corridor between two end sprites and passes pointer drags on it to a ship. Each frame
 * the sprites follow their transforms, or fixed positions when no transform is set, and the line
 * is trimmed by endDist at both ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Visual and user stuff on the corridor between hulls.
/// </summary>
public class ConnectLine: MonoBehaviour, IEventSystemHandler, IBeginDragHandler, IEndDragHandler, IDragHandler {
	
	public Transform startTrans;
	public Transform endTrans;

	public Vector3 startPos = Vector3.zero;
	public Vector3 endPos = Vector3.zero;
	
	/// <summary>
	/// Gap between each end sprite and the line; the line shows only when the ends are more than
	/// twice this apart.
	/// </summary>
	public float endDist = 1.3f;

	public LineRenderer lineRenderer;
	public SpriteRenderer beginSprite;
	public SpriteRenderer endSprite;

	public Color defaultColor;
	
	public Ship connectedToShip;
	// handle dragging of ships.
	public Collider2D colliderEnd;
	
	public void Start() {
		// Copies the begin sprite's sorting so the line draws in the same layer and order as the
		// ends.
		lineRenderer.sortingLayerID = beginSprite.sortingLayerID;
		lineRenderer.sortingOrder = beginSprite.sortingOrder;
	}

	public void Update() {
		// entity or legacy
		beginSprite.transform.position = (startTrans != null) ? startTrans.position : startPos;
		endSprite.transform.position = (endTrans != null) ? endTrans.position : endPos;
		
		// corridor
		var v = endSprite.transform.position - beginSprite.transform.position;
		// With ends 5 apart and endDist 1.3, the line runs from 1.3 to 3.7 along the gap; at 2.6
		// apart or less it is hidden.
		lineRenderer.gameObject.SetActive((v.magnitude > endDist*2));
		lineRenderer.SetPosition(0, beginSprite.transform.position + v.normalized * endDist);
		lineRenderer.SetPosition(1, endSprite.transform.position - v.normalized * endDist);
	
	}
	
	public void SetColor(Color32 color) {
		lineRenderer.SetColors(color, color);
		beginSprite.color = color;
		endSprite.color = color;
	}
	
	/// <summary>
	/// Called to start drag/grab a ship
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnBeginDrag(PointerEventData eventData) {
		// Without a connected ship, drags on the line do nothing.
		if (connectedToShip != null) {
			connectedToShip.OnBeginDragFromLine(eventData, this);
		}
	}
	
	public void OnDrag(PointerEventData eventData) {
		if (connectedToShip != null) {
			connectedToShip.OnDrag(eventData);
		}
	}
	
	public void OnEndDrag(PointerEventData eventData) {
		if (connectedToShip != null) {
			connectedToShip.OnEndDrag(eventData);
		}
	}

}
