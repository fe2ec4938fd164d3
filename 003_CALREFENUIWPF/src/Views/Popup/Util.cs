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
			if (popupSize.IsEmpty || container == null)
				return new Point();
			Rect rect1 = new Rect(new Point(containerPadding.Left, containerPadding.Top),
				new Point(container.ActualWidth - containerPadding.Right,
					container.ActualHeight - containerPadding.Bottom));
			if (rect1.IsEmpty)
				return new Point();
			// Without an anchor, the padded container area acts as the anchor, so anchor-relative
			// modes fall back to positions inside the container.
			Rect rect2 = anchor != null
				? new Rect(anchor.TranslatePoint(new Point(), container) -
				           new Vector(anchorMargin.Left, anchorMargin.Top),
					anchor.TranslatePoint(new Point(anchor.ActualWidth, anchor.ActualHeight), container) +
					new Vector(anchorMargin.Right, anchorMargin.Bottom))
				: rect1;
			double x;
			switch (horizontalPosition)
			{
				case PopupPosition.Mouse:
					x = openPos.X;
					break;
				case PopupPosition.Center:
					x = (rect2.Left + rect2.Right) / 2.0 - popupSize.Width / 2.0;
					break;
				// Aligns the left edges, but moves the popup left when it would overflow the right
				// side. Container left wins if the popup is wider than the container: left 0,
				// right 500, width 600 gives 0.
				case PopupPosition.MinMin:
					x = Math.Max(rect1.Left, Math.Min(rect2.Left, rect1.Right - popupSize.Width));
					break;
				case PopupPosition.MaxMax:
					x = Math.Min(Math.Max(rect2.Right - popupSize.Width, rect1.Left), rect1.Right - popupSize.Width);
					break;
				// Uses left alignment when the popup then ends at or before the anchor's right
				// edge, and right alignment otherwise.
				case PopupPosition.MinMinOrMaxMax:
					x = Math.Max(rect1.Left, Math.Min(rect2.Left, rect1.Right - popupSize.Width)) + popupSize.Width <=
					    rect2.Right
						? Math.Max(rect1.Left, Math.Min(rect2.Left, rect1.Right - popupSize.Width))
						: Math.Min(Math.Max(rect2.Right - popupSize.Width, rect1.Left), rect1.Right - popupSize.Width);
					break;
				case PopupPosition.Min:
					x = Math.Max(rect1.Left, rect2.Left - popupSize.Width);
					break;
				case PopupPosition.Max:
					x = Math.Min(rect2.Right, rect1.Right - popupSize.Width);
					break;
				// Places the popup right of the anchor when it fits there, otherwise left of it.
				// If it fits on neither side, it sits against the container's right edge.
				case PopupPosition.MaxOrMin:
					x = rect2.Right + popupSize.Width <= rect1.Right
						? rect2.Right
						: rect2.Left >= rect1.Left + popupSize.Width
							? rect2.Left - popupSize.Width
							: rect1.Right - popupSize.Width;
					break;
				case PopupPosition.MinOrMax:
					x = rect2.Left >= rect1.Left + popupSize.Width
						? rect2.Left - popupSize.Width
						: rect2.Right + popupSize.Width <= rect1.Right
							? rect2.Right
							: rect1.Left;
					break;
				// Opens on whichever side of the anchor has more free space, clamped into the
				// container. On a tie it goes right.
				case PopupPosition.MinOrMaxBest:
					x = rect2.Left - rect1.Left > rect1.Right - rect2.Right
						? Math.Max(rect1.Left, rect2.Left - popupSize.Width)
						: Math.Min(rect2.Right, rect1.Right - popupSize.Width);
					break;
				case PopupPosition.ContainerCenter:
					x = (rect1.Left + rect1.Right) / 2.0 - popupSize.Width / 2.0;
					break;
				case PopupPosition.ContainerMin:
					x = rect1.Left;
					break;
				case PopupPosition.ContainerMax:
					x = rect1.Right - popupSize.Width;
					break;
				case PopupPosition.ContainerMaxOrMin:
					x = rect2.Right + popupSize.Width <= rect1.Right
						? rect1.Right - popupSize.Width
						: rect2.Left >= rect1.Left + popupSize.Width
							? rect1.Left
							: rect1.Right - popupSize.Width;
					break;
				case PopupPosition.ContainerMinOrMax:
					x = rect2.Left >= rect1.Left + popupSize.Width
						? rect1.Left
						: rect2.Right + popupSize.Width <= rect1.Right
							? rect1.Right - popupSize.Width
							: rect1.Left;
					break;
				// Sets the leftover space 38.2 : 61.8. With width 1000 and popup 200 the gap is
				// 800, so x = left + 305.6.
				case PopupPosition.ContainerMinGolden:
					x = rect1.Left + 0.382 * (rect1.Width - popupSize.Width);
					break;
				case PopupPosition.ContainerMaxGolden:
					x = rect1.Left + 0.618 * (rect1.Width - popupSize.Width);
					break;
				// Any mode not listed throws, for example Mouse clamps nothing and any new enum
				// value must be added here.
				default:
					throw new ArgumentOutOfRangeException(nameof(horizontalPosition));
			}

			// The vertical switch has no MinMinOrMaxMax case, so that mode throws for
			// verticalPosition.
			double y;
			switch (verticalPosition)
			{
				case PopupPosition.Mouse:
					y = openPos.Y;
					break;
				case PopupPosition.Center:
					y = (rect2.Top + rect2.Bottom) / 2.0 - popupSize.Height / 2.0;
					break;
				case PopupPosition.MinMin:
					y = Math.Max(rect1.Top, Math.Min(rect2.Top, rect1.Bottom - popupSize.Height));
					break;
				case PopupPosition.MaxMax:
					y = Math.Min(Math.Max(rect2.Bottom - popupSize.Height, rect1.Top), rect1.Bottom - popupSize.Height);
					break;
				case PopupPosition.Min:
					y = Math.Max(rect1.Top, rect2.Top - popupSize.Height);
					break;
				case PopupPosition.Max:
					y = Math.Min(rect2.Bottom, rect1.Bottom - popupSize.Height);
					break;
				case PopupPosition.MaxOrMin:
					y = rect2.Bottom + popupSize.Height <= rect1.Bottom
						? rect2.Bottom
						: rect2.Top >= rect1.Top + popupSize.Height
							? rect2.Top - popupSize.Height
							: rect1.Bottom - popupSize.Height;
					break;
				case PopupPosition.MinOrMax:
					y = rect2.Top >= rect1.Top + popupSize.Height
						? rect2.Top - popupSize.Height
						: rect2.Bottom + popupSize.Height <= rect1.Bottom
							? rect2.Bottom
							: rect1.Top;
					break;
				case PopupPosition.MinOrMaxBest:
					y = rect2.Top - rect1.Top > rect1.Bottom - rect2.Bottom
						? Math.Max(rect1.Top, rect2.Top - popupSize.Height)
						: Math.Min(rect2.Bottom, rect1.Bottom - popupSize.Height);
					break;
				case PopupPosition.ContainerCenter:
					y = (rect1.Top + rect1.Bottom) / 2.0 - popupSize.Height / 2.0;
					break;
				case PopupPosition.ContainerMin:
					y = rect1.Top;
					break;
				case PopupPosition.ContainerMax:
					y = rect1.Bottom - popupSize.Height;
					break;
				case PopupPosition.ContainerMaxOrMin:
					y = rect2.Bottom + popupSize.Height <= rect1.Bottom
						? rect1.Bottom - popupSize.Height
						: rect2.Top >= rect1.Top + popupSize.Height
							? rect1.Top
							: rect1.Bottom - popupSize.Height;
					break;
				case PopupPosition.ContainerMinOrMax:
					y = rect2.Top >= rect1.Top + popupSize.Height
						? rect1.Top
						: rect2.Bottom + popupSize.Height <= rect1.Bottom
							? rect1.Bottom - popupSize.Height
							: rect1.Top;
					break;
				case PopupPosition.ContainerMinGolden:
					y = rect1.Top + 0.382 * (rect1.Height - popupSize.Height);
					break;
				case PopupPosition.ContainerMaxGolden:
					y = rect1.Top + 0.618 * (rect1.Height - popupSize.Height);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(verticalPosition));
			}

			return new Point(x, y);
		}
	}
}
