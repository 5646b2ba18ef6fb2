/*
 * A physics object inside rooms that tracks which room and ship it is in. It parents itself to the
 * room and ties itself to the ship's body with a friction joint. Room triggers call EntersRoom and
 * ExitsRoom, and the object remembers every room it overlaps, so leaving one room hands it to
 * another it still touches. Leaving the last room detaches it from the ship and parents it to the
 * world's room root.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InteriorObject : MonoBehaviour {
	public Room							room					= null;
	public Ship							ship					= null;
	public Ship							originShip				= null;
	protected Rigidbody2D				body					= null;
	public FrictionJoint2D				frictionJoint			= null;

	public Color						color;
	/// <summary>
	/// Rooms currently overlapped. Their order is not defined, so First picks any one of them.
	/// </summary>
	public HashSet<Room>				touchingRooms			= new HashSet<Room>();
	public float						size					= 0.8f;

	public float						defaultLinearDrag		= 0.0f;
	public float						defaultAngularDrag		= 0.0f;

	public virtual void					Start() {	
		body						= GetComponent<Rigidbody2D>();
		name						= "Object " + Random.Range(1, 1000);
	}

	public void							SetSize(float size) {
		this.size					= size;
		transform.localScale		= Vector3.one * size;
	}

	/// <summary>
	/// A temporary colour changes the sprite and the light but keeps the stored colour.
	/// </summary>
	public void							SetColor(Color color, bool isTemporary = false) {
		if (!isTemporary) {
			this.color				= color;
		}

		this.GetComponent<SpriteRenderer>().color	= color;

		Light light					= GetComponentInChildren<Light>();

		if (light != null) {
			light.color				= color;
		}
	}

	public void							SetSpriteColor(Color color) {
		this.GetComponent<SpriteRenderer>().color	= color;
	}

	public void							EntersRoom(Room r) {
		if (room == r) {
			return;
		}

        if (ship != r.ship)
		{
            if (ship != null)
			{
				ship.objects.Remove(this);
			}

			ship					= r.ship;
			ship.objects.Add(this);
		
			frictionJoint.enabled	= true;
			frictionJoint.connectedBody	= ship.body;

			// originShip records only the first ship ever entered.
			if (originShip == null) {
				originShip			= ship;
			}
		}

		touchingRooms.Add(r);
		
		// Back from space, the space drag gives way to the default.
		if (room == null && body != null) {
			body.drag				= defaultLinearDrag;
		}

		if (room != null)
			room.objects.Remove(this);
		
		if (room != r) {
			room					= r;
			room.objects.Add(this);

			transform.SetParent(room.transform);
		}	
	}

	public void							ExitsRoom(Room r) {
		touchingRooms.Remove(r);

		if (this.room != r) {
			return;
		} else if (touchingRooms.Count > 0) {
			EntersRoom(touchingRooms.First());
			return;
		}

		if (ship != null) {
			ship.objects.Remove(this);
		}

		ship = null;
		frictionJoint.connectedBody = null;
		frictionJoint.enabled = false;

		transform.SetParent(World.inst.roomRoot.transform);

		if (room != null) {
			room.objects.Remove(this);
		}

		room						= null;

		// Drag while floating free in space is 0.5.
		if (room == null) {
		    body.drag = 0.5f;
		} else if (room != null && body != null && body.drag == 0.0f) {
		    body.drag = defaultLinearDrag;
		}
	}
}
