/*
 * Shows the interlock state as a lock or unlock icon: setting State_ stores the value and picks a
 * drawing resource by key, and reading it returns the stored value; the image stays empty until
 * State_ is first set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
namespace calranix
{
	/// <summary>
	/// Interaction logic for InterlockIndicator.xaml
	/// indicates the state of the interlock
	/// </summary>
	public partial class InterlockIndicator : UserControl
	{
		public Interlock State_
		{
			get
			{
				return this.state_;
			}
			set
			{
				this.state_ = value;
				switch (value)
				{
				case Interlock.LOCKED:
					this.icon_image_.Source = (base.FindResource("Lock_DrawingImage") as System.Windows.Media.DrawingImage);
					break;
				case Interlock.UNLOCKED:
					this.icon_image_.Source = (base.FindResource("Unlock_DrawingImage") as System.Windows.Media.DrawingImage);
					break;
				// Any other Interlock value shows the locked icon.
				default:
					this.icon_image_.Source = (base.FindResource("Lock_DrawingImage") as System.Windows.Media.DrawingImage);
					break;
				}
			}
		}

		public InterlockIndicator()
		{
			this.InitializeComponent();
		}

		private Interlock state_;
	}
}
