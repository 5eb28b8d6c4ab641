namespace Thorlabs.Device.Shell.View
{
    /// <summary>
    /// 获取当前日期对应的Log全路径字符串。返回string。
    /// </summary>
    public delegate string DelGetLogFile(string date_str);

    /// <summary>
    /// 获取settings的字符串描述。
    /// </summary>
    public delegate string DelGetSettingsString();

    /// <summary>
    /// 设置settings。
    /// </summary>
    public delegate void DelSetSettingsString(string settings);

    /// <summary>
    /// different type of data to be parsed from string input
    /// </summary>
    public enum ParseFor { NULL, INT, DOUBLE, BOOL }
}
