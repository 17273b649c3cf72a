// Stand-in for CommunityToolkit.Maui (not served by the registry here): toasts are drawn by the
// platform, so Show only records the toast in Toast.Shown for the phone stand-in to print.
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public interface IPopupService { }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public class Toast : IToast
    {
        /// <summary>The toasts shown so far, the newest last.</summary>
        public static List<string> Shown { get; } = [];

        public string Text { get; private init; }

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new Toast { Text = message };

        public Task Show(CancellationToken token = default)
        {
            lock (Shown) Shown.Add(Text);
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is int i && i != 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is true ? 1 : 0;
    }
}

namespace CommunityToolkit.Maui
{
    using CommunityToolkit.Maui.Core;

    class PopupService : IPopupService { }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IPopupService, PopupService>();
            return builder;
        }
    }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ColorConversionExtensions
    {
        /// <summary>Dark when its perceived brightness (weighted red, green, blue) is under half.</summary>
        public static bool IsDarkForTheEye(this Color color) => color.Red * 0.299 + color.Green * 0.587 + color.Blue * 0.114 < 0.5;
    }
}
