/*
 * Shows connection state as an icon: setting Connected_ stores the flag and swaps the image
 * between two drawing resources looked up by key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
namespace calranix
{
	/// <summary>
	/// Interaction logic for ConnectionIndicator.xaml
	/// indicates if the device is connected
	/// </summary>
	public partial class ConnectionIndicator : UserControl
	{
		public bool Connected_
		{
			get
			{
				return this.state_;
			}
			set
			{
				this.state_ = value;
				if (value)
				{
					this.icon_image_.Source = (base.FindResource("Link_OutlineDrawingImage") as System.Windows.Media.DrawingImage);
				}
				else
				{
					this.icon_image_.Source = (base.FindResource("Link_Broken_OutlineDrawingImage") as System.Windows.Media.DrawingImage);
				}
			}
		}

		public ConnectionIndicator()
		{
			this.InitializeComponent();
		}

		private bool state_;
	}
}
