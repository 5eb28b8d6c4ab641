/*
 * Defines the keys by which the shell looks up its localized interface text, one member per piece
 * of text. No values are assigned, so members number consecutively from zero, with Empty as 0.
 */
namespace Thorlabs.Device.Shell.Localization
{
    /// <summary>
    /// 本地化信息的key枚举
    /// </summary>
    public enum ShellLocalizationKey
    {
        /// <summary>
        /// 空
        /// </summary>
        Empty,

        /// <summary>
        /// 连接按钮的文本
        /// </summary>
        ConnectRibbonButton,

        /// <summary>
        /// 断开按钮的文本
        /// </summary>
        DisconnectRibbonButton,

        /// <summary>
        /// 设置按钮的文本
        /// </summary>
        SettingRibbonButton,

        /// <summary>
        /// 更新按钮的LowerText
        /// </summary>
        UpdateRibbonButton,

        /// <summary>
        /// 支持 按钮的LowerText
        /// </summary>
        SupportRibbonButton,

        /// <summary>
        /// 帮助 按钮的LowerText
        /// </summary>
        HelpRibbonButton,

        /// <summary>
        /// Help takes the value 7, after the six ribbon-button keys and Empty. Inserting or
        /// reordering members here shifts the integer value of every later key, which matters
        /// wherever a key is stored or compared as a number.
        /// </summary>
        Help,
        File,
        Update,
        Download,
        CheckForUpdate,
        CurrentVersion,
        LastestVersion,
        ForMoreInfomation,
        SoftwareWebpage,
        CanUpdate,
        ServerUnavailable,
        NoSoftwareAvailable,
        NoNeedToUpdate,
        ParsingError,
        Settings,
        Miscellaneous,
        About,
        Options,
        Language,
        Theme,
        Dark,
        Light,
        Version,
        Manual,
        SeeTheManual,
        ViewCPPSDK,
        ViewLabViewSDK,
        ViewPythonSDK,
        License,
        ViewLicense,
        ViewDetailInfo,
        SelectDeviceWindowTitle,
        SN,
        FriendlyName,
        Description,
        Connection,
        Refresh,
        /// <summary>
        /// These are two separate keys with consecutive values, even though they share one line.
        /// </summary>
        OK, Cancel,
        Port,
        Support,
        LogInfo,
        CopyToClipboard,
        SaveToDisk,
        SupportWindowDescription1,
        SupportWindowDescription2,
        DownloadError,
        DownloadCompleted,
        Save,
        Load
    }
}
