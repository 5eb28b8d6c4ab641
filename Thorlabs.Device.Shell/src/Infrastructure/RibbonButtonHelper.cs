/*
 * Attached properties for ribbon buttons: AttachedSmallImage holds the image a button shows when
 * the ribbon draws it small, kept beside its LargeImage.
 */
namespace Thorlabs.Device.Shell.Infrastructure
{
    using System.Windows;
    using System.Windows.Media;

    public static class RibbonButtonHelper
    {
        public static readonly DependencyProperty AttachedSmallImageProperty = DependencyProperty.RegisterAttached(
            "AttachedSmallImage", typeof(ImageSource), typeof(RibbonButtonHelper));

        public static ImageSource GetAttachedSmallImage(DependencyObject element)
        {
            return (ImageSource)element.GetValue(AttachedSmallImageProperty);
        }

        public static void SetAttachedSmallImage(DependencyObject element, ImageSource value)
        {
            element.SetValue(AttachedSmallImageProperty, value);
        }
    }
}
