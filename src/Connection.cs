/*
 * A joint on a room's wall that links to a partner joint, keeping both rooms' lock tables and the
 * ships' life support connection counts in step. SetRoom places and orients the joint. Connect and
 * Disconnect pair and unpair two joints symmetrically, so each side points back at the other. An
 * open joint without a partner counts as a space connection on its ship, and an open pair across
 * two different ships counts as a link between them.
 */
using EnumExtension;
using UnityEngine;

public class Connection : MonoBehaviour {
	public Sprite				upSprite				= null;
	public Room					fromRoom				= null;

    public Direction            roomDir;
	
	public	Room				toRoom					= null;
	public	Connection			toConnection			= null;
	public	bool				isOpen					= true;

	public void					SetRoom(Room r, Direction dir) {
		fromRoom			    = r;
		
		Rotate(dir);
	}

    public void                 Connect(Connection c) {
        if (toConnection != null) {
            Disconnect();
        }

        // Each open side stops counting as a space connection once it is paired.
        if (isOpen && fromRoom.ship.spaceConnections > 0) {
            fromRoom.ship.ChangeLifeSupportConnection(null, -1);
        }

        if (c.isOpen && c.fromRoom.ship.spaceConnections > 0) {
            c.fromRoom.ship.ChangeLifeSupportConnection(null, -1);
        }
        
        toConnection            = c;
        toRoom                  = c.fromRoom;
        toConnection.toConnection = this;
        toConnection.toRoom     = fromRoom;
        // Each room stores its neighbour under the direction toward it, and the partner uses the
        // opposite direction, for example Left on this side and Right on the other.
        fromRoom.roomLocks.Add(roomDir, toRoom);
        toRoom.roomLocks.Add(roomDir.Opposite(), fromRoom);

        // Ships are linked only when both joints are open and belong to different ships.
        if (toRoom != null && toRoom.ship != fromRoom.ship && isOpen && toConnection.isOpen) {
            toRoom.ship.ChangeLifeSupportConnection(fromRoom.ship, 1);
        }
    }

    public void                 Disconnect() {
        if (toConnection != null) {
            if (toRoom != null && toRoom.ship != fromRoom.ship && isOpen && toConnection.isOpen) {
                toRoom.ship.ChangeLifeSupportConnection(fromRoom.ship, -1);
            }

            // Each open side becomes a space connection again once it is unpaired.
            if (isOpen) {
                fromRoom.ship.ChangeLifeSupportConnection(null, 1);
            }

            if (toConnection.isOpen) {
                toRoom.ship.ChangeLifeSupportConnection(null, 1);
            }

            // A move arrow that points through this joint is cleared, because the neighbour is
            // gone.
            if (fromRoom.moveArrow != null && fromRoom.moveArrow.outgoingDirection == roomDir) {
                fromRoom.SetMoveArrow(Direction.None);
            }

            if (toRoom.moveArrow != null && toRoom.moveArrow.outgoingDirection == roomDir.Opposite()) {
                toRoom.SetMoveArrow(Direction.None);
            }
            
            fromRoom.roomLocks.Remove(roomDir);
            toRoom.roomLocks.Remove(roomDir.Opposite());
            // Both joints drop their references, so neither side keeps a stale link.
            toConnection.toConnection = null;
            toConnection.toRoom     = null;
            toConnection            = null;
            toRoom                  = null;
        }
    }
	
	public void					Rotate(Direction direction) {
        roomDir                     = direction;
        Vector2 dir                 = direction.ToVector2();

        if (upSprite != null) {
            if (dir == Vector2.up || dir == Vector2.down) {
                this.GetComponent<SpriteRenderer>().sprite  = upSprite;
            }
        }

		// The joint sits 2.5 units from the room centre on the chosen side; for example, Up gives
		// (0, 2.5) with a rotation of -90 degrees.
		if (dir == Vector2.up) {
			this.transform.localPosition = new Vector2(0, 2.5f);
			this.transform.localEulerAngles = new Vector3(0, 0, -90);
		} else if (dir == Vector2.down) {
			this.transform.localPosition = new Vector2(0, -2.5f);
			this.transform.localEulerAngles = new Vector3(0, 0, 90);
		} else if (dir == Vector2.left) {
			this.transform.localPosition = new Vector2(-2.5f, 0);
			this.transform.localEulerAngles = new Vector3(0, 0, 0);
		} else if (dir == Vector2.right) {
			this.transform.localPosition = new Vector2(2.5f, 0);
			this.transform.localEulerAngles = new Vector3(0, 0, 180);
		}
	}
}
