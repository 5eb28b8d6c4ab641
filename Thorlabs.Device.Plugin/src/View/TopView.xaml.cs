/*
 * Code-behind for a WPF user control whose constructor only loads its paired XAML markup.
 */
using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.View 
{
    /// <summary>
    /// This file contains the class TopView
    /// </summary>
    public partial class TopView : UserControl 
    {
        public TopView()
        {
            // Generated from the XAML; without this call the control's markup is never loaded.
            this.InitializeComponent();
        } // end of TopView()
    } // end of class TopView
} // end of namespace Thorlabs.Device.Plugin.View
