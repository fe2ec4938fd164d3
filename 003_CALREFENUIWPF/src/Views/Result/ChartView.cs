/*
 * Hosts a Telerik RadCartesianChart in a Grid and fills it from the Graphs collection of the
 * DataContext, which the constructor binds. Each new Graphs value clears the chart and adds one
 * scatter-line series per line graph, plotting its Points with its stroke colour and thickness.
 * Other graph kinds are skipped.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using GraphViewModel = CALREFEN.UI.WPF.ViewModels.Result.GraphViewModel;
using LineGraphViewModel = CALREFEN.UI.WPF.ViewModels.Result.LineGraphViewModel;
using PointViewModel = CALREFEN.UI.WPF.ViewModels.Result.PointViewModel;

namespace CALREFEN.UI.WPF.Views.Result {
    public class ChartView : System.Windows.Controls.Grid {
        private readonly RadCartesianChart _chart;

        public ChartView() {
            // Axes with no range extension end at the data limits instead of being padded.
            Children.Add(_chart = new RadCartesianChart() {
                HorizontalAxis = new LinearAxis(){ RangeExtendDirection = Telerik.Charting.NumericalAxisRangeExtendDirection.None },
                VerticalAxis = new LinearAxis(){ RangeExtendDirection = Telerik.Charting.NumericalAxisRangeExtendDirection.None },
            });
            
            // Binds the private Graphs property to the Graphs property of the inherited
            // DataContext; until that resolves, the chart has no series.
            SetBinding(GraphsProperty, "Graphs");
        }
        
        private static readonly DependencyProperty GraphsProperty = System.Windows.DependencyProperty.Register("Graphs",
            typeof(ObservableCollection<GraphViewModel>), typeof(CALREFEN.UI.WPF.Views.Result.ChartView),
            new FrameworkPropertyMetadata(GraphsPropertyChanged));
        
        /// <summary>
        /// Runs only when a new collection is assigned; items added to or removed from the same
        /// collection are not picked up, because no CollectionChanged handler is attached.
        /// </summary>
        private static void GraphsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var chart = ((CALREFEN.UI.WPF.Views.Result.ChartView)d)._chart;
            var graphs = (ObservableCollection<GraphViewModel>)e.NewValue;
            
            chart.Series.Clear();

            if (graphs != null) {
                foreach (var graph in graphs) {
                    if (graph is LineGraphViewModel lineGraph) {
                        // The series reads the live Points collection, so it follows point changes
                        // whenever that collection raises change notifications.
                        chart.Series.Add(new ScatterLineSeries() {
                            XValueBinding = new GenericDataPointBinding<PointViewModel, double>()
                                { ValueSelector = (x) => x.X },
                            YValueBinding = new GenericDataPointBinding<PointViewModel, double?>()
                                { ValueSelector = (x) => x.Y },
                            ItemsSource = lineGraph.Points,
                            Stroke = new SolidColorBrush(lineGraph.StrokeColor),
                            StrokeThickness = lineGraph.StrokeThickness
                        });
                    }
                }
            }
        }
    }
}
