/*
 * Checks the Direction and CornerPos helpers and the grid conversions, where one cell is 5 world
 * units.
 */
using EnumExtension;
using UnityEngine;
using Xunit;

public class HelperTests {
	[Fact]
	public void DirectionsTurnAndFaceEachOther() {
		Assert.Equal(Direction.Left, Direction.Right.Opposite());
		Assert.Equal(Direction.Down, Direction.Up.Opposite());
		Assert.Equal(Direction.None, Direction.None.Opposite());
		// RotateBy counts quarter turns clockwise: -1 from Right is Up, and the default single
		// step from Up is Right.
		Assert.Equal(Direction.Up, Direction.Right.RotateBy(-1));
		Assert.Equal(Direction.Right, Direction.Up.RotateBy());
		// Steps wrap modulo four, so 5 steps from Down is one step, to Left.
		Assert.Equal(Direction.Left, Direction.Down.RotateBy(5));
		Assert.Equal(Direction.None, Direction.None.RotateBy(1));
		Assert.Equal(Direction.Up, EnumExtensions.Extensions.RotateBy(Direction.Right, -1));
		Assert.Equal(Direction.Left, EnumExtensions.Extensions.Opposite(Direction.Right));
	}

	[Fact]
	public void ClockwiseWrapsPastUp() {
		Assert.True(Direction.Down.IsClockwise(Direction.Right));
		Assert.True(Direction.Right.IsClockwise(Direction.Up));
		Assert.False(Direction.Right.IsClockwise(Direction.Down));
		Assert.False(Direction.Left.IsClockwise(Direction.Right));
	}

	[Fact]
	public void DirectionsGiveVectorsAndCornersGiveSides() {
		Assert.Equal(Vector2.up, Direction.Up.ToVector2());
		Assert.Equal(Vector2.zero, Direction.None.ToVector2());
		Assert.Equal(new Vector2(-5, 0), Direction.Left.ToOffset());
		Assert.Equal(Direction.Down, CornerPos.BottomLeft.LeftDirection());
		Assert.Equal(Direction.Left, CornerPos.BottomLeft.RightDirection());
		Assert.Equal(Direction.Up, CornerPos.TopLeft.RightDirection());
		Assert.Equal(Direction.Right, CornerPos.TopRight.RightDirection());
	}

	[Fact]
	public void GridConversionsRoundToCells() {
		// 7.4 / 5 = 1.48 rounds to cell 1 and -8 / 5 = -1.6 rounds to -2, giving (5,-10), with z
		// dropped to 0.
		Assert.Equal(new Vector3(5, -10, 0), World.WorldSnapToGrid(new Vector3(7.4f, -8, 3)));
		Assert.Equal(new Vector2(1, -2), World.WorldToGridNearest(new Vector3(7.4f, -8)));
		Assert.Equal(new Vector3(5, -10, 0), World.GridToWorld(new Vector2(1, -2)));
	}
}
