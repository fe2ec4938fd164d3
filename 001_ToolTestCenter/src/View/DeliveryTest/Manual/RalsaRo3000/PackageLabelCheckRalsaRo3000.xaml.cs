using Tool.TestCenter.View.Controls;

namespace Tool.TestCenter.View.DeliveryTest.Manual.RalsaRo3000
{
    /// <summary>
    /// Interaction logic for PackageLabelCheckRalsaRo3000.xaml
    /// </summary>
    public partial class PackageLabelCheckRalsaRo3000
    {
        /// <summary>
        /// The base class comes from the XAML partial; the RalsaRo3000 namespace must match the
        /// XAML x:Class.
        /// </summary>
        public PackageLabelCheckRalsaRo3000()
        {
            InitializeComponent();
        }
    }
}
