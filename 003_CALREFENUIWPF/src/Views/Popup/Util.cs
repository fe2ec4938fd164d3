/*
 * Computes the top-left point at which a popup of a given size is placed inside a container,
 * either relative to an anchor element or at a mouse position. The usable area is the container's
 * actual size minus padding, and the anchor's bounds are translated into container coordinates and
 * widened by a margin; with no anchor, the padded container stands in for it. Each axis is
 * resolved on its own by a PopupPosition mode, where Min means the left or top side and Max the
 * right or bottom side. Size.Empty, a null container or an empty area yields (0,0).
 */
using System;
using System.Windows;

namespace CALREFEN.UI.WPF.Views.Popup
{
	using Math = System.Math;

	public abstract class Util
	{
		public static Point ComputePopupPosition(Size popupSize, FrameworkElement? container, Thickness containerPadding,
			FrameworkElement? anchor, Thickness anchorMargin, Point openPos,
			PopupPosition horizontalPosition, PopupPosition verticalPosition)
		{
			// Size.IsEmpty is true only for Size.Empty, so a 0x0 popup is still positioned.
			if (popupSize.IsEmpty || container == null)
				return new Point();
			// Example: a container 500 wide with padding 10 on each side gives Left 10 and Right
			// 490; Rect(Point, Point) orders the two corners itself.
			Rect containerRect = new Rect(new Point(containerPadding.Left, containerPadding.Top),
				new Point(container.ActualWidth - containerPadding.Right,
					container.ActualHeight - containerPadding.Bottom));
			if (containerRect.IsEmpty)
				return new Point();
			// Example: an anchor at (100,50), 80x20, with margin 4 on every side becomes (96,46)
			// to (184,74).
			Rect anchorRect = anchor != null
				? new Rect(anchor.TranslatePoint(new Point(), container) -
				           new Vector(anchorMargin.Left, anchorMargin.Top),
					anchor.TranslatePoint(new Point(anchor.ActualWidth, anchor.ActualHeight), container) +
					new Vector(anchorMargin.Right, anchorMargin.Bottom))
				: containerRect;
			double x;
			switch (horizontalPosition)
			{
				case PopupPosition.Mouse:
					// The opening point is used as is, with no clamping to the area.
					x = openPos.X;
					break;
				case PopupPosition.Center:
					// Centered on the anchor and not clamped, so the popup can extend past the
					// area.
					x = (anchorRect.Left + anchorRect.Right) / 2.0 - popupSize.Width / 2.0;
					break;
				case PopupPosition.MinMin:
					// Left edges are aligned, the popup is shifted left to fit at the right, and
					// then it is clamped to the left bound, which wins if the popup is wider than
					// the area. Example: area 10..490, width 200 and anchor Left 400 give Min(400,
					// 290) = 290.
					x = Math.Max(containerRect.Left, Math.Min(anchorRect.Left, containerRect.Right - popupSize.Width));
					break;
				case PopupPosition.MaxMax:
					// Right edges are aligned and clamped in the other order, so the right bound
					// wins when the popup is too wide.
					x = Math.Min(Math.Max(anchorRect.Right - popupSize.Width, containerRect.Left), containerRect.Right - popupSize.Width);
					break;
				case PopupPosition.MinMinOrMaxMax:
					// Takes the MinMin result if the popup then ends at or before the anchor's
					// right edge, otherwise the MaxMax result. Example: anchor 96..184 and width
					// 200 give MinMin 96, and 296 > 184, so MaxMax gives Min(Max(-16, 10), 290) =
					// 10.
					x = Math.Max(containerRect.Left, Math.Min(anchorRect.Left, containerRect.Right - popupSize.Width)) + popupSize.Width <=
					    anchorRect.Right
						? Math.Max(containerRect.Left, Math.Min(anchorRect.Left, containerRect.Right - popupSize.Width))
						: Math.Min(Math.Max(anchorRect.Right - popupSize.Width, containerRect.Left), containerRect.Right - popupSize.Width);
					break;
				case PopupPosition.Min:
					// Min sits fully left of the anchor and is clamped only on the left, while Max
					// below sits fully right and is clamped only on the right.
					x = Math.Max(containerRect.Left, anchorRect.Left - popupSize.Width);
					break;
				case PopupPosition.Max:
					x = Math.Min(anchorRect.Right, containerRect.Right - popupSize.Width);
					break;
				case PopupPosition.MaxOrMin:
					// Right of the anchor if it fits there, else left of it if that fits, else
					// flush with the area's right edge.
					x = anchorRect.Right + popupSize.Width <= containerRect.Right
						? anchorRect.Right
						: anchorRect.Left >= containerRect.Left + popupSize.Width
							? anchorRect.Left - popupSize.Width
							: containerRect.Right - popupSize.Width;
					break;
				case PopupPosition.MinOrMax:
					// Mirror of MaxOrMin: left first, then right, falling back to the area's left
					// edge.
					x = anchorRect.Left >= containerRect.Left + popupSize.Width
						? anchorRect.Left - popupSize.Width
						: anchorRect.Right + popupSize.Width <= containerRect.Right
							? anchorRect.Right
							: containerRect.Left;
					break;
				case PopupPosition.MinOrMaxBest:
					// Opens toward the side with more room beside the anchor; equal room picks the
					// right side.
					x = anchorRect.Left - containerRect.Left > containerRect.Right - anchorRect.Right
						? Math.Max(containerRect.Left, anchorRect.Left - popupSize.Width)
						: Math.Min(anchorRect.Right, containerRect.Right - popupSize.Width);
					break;
				case PopupPosition.ContainerCenter:
					x = (containerRect.Left + containerRect.Right) / 2.0 - popupSize.Width / 2.0;
					break;
				case PopupPosition.ContainerMin:
					x = containerRect.Left;
					break;
				case PopupPosition.ContainerMax:
					x = containerRect.Right - popupSize.Width;
					break;
				case PopupPosition.ContainerMaxOrMin:
					// The container variants test the same room beside the anchor but snap to an
					// area edge instead of to the anchor.
					x = anchorRect.Right + popupSize.Width <= containerRect.Right
						? containerRect.Right - popupSize.Width
						: anchorRect.Left >= containerRect.Left + popupSize.Width
							? containerRect.Left
							: containerRect.Right - popupSize.Width;
					break;
				case PopupPosition.ContainerMinOrMax:
					x = anchorRect.Left >= containerRect.Left + popupSize.Width
						? containerRect.Left
						: anchorRect.Right + popupSize.Width <= containerRect.Right
							? containerRect.Right - popupSize.Width
							: containerRect.Left;
					break;
				case PopupPosition.ContainerMinGolden:
					// Places the popup at 0.382 of the free width. Example: an area 480 wide and a
					// popup 200 wide leave 280, so x = 10 + 0.382 × 280 = 116.96.
					x = containerRect.Left + 0.382 * (containerRect.Width - popupSize.Width);
					break;
				case PopupPosition.ContainerMaxGolden:
					x = containerRect.Left + 0.618 * (containerRect.Width - popupSize.Width);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(horizontalPosition));
			}

