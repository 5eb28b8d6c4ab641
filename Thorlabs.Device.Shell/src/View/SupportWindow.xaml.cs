/*
 * Shows what support needs to know: the product, the software version, the connected laser's
 * serial number and type, and the operating system. The text can be copied to the clipboard or
 * saved to a text file.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Thorlabs.Device.Shared;

namespace Thorlabs.Device.Shell.View
{
    public partial class SupportWindow : RadWindow
    {
        public SupportWindow()
        {
            InitializeComponent();
            InfoText.Text = "Product: " + ThorlabsProduct.ProductLongDisplayName +
                            "\r\nSoftware version: " + ThorlabsProduct.Version +
                            "\r\nSerial number: " + ThorlabsProduct.SerialNo +
                            "\r\nLaser type: " + ThorlabsProduct.LaserType +
                            "\r\nOperating system: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " (64-bit)" : " (32-bit)");
        }

        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(InfoText.Text);
        }

        private void SaveToDisk_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = ThorlabsProduct.ProductName + "_SupportInfo.txt",
                Filter = "Text files (*.txt)|*.txt"
            };
            if (dialog.ShowDialog(this) == true)
                File.WriteAllText(dialog.FileName, InfoText.Text);
        }
    }
}
