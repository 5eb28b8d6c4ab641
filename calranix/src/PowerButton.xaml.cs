/*
 * A button whose image follows a bindable state. StateProperty is a dependency property that the
 * constructor binds to State_ on the data context. Each change runs OnStateChanged, which copies
 * the new value into the CLR State_ property, and that setter swaps in the power-on, power-off or
 * neutral drawing. Writing State_ directly updates the image but not the dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace calranix
{
    /// <summary>
    /// Interaction logic for PowerButton.xaml
    /// </summary>
    public partial class PowerButton : Button
    {
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State_", //property name
            typeof(ButtonState), // property type
            typeof(PowerButton), // parent type
            new FrameworkPropertyMetadata(ButtonState.ON, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnStateChanged)), //metadata
            new ValidateValueCallback(ValidateButtonState)); //validation callback

        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = d as PowerButton;
            ctl.State_ = (ButtonState)e.NewValue;
        }

        public static bool ValidateButtonState(object value)
        {
            // Only IND, OFF and ON pass; any other value makes the assignment fail before
            // OnStateChanged runs.
            ButtonState state = (ButtonState)value;
            return state == ButtonState.IND ||
                    state == ButtonState.OFF ||
                    state == ButtonState.ON;
        }

        private ButtonState state_;
        public ButtonState State_
        {
            get
            {
                return state_;
            }
            set
            {
                state_ = value;

                switch( value )
                {
                    case ButtonState.ON:
                        btn_image_.Source = (DrawingImage)FindResource("PowerOn_OutlineDrawingImage");
                        break;
                    case ButtonState.OFF:
                        btn_image_.Source = (DrawingImage)FindResource("PowerOff_OutlineDrawingImage");
                        break;
                    default:
                        btn_image_.Source = (DrawingImage)FindResource("Power_OutlineDrawingImage");
                        break;
                }
            }
        }
        
        public PowerButton()
        {
            InitializeComponent();
            this.SetBinding(StateProperty, "State_");
        }
    }
}
