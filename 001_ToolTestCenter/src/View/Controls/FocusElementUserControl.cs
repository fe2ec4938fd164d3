using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Tool.TestCenter.View.Controls
{
    /// <summary>
    /// A usercontrol with the ability to trigger a keyboard focus to a control inside of it.
    /// NOTE: FocusElementName and TriggerFocus properties need to be set in the xaml of your user control
    /// e.g. FocusElementName="focusPasswordId", TriggerFocus="{Binding Path=Step2LoginData.Focus}" 
    /// </summary>
    public class FocusElementUserControl : UserControl
    {
        /// <summary>
        /// Copy of FocusElementName kept by the change callback; it stays empty until the property
        /// is set.
        /// </summary>
        private string _focusElementName;

        /// <summary>
        /// Constructor
        /// </summary>
        public FocusElementUserControl()
        {
            this._focusElementName = string.Empty;
            // Focus is applied once on load as well, so the field gets focus even if TriggerFocus
            // never changes.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetKeyboardFocus2Element();
        }

        /// <summary>
        /// Casts without a null check, so the callback assumes it is only ever registered on this
        /// type.
        /// </summary>
        private static void FocusElementNameChanged(DependencyObject aD, DependencyPropertyChangedEventArgs eD)
        {
            (aD as FocusElementUserControl)._focusElementName = (string)eD.NewValue;
        }

        /// <summary>
        /// The name of the Xaml control.
        /// </summary>
        public string FocusElementName
        {
            get => (string)GetValue(FocusElementNameProperty);

            set => SetValue(FocusElementNameProperty, value);
        }

        /// <summary>
        /// Element name change is registered.
        /// </summary>
        public static readonly DependencyProperty FocusElementNameProperty =
            DependencyProperty.Register("FocusElementName", typeof(string),
                typeof(FocusElementUserControl),
                new PropertyMetadata(FocusElementNameChanged));

        /// <summary>
        /// Runs on any change of TriggerFocus, true to false as well, so toggling the bound value
        /// refocuses each time.
        /// </summary>
        private static void FocusTriggered(DependencyObject aD, DependencyPropertyChangedEventArgs eD)
        {
            (aD as FocusElementUserControl)?.SetKeyboardFocus2Element();
        }

        /// <summary>
        /// The name is looked up in the name scope of the control's content first, then in the
        /// control template.
        /// </summary>
        private void SetKeyboardFocus2Element()
        {
            // Nothing happens if the name is empty or unknown, or if the element is not a Control.
            if ((FindName(_focusElementName) ?? Template?.FindName(_focusElementName, this)) is Control c)
            {
                Keyboard.Focus(c);
            }
        }

        /// <summary>
        /// Boolean to tip off keyboard focus activation.
        /// </summary>
        public bool TriggerFocus
        {
            get => (bool)GetValue(TriggerFocusProperty);

            set => SetValue(TriggerFocusProperty, value);
        }

        /// <summary>
        /// Boolean to for keyboard focus is registered.
        /// </summary>
        public static readonly DependencyProperty TriggerFocusProperty =
            DependencyProperty.Register("TriggerFocus", typeof(bool),
                typeof(FocusElementUserControl),
                new PropertyMetadata(FocusTriggered));
    }


    /// <summary>
    /// Can be used with EventTrigger. Sets the keyboard focus on an eventTrigger.
    /// </summary>
    public class SetFocusTrigger : TargetedTriggerAction<Control>
    {
        /// <summary>
        /// Can be invokded by eventTrigger
        /// </summary>
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter)
        {
            // Order of preference: the explicit target, then the element the trigger is attached
            // to, then the event source.
            var targetOrAssociatedObjectOrEventsource =
                Target
                ?? AssociatedObject as UIElement
                ?? (parameter as RoutedEventArgs)?.Source as UIElement;

            if (targetOrAssociatedObjectOrEventsource == null)
            {
                return;
            }
            // Assigned after the null check, so the value here is never null.
            UIElement? element = targetOrAssociatedObjectOrEventsource;
            element.Focus();
        }
    }
}
