// Stand-in for CommunityToolkit.Maui (not served by the registry here): a popup is shown by the
// platform, so this one keeps the open popups in Popup.Open for the phone stand-in to show and
// completes ShowPopupAsync with the result passed to Close.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]

namespace CommunityToolkit.Maui.Core
{
    public class PopupOpenedEventArgs : EventArgs { }

    public class PopupClosedEventArgs(object result) : EventArgs
    {
        public object Result { get; } = result;
    }
}

namespace CommunityToolkit.Maui.Views
{
    using CommunityToolkit.Maui.Core;

    public class Popup : ContentView
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);

        /// <summary>The popups now open, the newest last.</summary>
        public static List<Popup> Open { get; } = [];

        TaskCompletionSource<object> result;

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

        public event EventHandler<PopupOpenedEventArgs> Opened;
        public event EventHandler<PopupClosedEventArgs> Closed;

        internal Task<object> Show(Page page)
        {
            result = new TaskCompletionSource<object>();
            Parent = page;
            Open.Add(this);
            Opened?.Invoke(this, new PopupOpenedEventArgs());
            return result.Task;
        }

        public void Close() => Close(null);

        public void Close(object result)
        {
            if (!Open.Remove(this)) return;
            Closed?.Invoke(this, new PopupClosedEventArgs(result));
            this.result.TrySetResult(result);
        }
    }

    public static class PopupExtensions
    {
        public static Task<object> ShowPopupAsync(this Page page, Popup popup) => popup.Show(page);
    }
}
