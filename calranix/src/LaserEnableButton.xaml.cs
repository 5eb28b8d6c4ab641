/*
 * A button that shows the laser state through its image. Setting State_ stores the value and picks
 * the green drawing for ON, the red one for OFF, and the plain outline for any other state. The
 * drawings are looked up by key with FindResource, which throws if a key cannot be found.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace calranix
{
    /// <summary>
    /// Interaction logic for LaserEnableButton.xaml
    /// </summary>
    public partial class LaserEnableButton : Button
    {
       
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

                switch (value)
                {
                    case ButtonState.ON:
                        btn_image_.Source = (DrawingImage)FindResource("Laser_Light_OutlineDrawingImage_Green");
                        break;
                    case ButtonState.OFF:
                        btn_image_.Source = (DrawingImage)FindResource("Laser_Light_OutlineDrawingImage_Red");
                        break;
                    default:
                        btn_image_.Source = (DrawingImage)FindResource("Laser_Light_OutlineDrawingImage");
                        break;
                }
            }
        }

        public LaserEnableButton()
        {
            InitializeComponent();
        }
    }
}
