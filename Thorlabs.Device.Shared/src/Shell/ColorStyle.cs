namespace Thorlabs.Device.Shared.Shell
{
    /// <summary>
    /// The theme indexes ApplicationTheme.SetColorStyle takes.
    /// </summary>
    public static class ColorStyle
    {
        public const int Light = 0;
        public const int Dark = 1;
    }
}
