/*
 * Draws the drag preview for a clipboard item being pasted: a rectangle filled with the theme's
 * dragging brush, overlaid with the item's small view image. The constructor records once where
 * the thumb's first Image sits, relative to the thumb, and OnRender draws at that fixed rectangle.
 * Changing BackgroundBrush re-renders the adorner because its metadata sets AffectsRender.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels.ResultView;

namespace CALREFEN.UI.WPF.Views.ResultView
{
   public class PasteViewItemDragAdorner : Adorner
   {
      private readonly ResultViewEditorClipboardItemViewModel _model;
      private readonly Rect _rect;

      public static readonly DependencyProperty BackgroundBrushProperty =
           DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(PasteViewItemDragAdorner), new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender));
      public Brush BackgroundBrush { get { return (Brush)GetValue(BackgroundBrushProperty); } set { SetValue(BackgroundBrushProperty, value); } }


      public PasteViewItemDragAdorner(PasteViewItemThumb adornedElement)
         : base(adornedElement)
      {
         // Hit testing is off, so the preview does not take mouse input during the drag.
         IsHitTestVisible = false;
         _model = (ResultViewEditorClipboardItemViewModel)adornedElement.DataContext;

         // First throws if the thumb has no Image descendant. The size is read from the image's
         // current layout, and later resizes are not picked up.
         Image image = adornedElement.EnumerateDescendantsDepthFirst().OfType<Image>().First();
         Point imagePos = image.TranslatePoint(new Point(), adornedElement);
         _rect = new Rect(imagePos.X, imagePos.Y, image.ActualWidth, image.ActualHeight);

         SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.HighQuality);
         // The brush is bound to a theme lookup rather than set once.
         SetBinding(BackgroundBrushProperty, new WPF.Theming.ThemeLookupExtension("ViewItemDndDraggingBrush"));
      }

      protected override void OnRender(DrawingContext drawingContext)
      {
         drawingContext.DrawRectangle(BackgroundBrush, null, _rect);
         drawingContext.DrawImage(_model.SmallView, _rect);
      }
   }
}
