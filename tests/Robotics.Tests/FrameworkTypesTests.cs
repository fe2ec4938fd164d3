/*
 * Checks geometry helpers, integer rectangle containment and a ring-buffer deque by comparing
 * fixed inputs against hand-worked results.
 */
using System;
using System.Linq;
using CALREFEN.Collections;
using CALREFEN.FrameworkTypes;
using CALREFEN.Toolkit.Extensions;
using CALREFEN.Toolkit.Model;
using Xunit;

namespace Robotics.Tests
{
	public class FrameworkTypesTests
	{
		[Fact]
		public void Compute_BoundsAndNearestPointsFollowTheGeometry()
		{
			// The x values run from 1 to 4 and the y values from -1 to 5, so the rectangle is at
			// (1, -1) with width 3 and height 6.
			Assert.Equal(new Rect(1, -1, 3, 6), Compute.Bounds(new[] { new Point(1, 2), new Point(4, -1), new Point(3, 5) }));
			Assert.True(Compute.Bounds(Enumerable.Empty<Point>()).IsEmpty);
			// The first segment is 3 away at (2, 0) and the second is 2 away at (4, 3), so the
			// nearer one wins.
			Assert.Equal(new Point(4, 3), Compute.NearestPointOnPolyline(new Point(2, 3), new[] { new Point(0, 0), new Point(4, 0), new Point(4, 4) }));
			var crossing = Compute.LineIntersection(new Point(0, 0), new Vector(1, 1), new Point(0, 2), new Vector(1, -1)).Value;
			Assert.Equal(1.0, crossing.X, 9);
			Assert.Equal(1.0, crossing.Y, 9);
			// Both directions are horizontal, so the lines are parallel and give null.
			Assert.Null(Compute.LineIntersection(new Point(0, 0), new Vector(1, 0), new Point(0, 1), new Vector(2, 0)));
		}

		[Fact]
		public void Int32RectContains_EdgesInclusiveAndEmptyHoldsNothing()
		{
			var cells = new Int32Rect(0, 0, 4, 3);
			Assert.True(cells.Contains(new Int32Rect(1, 1, 3, 2)));
			// 1 + 4 = 5 runs past the width of 4.
			Assert.False(cells.Contains(new Int32Rect(1, 1, 4, 2)));
			Assert.True(cells.Contains(new Point(4, 3)));
			Assert.False(default(Int32Rect).Contains(new Point(0, 0)));
		}

		[Fact]
		public void Deque_KeepsOrderAcrossTheRingEnd()
		{
			var deque = new Deque<int>(4);
			deque.AddToBack(1);
			deque.AddToBack(2);
			deque.AddToBack(3);
			Assert.Equal(1, deque.RemoveFromFront());
			deque.AddToBack(4);
			deque.AddToBack(5);
			deque.AddToFront(0);
			// Here [0,2,3,4,5] becomes [0,2,9,3,4,5].
			deque.Insert(2, 9);
			deque.InsertRange(1, new[] { 7, 8 });
			Assert.Equal(new[] { 0, 7, 8, 2, 9, 3, 4, 5 }, deque);
			deque.RemoveAt(1);
			// After the first removal, index 5 holds 4.
			deque.RemoveAt(5);
			Assert.Equal(new[] { 0, 8, 2, 9, 3, 5 }, deque);
			Assert.Equal(5, deque.RemoveFromBack());
			Assert.Equal(9, deque[3]);
			// Five items remain, so a capacity of 2 is too small.
			Assert.Throws<ArgumentOutOfRangeException>(() => deque.Capacity = 2);
		}
	}
}
