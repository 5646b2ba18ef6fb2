using UnityEngine;


/// <summary>
/// Cardinal directions.
/// </summary>
public enum Direction {
	Right,
	Down,
	Left,
	Up,
	/// <summary>
	/// None is last, so it stays outside 0..3 and the modulo in RotateBy never produces it.
	/// </summary>
	None
}

public static class EnumExtensions {
	public class Extensions {
		/// <summary>
		/// Opposite the specified dir.
		/// </summary>
		/// <returns>The opposite.</returns>
		/// <param name="dir">Direction</param>
		public static Direction Opposite(Direction dir) {
			switch (dir) {
			case Direction.Up:
				return Direction.Down;
			case Direction.Down:
				return Direction.Up;
			case Direction.Left:
				return Direction.Right;
			case Direction.Right:
				return Direction.Left;
			default:
				return Direction.None;
			}
		}
		
		/// <summary>
		/// Rotates the direction in quarters.
		/// </summary>
		/// <returns>The to the rotated direction</returns>
		/// <param name="dir">Direction</param>
		/// <param name="times">Number of quarter rotations. Allow negative for counter clockwise.</param>
		public static Direction RotateBy(Direction dir, int times) {
			if (dir == Direction.None) {
				return Direction.None;
			}
			// negative is not compatible with c# remainder operator, so: times % 4 + 4	
			return (Direction)(((int)dir + 4 + times % 4) % 4);
		}
	}
}

/// <summary>
/// Corner position in rooms. Use byte index for corner array in room.
/// </summary>
public enum CornerPos {
	/// <summary>
	/// The values are array indices in clockwise order.
	/// </summary>
	TopLeft,
	TopRight,
	BottomRight,
	BottomLeft
}

/// <summary>
/// Result from a window, parameterizing missions.
/// </summary>
public enum MissionWindowResult {
	Nothing,
	StartMission,
	SkipMission,
	NextMission,
	RetryMission
}
