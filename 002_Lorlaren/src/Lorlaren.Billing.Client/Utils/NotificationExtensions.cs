/*
 * Extension methods that show TelerikNotification messages with a theme colour and an auto-close
 * time. ShowInfo, ShowSuccess, ShowWarning and ShowError all pass their own colour to the general
 * Show, with a ten-second default and no icon.
 */
using Telerik.Blazor.Components;

namespace Lorlaren.Billing.Client.Utils;

public static class NotificationExtensions
{
    /// <summary>
    /// Theme colour names passed as NotificationModel.ThemeColor.
    /// </summary>
    public static class ThemeColors
    {
        public const string Info = "info";
        public const string Success = "success";
        public const string Warning = "warning";
        public const string Error = "error";
    }

    public static void Show(this TelerikNotification notification, string message,
        TimeSpan time, string themeColor, bool showIcon)
    {
        // CloseAfter is in milliseconds and the cast drops fractions: TimeSpan.FromSeconds(1.5)
        // gives 1500, and 0.4 ms gives 0.
        notification.Show(new NotificationModel()
        {
            CloseAfter = (int)time.TotalMilliseconds,
            Text = message,
            ShowIcon = showIcon,
            ThemeColor = themeColor
        });
    }

    public static void ShowInfo(this TelerikNotification notification, string message, TimeSpan? time = null)
    {
        // A null time gives 10 seconds, so CloseAfter is 10000.
        notification.Show(message, time ?? TimeSpan.FromSeconds(10), ThemeColors.Info, false);
    }

    public static void ShowSuccess(this TelerikNotification notification, string message, TimeSpan? time = null)
    {
        notification.Show(message, time ?? TimeSpan.FromSeconds(10), ThemeColors.Success, false);
    }

    public static void ShowWarning(this TelerikNotification notification, string message, TimeSpan? time = null)
    {
        notification.Show(message, time ?? TimeSpan.FromSeconds(10), ThemeColors.Warning, false);
    }

    public static void ShowError(this TelerikNotification notification, string message, TimeSpan? time = null)
    {
        notification.Show(message, time ?? TimeSpan.FromSeconds(10), ThemeColors.Error, false);
    }
}
