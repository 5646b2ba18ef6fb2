// The example doing the engine's part: it loads the scene, runs the frames and hands on the player's
// typed commands as Unity's input and EventSystem would (see README for the commands).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Turns typed command lines into simulated key, scroll and pointer input. It delivers pointer
/// events to the game's handlers, runs frames and prints the world's state. The world is the one
/// built by Scene.Build, and hovered remembers the object under the pointer between commands.
/// </summary>
public class Game {
	public const float FRAME = 1 / 60f;
	public World world;
	/// <summary>
	/// Object under the pointer at the last Hover. Null when nothing was there. It lets the next
	/// Hover send an exit to the earlier handler.
	/// </summary>
	GameObject hovered;

	public Game(int seed = 1, bool editor = false) {
		UnityEngine.Random.InitState(seed);
		Application.isEditor = editor;
		// The world is assigned inside the build callback, so it is set before Engine.Load wakes
		// the scene's behaviours after build returns.
		Engine.Load(() => world = Scene.Build());
	}

	public bool quit { get { return Application.isQuitting; } }

	static string F(float f, string format = "F1") {
		return f.ToString(format, CultureInfo.InvariantCulture);
	}

	static float P(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static string YesNo(bool b) {
		return b ? "yes" : "no";
	}

	public void Frames(float seconds) {
		// The do-while always runs at least one frame, even for zero or negative seconds, and it
		// stops early on quit. The half-frame margin keeps rounding in the summed time from adding
		// a frame. For example, with time stepping by FRAME, a wait of 0.1 sets end at 0.1 -
		// 0.0083 past now: five frames (0.083) are short of it, and the sixth (0.1) ends the loop.
		float end = Time.unscaledTime + seconds - FRAME / 2;
		do {
			Engine.Frame(FRAME);
		} while (Time.unscaledTime < end && !quit);
	}

	/// <summary>Runs one command line and returns what it prints.</summary>
	public string Run(string line) {
		// Runs of spaces collapse, so extra blanks do nothing. An empty line or one starting with
		// # prints nothing.
		var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#")) {
			return "";
		}
		try {
			// N(i) parses the i-th argument after the command word. A missing one throws
			// IndexOutOfRangeException and a non-number throws FormatException; both end up in the
			// catch below.
			float N(int i) {
				return P(words[i + 1]);
			}
			int count = words.Length - 1;
			switch (words[0]) {
			case "wait":
				Frames(N(0));
				return "";
			case "key":
				// An unknown key name makes Enum.Parse throw ArgumentException, reported as a bad
				// command.
				var key = Enum.Parse<KeyCode>(words[1]);
				// The key is held one frame unless a hold time is given. One more frame after the
				// release lets the game see the key go up.
				float hold = count > 1 ? N(1) : FRAME;
				Input.SetKey(key, true);
				Frames(hold);
				Input.SetKey(key, false);
				Frames(FRAME);
				return "";
			case "scroll":
				Input.SetScroll(N(0));
				Frames(FRAME);
				return "";
			case "hover":
				Hover(N(0), N(1));
				Frames(FRAME);
				return "";
			case "click":
				// The optional third argument is cut to an int. For example, "click 1 2 2.7"
				// clicks twice.
				Click(N(0), N(1), count > 2 ? (int)N(2) : 1);
				return "";
			case "drag":
				// Coordinates must come in pairs, two points at least. "drag 0 0 5 5" has count 4
				// and passes; "drag 0 0 5" has count 3 and is rejected.
				if (count < 4 || count % 2 != 0) {
					throw new FormatException("drag takes two points or more");
				}
				Drag(words.Skip(1).Select(P).ToArray());
				return "";
			case "rightdrag":
				RightDrag(N(0), N(1), N(2), N(3));
				return "";
			case "button":
				var label = string.Join(" ", words.Skip(1));
				// An empty label gives null at once, since every label contains the empty string
				// and would otherwise match the first button found.
				var button = label == "" ? null : UnityEngine.Object.FindObjectsOfType<MissionWindowButton>().FirstOrDefault(b => Label(b).Contains(label));
				if (button == null) {
					throw new ArgumentException("no shown button " + label);
				}
				button.OnClick();
				Frames(3 * FRAME);
				return "";
			case "quit":
				// First throws InvalidOperationException when no StartMenuMission exists, which
				// the catch turns into a bad command.
				UnityEngine.Object.FindObjectsOfType<StartMenuMission>().First().EndGame();
				return "";
			case "touch":
			case "untouch":
				// Each point resolves to the smallest collider under it, and the contact is begun
				// or ended between those two.
				var a = Under(N(0), N(1));
				var b = Under(N(2), N(3));
				if (a == null || b == null) {
					throw new ArgumentException("nothing there");
				}
				if (words[0] == "touch") {
					Engine.Touch(a, b);
				} else {
					Engine.Untouch(a, b);
				}
				return "";
			case "print":
				return Print(words.Length > 1 && words[1] == "all");
			}
			throw new ArgumentException("unknown command");
		} catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException) {
			return "bad command: " + line.Trim() + " (" + e.Message + ")\n";
		}
	}

	static string Label(MissionWindowButton b) {
		var text = b.transform.Find("RightText");
		return text == null ? "" : text.GetComponent<Text>().text;
	}

	/// <summary>The smallest enabled collider of an active object whose bounds hold the point.</summary>
	public static Collider2D Under(float x, float y) {
		// OrderBy is stable, so colliders of equal area keep the order OverlapPointAll gave. With
		// no collider at the point the result is null.
		return Physics2D.OverlapPointAll(new Vector2(x, y)).OrderBy(c => c.bounds.size.x * c.bounds.size.y).FirstOrDefault();
	}

	static T Handler<T>(GameObject go) where T : class {
		// Walks from the object up through its parents and returns the first component of type T
		// found. A Behaviour counts only when enabled, while a component that is not a Behaviour
		// always counts. A null object gives null.
		for (var t = go == null ? null : go.transform; t != null; t = t.parent) {
			var handler = t.gameObject.GetComponents<T>().FirstOrDefault(h => !(h is Behaviour b) || b.enabled);
			if (handler != null) {
				return handler;
			}
		}
		return null;
	}

	/// <summary>Where the world point lies on the screen, with z 0 as in Unity's pointer.</summary>
	static Vector3 ScreenPoint(float x, float y) {
		return (Vector2)Camera.main.WorldToScreenPoint(new Vector3(x, y));
	}

	PointerEventData Point(float x, float y, PointerEventData.InputButton button = PointerEventData.InputButton.Left) {
		// Moves the mouse to the point's screen position and builds left-button event data by
		// default. Its raycast hit is the smallest collider's object there, or null.
		Input.mousePosition = ScreenPoint(x, y);
		var under = Under(x, y);
		return new PointerEventData { button = button, pointerCurrentRaycast = new RaycastResult { gameObject = under == null ? null : under.gameObject } };
	}

	/// <summary>
	/// A handler's exception is logged, not thrown, so one failing handler doesn't abort the rest
	/// of a command.
	/// </summary>
	static void Send(Action action) {
		try {
			action();
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	void Hover(float x, float y) {
		var data = Point(x, y);
		var now = data.pointerCurrentRaycast.gameObject;
		var before = Handler<IPointerEnterHandler>(hovered);
		var after = Handler<IPointerEnterHandler>(now);
		// Exit and enter are sent only when the enter handler changes. Moving between objects
		// served by the same handler sends nothing. The hovered check skips the exit when the
		// earlier object is no longer alive.
		if (before != after) {
			var exit = Handler<IPointerExitHandler>(hovered);
			if (exit != null && hovered) {
				Send(() => exit.OnPointerExit(data));
			}
			if (after != null) {
				Send(() => after.OnPointerEnter(data));
			}
		}
		hovered = now;
	}

	/// <summary>As Unity's EventSystem, one click event a click, counting 1, 2 and on.</summary>
	void Click(float x, float y, int count) {
		// Each click presses for a frame, releases, sends the click event and runs one more frame.
		// So "click x y 2" takes four frames, with clickCount 1 then 2.
		Hover(x, y);
		for (int i = 1; i <= count; i++) {
			Input.SetMouseButton(0, true);
			Frames(FRAME);
			Input.SetMouseButton(0, false);
			// The event data is rebuilt after the press frame, so the click goes to whatever lies
			// under the point after that frame.
			var data = Point(x, y);
			data.clickCount = i;
			var handler = Handler<IPointerClickHandler>(data.pointerCurrentRaycast.gameObject);
			if (handler != null) {
				Send(() => handler.OnPointerClick(data));
			}
			Frames(FRAME);
		}
	}

	/// <summary>
	/// The three handlers are picked once from the object under the first point, and they receive
	/// every later event even as the pointer moves. The first point is also in the loop, so "drag 0
	/// 0 5 5" sends OnDrag at (0,0) and at (5,5), then OnEndDrag with the (5,5) data.
	/// </summary>
	void Drag(float[] n) {
		Hover(n[0], n[1]);
		Input.SetMouseButton(0, true);
		var data = Point(n[0], n[1]);
		var target = data.pointerCurrentRaycast.gameObject;
		var begin = Handler<IBeginDragHandler>(target);
		var drag = Handler<IDragHandler>(target);
		var end = Handler<IEndDragHandler>(target);
		Frames(FRAME);
		if (begin != null) {
			Send(() => begin.OnBeginDrag(data));
		}
		for (int i = 0; i < n.Length; i += 2) {
			data = Point(n[i], n[i + 1]);
			if (drag != null) {
				Send(() => drag.OnDrag(data));
			}
			Frames(FRAME);
		}
		Input.SetMouseButton(0, false);
		if (end != null) {
			Send(() => end.OnEndDrag(data));
		}
		Hover(n[n.Length - 2], n[n.Length - 1]);
		Frames(FRAME);
	}

	/// <summary>
	/// No pointer events are sent here, only button 1 and the mouse position over three frames.
	/// Only code that polls Input sees it. Point is called for its side effect of moving the mouse
	/// to the start.
	/// </summary>
	void RightDrag(float x1, float y1, float x2, float y2) {
		Vector3 to = ScreenPoint(x2, y2);
		Point(x1, y1, PointerEventData.InputButton.Right);
		Input.SetMouseButton(1, true);
		Frames(FRAME);
		Input.mousePosition = to;
		Frames(FRAME);
		Input.SetMouseButton(1, false);
		Frames(FRAME);
	}

	/// <summary>The state, a line a thing.</summary>
	public string Print(bool all = false) {
		var s = new StringBuilder();
		s.AppendLine("time " + F(Time.time, "F2") + " scale " + F(Time.timeScale, "0.##") + " paused " + YesNo(world.isPaused) + " slow " + YesNo(world.inSlowTime));
		var mission = world.mission;
		if (mission != null) {
			s.AppendLine("mission " + world.missionNr + " " + mission.name + " started " + YesNo(mission.started) + " time " + F(mission.currentTime) + " best " + F(mission.bestTime));
		}
		foreach (var window in UnityEngine.Object.FindObjectsOfType<MissionWindow>()) {
			s.AppendLine("window " + window.name + ": " + string.Join(" ", window.GetComponentsInChildren<MissionWindowButton>().Select(Label)));
		}
		foreach (var counter in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(c => c is SoulCounter || c is PartyShipCounter)) {
			var texts = counter.GetComponentsInChildren<Text>();
			// Assumes at least two Text children: numbers first, then time, the order in which
			// Scene.Counter makes them. Newlines are escaped so each counter stays on one line.
			s.AppendLine("counter " + counter.name + ": " + texts[0].text.Replace("\n", "\\n") + " | " + texts[1].text.Replace("\n", "\\n"));
		}
		var cam = world.cameraControl.transform.position;
		s.AppendLine("camera " + F(cam.x) + " " + F(cam.y) + " zoom " + F(Camera.main.orthographicSize) + " sky " + F(world.skyCamera.cam.fieldOfView) + " menu " + YesNo(world.cameraControl.mainMenu.activeSelf));
		// The Unity bool check skips ships that have been destroyed but are still in the list.
		foreach (var ship in world.ships.Where(x => x)) {
			var source = ship.lifeSupportSource;
			s.AppendLine("ship \"" + ship.name + "\" fixed " + YesNo(ship.isFixed) + " control " + ship.controlState + " life " + source.lifeSupport + "/" + source.lifeSupportMax
				+ " gen " + source.lifeSupportGen + " pool \"" + source.name + "\" root \"" + ship.rootShip.name + "\" left " + F(ship.LifeSupportSecondsLeft(), "0")
				+ " souls " + Souls(ship.objects) + " targets " + ship.targetPositions.Count);
			foreach (var room in ship.rooms) {
				// Only connections holding an Airlock are listed, each by its key with open or
				// closed.
				var airlocks = room.connections.Where(c => c.Value is Airlock).Select(c => c.Key + ":" + (c.Value.isOpen ? "open" : "closed"));
				// The arrow shows its direction only when it exists and is active; otherwise None
				// is printed.
				var arrow = room.moveArrow && room.moveArrow.gameObject.activeSelf ? room.moveArrow.outgoingDirection : Direction.None;
				s.AppendLine("  room " + room.GetPos().x + " " + room.GetPos().y + " airlocks " + string.Join(" ", airlocks) + " locks " + string.Join(",", room.roomLocks.Keys)
					+ " arrow " + arrow + " souls " + Souls(room.objects));
			}
			if (all) {
				foreach (var alien in ship.objects.OfType<Alien>()) {
					s.AppendLine("  " + Alien(alien));
				}
			}
		}
		if (all) {
			// Aliens not on a ship are printed unindented, after the ships.
			foreach (var alien in world.souls.Where(a => a && a.ship == null)) {
				s.AppendLine(Alien(alien));
			}
		}
		// Only hints with enabled, non-empty text and a ship are printed.
		foreach (var hint in UnityEngine.Object.FindObjectsOfType<LifeSupportHint>().Where(h => h.text.enabled && h.text.text != "" && h.ship != null)) {
			s.AppendLine("hint \"" + hint.ship.name + "\" " + hint.text.text);
		}
		foreach (var pointer in UnityEngine.Object.FindObjectsOfType<ShipPointer>().Where(p => p.image.enabled && p.ship)) {
			s.AppendLine("pointer \"" + pointer.ship.name + "\"");
		}
		return s.ToString();
	}

	static string Souls(List<InteriorObject> objects) {
		var aliens = objects.OfType<Alien>().ToList();
		// Living over total, so two living aliens out of three prints "2/3".
		return aliens.Count(a => a.isAlive) + "/" + aliens.Count;
	}

	static string Alien(Alien alien) {
		var pos = alien.transform.position;
		var room = alien.room == null ? "none" : alien.room.GetPos().x + " " + alien.room.GetPos().y;
		return "alien " + F(pos.x) + " " + F(pos.y) + " hp " + alien.hp + " room " + room;
	}
}
