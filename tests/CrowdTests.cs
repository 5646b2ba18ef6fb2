/*
 * Checks how aliens walk and fight on a station built by Play.Station. It covers move arrows laid
 * by drags, clicks that hurt aliens and clear arrows, collisions between aliens, room triggers
 * that move an alien between rooms or out into space, and hunters chasing enemies. Tests drive the
 * game through Play.Do text commands, and they call Engine.Touch and Engine.Untouch to raise
 * contacts between colliders directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CrowdTests {
	static BoxCollider2D Box(Component c) {
		return c.GetComponent<BoxCollider2D>();
	}

	[Fact]
	public void ADragAcrossRoomsSetsArrowsThatTheCrowdWalks() {
		using var play = new Play().Station();
		var alien = play.Soul(play.At(-1, 1));
		// With 5-unit cells, (-5,5), (0,5) and (5,5) are the centres of cells (-1,1), (0,1) and
		// (1,1). The two cells left behind along the drag get Right arrows, and the cell where the
		// drag ends gets none.
		play.Do("drag -5 5 0 5 5 5");
		var first = play.At(-1, 1).moveArrow;
		var second = play.At(0, 1).moveArrow;
		Assert.Equal(Direction.Right, first.outgoingDirection);
		Assert.Equal(Direction.Right, second.outgoingDirection);
		Assert.Null(play.At(1, 1).moveArrow);
		// The second arrow is entered from its left, opposite its outgoing side, so it shows the
		// straight sprite.
		Assert.Equal(new[] { Direction.Left }, second.incomingDirections);
		Assert.Same(second.straightSprite, second.spriteRenderer.sprite);
		// A drag over station rooms only lays arrows: no ship target is queued and no connect line
		// is made.
		Assert.Empty(play.world.sanctuaryStation.targetPositions);
		Assert.Empty(Object.FindObjectsOfType<ConnectLine>());

		Assert.Equal(first.path[0].bounds.center, alien.walkTarget);
		Engine.Touch(first.path[0], Box(alien));
		Assert.Equal(first.path[1].bounds.center, alien.walkTarget);

		var third = play.At(1, 1).SetMoveArrow(Direction.Down);
		Assert.Same(third.cornerSprite, third.spriteRenderer.sprite);
		Assert.False(third.spriteRenderer.flipY);
		// Pointing the middle arrow back Left is expected to deactivate the first arrow. It also
		// leaves the third arrow with no incoming side, so that one falls back to the straight
		// sprite.
		play.At(0, 1).SetMoveArrow(Direction.Left);
		Assert.False(first.gameObject.activeSelf);
		Assert.Same(third.straightSprite, third.spriteRenderer.sprite);
		// World point (1,5) lies in cell (0,1), so this click clears that room's arrow.
		play.Do("click 1 5");
		Assert.False(second.gameObject.activeSelf);
	}

	[Fact]
	public void ArrowSpritesFollowTheIncomingSides() {
		using var play = new Play().Station();
		var arrow = play.At(-1, 1).SetMoveArrow(Direction.Right);
		var sprite = arrow.spriteRenderer;
		// Outgoing Right with incoming Up gives the corner sprite flipped vertically, and adding
		// sides moves the sprite through the L-bone, T-bone and all-sides forms.
		arrow.AddIncoming(Direction.Up, true);
		Assert.True(sprite.sprite == arrow.cornerSprite && sprite.flipY);
		arrow.AddIncoming(Direction.Left);
		Assert.True(sprite.sprite == arrow.lboneSprite && sprite.flipY);
		arrow.AddIncoming(Direction.Down, true);
		arrow.AddIncoming(Direction.Up);
		Assert.Same(arrow.tboneSprite, sprite.sprite);
		arrow.AddIncoming(Direction.Left);
		Assert.Same(arrow.allSprite, sprite.sprite);
		arrow.SetOutgoing(Direction.Down);
		Assert.Equal(270, arrow.transform.eulerAngles.z, 3);
	}

	[Fact]
	public void AClickHurtsAnAlienOnceASecondAndReachesItsRoom() {
		using var play = new Play().Station();
		var room = play.At(-1, 1);
		var alien = play.Soul(room);
		room.SetMoveArrow(Direction.Right);
		string Click() {
			var p = alien.transform.position;
			return play.Do($"click {p.x} {p.y}");
		}
		// The first click takes one of three hit points and also clears the arrow of the alien's
		// room. A second click before a second has passed changes nothing.
		Click();
		Assert.Equal(2, alien.hp);
		Assert.False(room.moveArrow.gameObject.activeSelf);
		Click();
		Assert.Equal(2, alien.hp);
		play.Do("wait 1");
		Click();
		Assert.Equal(1, alien.hp);
		play.Do("wait 0.2");
		Assert.Equal(alien.color * 0.5f, alien.GetComponent<SpriteRenderer>().color);
		alien.GetDamage(1);
		Assert.False(alien.isAlive);
		Assert.False(alien.GetComponentInChildren<Light>().enabled);
		Assert.Equal(alien.deathColor, alien.GetComponent<SpriteRenderer>().color);
	}

	[Fact]
	public void ACollisionTurnsAnIdleAlienOrPausesOneHitFromBehind() {
		using var play = new Play().Station();
		var a = play.Soul(play.At(-1, 1));
		var b = play.Soul(play.At(-1, 1));
		a.transform.position = new Vector3(-6, 5);
		b.transform.position = new Vector3(-4, 5);
		Engine.Touch(Box(a), Box(b));
		Engine.Untouch(Box(a), Box(b));
		Assert.True(a.walkDir.x < 0 && b.walkDir.x > 0);
		// b now walks right towards x = -3 while a moves left into it, so the hit from behind
		// makes b wait half a second. No time passes between the two contacts, so the wait ends at
		// the same moment, while the stress value reaches at least one.
		b.SetWalkTarget(new Vector3(-3, 5));
		a.GetComponent<Rigidbody2D>().velocity = new Vector2(-3, 0);
		b.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		Engine.Touch(Box(a), Box(b));
		Assert.Equal(Time.time + 0.5f, b.waitUntil, 3);
		Engine.Touch(Box(a), Box(b));
		Assert.Equal(Time.time + 0.5f, b.waitUntil, 3);
		Assert.True(b.walkPowerStress >= 1);
	}

	[Fact]
	public void RoomTriggersHandAnAlienOnOrOutIntoSpaceWhereItIsHurt() {
		using var play = new Play().Station();
		var station = play.world.sanctuaryStation;
		var first = play.At(-1, 1);
		var alien = play.Soul(first);
		play.Do("wait 0.02");
		string Contact(string how, float x, float y) {
			var p = alien.transform.position;
			return play.Do($"{how} {p.x} {p.y} {x} {y}");
		}
		Contact("touch", 0, 5);
		Assert.Same(play.At(0, 1), alien.room);
		Contact("untouch", 0, 5);
		Assert.Same(first, alien.room);
		Assert.Contains(alien, first.objects);
		Assert.DoesNotContain(alien, play.At(0, 1).objects);
		// (-4,4) is still in cell (-1,1), so leaving that trigger leaves the alien in no room and
		// no ship, with drag 0.5 and the room root as parent. About a second later it has lost two
		// hit points.
		Contact("untouch", -4, 4);
		Assert.Null(alien.room);
		Assert.Null(alien.ship);
		Assert.DoesNotContain(alien, station.objects);
		Assert.Equal(0.5f, alien.GetComponent<Rigidbody2D>().drag);
		Assert.Same(play.world.roomRoot.transform, alien.transform.parent);
		play.Do("wait 1.05");
		Assert.Equal(1, alien.hp);
	}

	[Fact]
	public void AHunterChasesTheNearestEnemyInSightAndHurtsItOnContact() {
		using var play = new Play().Station();
		var prey = play.world.GetComponentInChildren<TruaianShipGenerator>();
		var home = play.Ship(-8, 0, Direction.Right);
		home.shipGenerator = prey;
		var near = play.Soul(home.rooms[0]);
		var far = play.Soul(home.rooms[0]);
		var friend = play.Soul(play.At(-1, 1));
		var hunter = play.Soul(play.At(-1, 1));
		var enemy = hunter.gameObject.AddComponent<MortalEnemy>();
		enemy.mortalEnemyGenerator = prey;
		play.Do("wait 0.05");
		play.At(-1, 1).AddObject(near);
		play.At(1, 1).AddObject(far);
		// Positions are reset and velocities zeroed, so from the hunter at (-6,5) near is about
		// 2.2 away, far 9 and friend 1.1.
		void Place() {
			foreach (var (alien, x, y) in new[] { (hunter, -6f, 5f), (near, -4f, 6f), (far, 3f, 5f), (friend, -5f, 5.5f) }) {
				alien.transform.position = new Vector3(x, y);
				alien.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			}
		}
		Place();
		// The nearest enemy wins, and friend is skipped though closer. With near dead, far is
		// chosen; at x = 4.5 far is 10.5 away and out of sight.
		Assert.Same(near, enemy.FindEnemy());
		near.GetDamage(3);
		Assert.Same(far, enemy.FindEnemy());
		far.transform.position = new Vector3(4.5f, 5);
		Assert.Null(enemy.FindEnemy());

		// near is revived by hand, and lastLook is set far in the past so the next update looks
		// again at once.
		near.hp = 3;
		near.isAlive = true;
		Place();
		enemy.lastLook = -10;
		play.Do("wait 0.02");
		Assert.Same(near, enemy.targetEnemy);
		Assert.Equal(near.transform.position, hunter.walkTarget, new VectorNear());
		Assert.InRange(hunter.walkSpeed, 2, 3);
		Engine.Touch(Box(hunter), Box(near));
		Engine.Touch(Box(hunter), Box(friend));
		Assert.Equal(2, near.hp);
		Assert.Equal(3, friend.hp);
		near.GetDamage(2);
		play.Do("wait 0.02");
		Assert.Null(enemy.targetEnemy);
		Assert.Equal(0.5f, enemy.lookAgainTime);
	}

	/// <summary>
	/// Treats vectors as equal when they are less than 0.5 apart. The constant hash keeps every
	/// pair of nearby vectors in one bucket, as a tolerance-based Equals needs.
	/// </summary>
	class VectorNear : System.Collections.Generic.IEqualityComparer<Vector3> {
		public bool Equals(Vector3 a, Vector3 b) {
			return (a - b).magnitude < 0.5f;
		}

		public int GetHashCode(Vector3 v) {
			return 0;
		}
	}
}