			double y;
			// Vertical modes mirror the horizontal ones, using Top, Bottom and Height.
			switch (verticalPosition)
			{
				case PopupPosition.Mouse:
					y = openPos.Y;
					break;
				case PopupPosition.Center:
					y = (anchorRect.Top + anchorRect.Bottom) / 2.0 - popupSize.Height / 2.0;
					break;
				case PopupPosition.MinMin:
					y = Math.Max(containerRect.Top, Math.Min(anchorRect.Top, containerRect.Bottom - popupSize.Height));
					break;
				case PopupPosition.MaxMax:
					y = Math.Min(Math.Max(anchorRect.Bottom - popupSize.Height, containerRect.Top), containerRect.Bottom - popupSize.Height);
					break;
				case PopupPosition.Min:
					y = Math.Max(containerRect.Top, anchorRect.Top - popupSize.Height);
					break;
				case PopupPosition.Max:
					y = Math.Min(anchorRect.Bottom, containerRect.Bottom - popupSize.Height);
					break;
				case PopupPosition.MaxOrMin:
					y = anchorRect.Bottom + popupSize.Height <= containerRect.Bottom
						? anchorRect.Bottom
						: anchorRect.Top >= containerRect.Top + popupSize.Height
							? anchorRect.Top - popupSize.Height
							: containerRect.Bottom - popupSize.Height;
					break;
				case PopupPosition.MinOrMax:
					y = anchorRect.Top >= containerRect.Top + popupSize.Height
						? anchorRect.Top - popupSize.Height
						: anchorRect.Bottom + popupSize.Height <= containerRect.Bottom
							? anchorRect.Bottom
							: containerRect.Top;
					break;
				case PopupPosition.MinOrMaxBest:
					y = anchorRect.Top - containerRect.Top > containerRect.Bottom - anchorRect.Bottom
						? Math.Max(containerRect.Top, anchorRect.Top - popupSize.Height)
						: Math.Min(anchorRect.Bottom, containerRect.Bottom - popupSize.Height);
					break;
				case PopupPosition.ContainerCenter:
					y = (containerRect.Top + containerRect.Bottom) / 2.0 - popupSize.Height / 2.0;
					break;
				case PopupPosition.ContainerMin:
					y = containerRect.Top;
					break;
				case PopupPosition.ContainerMax:
					y = containerRect.Bottom - popupSize.Height;
					break;
				case PopupPosition.ContainerMaxOrMin:
					y = anchorRect.Bottom + popupSize.Height <= containerRect.Bottom
						? containerRect.Bottom - popupSize.Height
						: anchorRect.Top >= containerRect.Top + popupSize.Height
							? containerRect.Top
							: containerRect.Bottom - popupSize.Height;
					break;
				case PopupPosition.ContainerMinOrMax:
					y = anchorRect.Top >= containerRect.Top + popupSize.Height
						? containerRect.Top
						: anchorRect.Bottom + popupSize.Height <= containerRect.Bottom
							? containerRect.Bottom - popupSize.Height
							: containerRect.Top;
					break;
				case PopupPosition.ContainerMinGolden:
					y = containerRect.Top + 0.382 * (containerRect.Height - popupSize.Height);
					break;
				case PopupPosition.ContainerMaxGolden:
					y = containerRect.Top + 0.618 * (containerRect.Height - popupSize.Height);
					break;
				// This switch has no MinMinOrMaxMax case, so that mode and any other unlisted
				// value throw here.
				default:
					throw new ArgumentOutOfRangeException(nameof(verticalPosition));
			}

			// The point is relative to the container, in the same coordinates as the anchor
			// rectangle.
			return new Point(x, y);
		}
	}
}
