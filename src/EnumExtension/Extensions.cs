/*
 * Extension methods that turn grid directions into unit vectors and offsets, map corners to sides,
 * and rotate and compare directions. RotateBy and IsClockwise treat directions as integers modulo
 * 4. The mapping methods return None or zero for anything unmatched.
 */
using EnumExtension;

namespace EnumExtension {
	public static class Extensions {
	    public static UnityEngine.Vector2 ToVector2(this Direction direction) {
	        if (direction == Direction.Up)
	            return UnityEngine.Vector2.up;
	
	        if (direction == Direction.Down)
	            return UnityEngine.Vector2.down;
	
	        if (direction == Direction.Left)
	            return UnityEngine.Vector2.left;
	
	        if (direction == Direction.Right)
	            return UnityEngine.Vector2.right;
	
	        return UnityEngine.Vector2.zero;
	    }
	
	    /// <summary>
	    /// BottomLeft gives Down here, and Left from RightDirection.
	    /// </summary>
	    public static Direction LeftDirection(this CornerPos cornerPos) {
	        if (cornerPos == CornerPos.BottomLeft)
	            return Direction.Down;
	
	        if (cornerPos == CornerPos.BottomRight)
	            return Direction.Right;
	
	        if (cornerPos == CornerPos.TopRight)
	            return Direction.Up;
	        
	        if (cornerPos == CornerPos.TopLeft)
	            return Direction.Left;
	
	        return Direction.None;
	    }
	
	    public static Direction RightDirection(this CornerPos cornerPos) {
	        if (cornerPos == CornerPos.BottomLeft)
	            return Direction.Left;
	
	        if (cornerPos == CornerPos.BottomRight)
	            return Direction.Down;
	
	        if (cornerPos == CornerPos.TopRight)
	            return Direction.Right;
	        
	        if (cornerPos == CornerPos.TopLeft)
	            return Direction.Up;
	
	        return Direction.None;
	    }
	
		public static Direction Opposite(this Direction direction) {
	        if (direction == Direction.Up)
	            return Direction.Down;
	
	        if (direction == Direction.Down)
	            return Direction.Up;
	
	        if (direction == Direction.Left)
	            return Direction.Right;
	
	        if (direction == Direction.Right)
	            return Direction.Left;
	
	        return Direction.None;
		}

	    public static Direction RotateBy(this Direction direction, int rotateBy = 1) {
	        if (direction == Direction.None)
	            return Direction.None;

	        // The rotation's remainder plus 4 keeps the sum non-negative for any rotation; for
	        // example, value 0 rotated by -1 gives 3.
	        return (Direction)(((int)direction + rotateBy % 4 + 4) % 4);
	    }

	    public static bool IsClockwise(this Direction direction, Direction otherDirection) {
	        // A difference of exactly 1, or one below -2, counts as clockwise. Values 1 and 0 give
	        // 1; values 0 and 3 give -3, which wraps around.
	        int difference = (int)direction - (int)otherDirection;

	        return (difference > 0 && difference < 2) || difference < -2;
	    }

	    public static UnityEngine.Vector2 ToOffset(this Direction direction) {
	        // One grid cell per step, so Left gives (-5, 0).
	        return direction.ToVector2() * World.GRIDSIZE;
	    }
	}
}
