/*
 * Shows a labelled check as a key label beside a coloured value label; Value_ stores the flag and
 * routes through Text_, whose setter repaints from that stored flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
namespace calranix
{
	/// <summary>
	/// Interaction logic for OkNotOkIndicator.xaml
	/// </summary>
	public partial class OkNotOkIndicator : UserControl
	{
		public bool Value_
		{
			get
			{
				return this.value_;
			}
			set
			{
				this.value_ = value;
				// Text_ ignores this string and repaints from value_, so value_ must be assigned
				// first.
				this.Text_ = value.ToString();
			}
		}

		public string Key_
		{
			get
			{
				return this.key_;
			}
			set
			{
				this.key_ = value;
				this.key_label.Content = value;
			}
		}

		public string Text_
		{
			get
			{
				string result;
				if (this.Value_)
				{
					result = "OK";
				}
				else
				{
					result = "Not OK";
				}
				return result;
			}
			set
			{
				if (this.Value_)
				{
					this.value_label_.Content = "OK";
					this.value_label_.Background = new SolidColorBrush(Colors.Green);
				}
				else
				{
					this.value_label_.Content = "Not OK";
					this.value_label_.Background = new SolidColorBrush(Colors.Red);
				}
			}
		}

		public OkNotOkIndicator()
		{
			this.InitializeComponent();
		}

		private bool value_;

		private string key_;
	}
}
