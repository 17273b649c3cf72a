// The phone stand-in: the device under the app. Essentials (device and app info, GPS, browser,
// files, permissions) with plain stand-in values, the named font sizes, a do-nothing handler that
// carries the MauiContext, and the services through which pages open alerts.
using System.Reflection;
using HarmonyLib;
using Microsoft.Maui.Controls.Internals;

namespace Norvinia.Host;

sealed class StandIn : IDeviceInfo, IAppInfo, IGeolocation, ILauncher, IFileSystem, IFontNamedSizeService
{
    static readonly Lazy<bool> patched = new(() =>
    {
        var granted = new HarmonyMethod(typeof(StandIn).GetMethod(nameof(Granted), BindingFlags.Static | BindingFlags.NonPublic));
        foreach (var name in new[] { "CheckStatusAsync", "RequestAsync" })
            new Harmony("norvinia.phone").Patch(typeof(Permissions.BasePlatformPermission).GetMethod(name), prefix: granted);
        return true;
    });

    public Location Position { get; private set; } = new(37.9838, 23.7275) { Accuracy = 5 };
    public Action<string> Opened { get; set; } = _ => { };

    /// <summary>Plugs this into Essentials' internal setters and grants every permission (Harmony).</summary>
    public void Plug()
    {
        foreach (var (type, setter) in new[] { (typeof(DeviceInfo), "SetCurrent"), (typeof(AppInfo), "SetCurrent"),
            (typeof(Geolocation), "SetDefault"), (typeof(Launcher), "SetDefault"), (typeof(FileSystem), "SetCurrent") })
            type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [this]);
        DependencyService.RegisterSingleton<IFontNamedSizeService>(this);
        _ = patched.Value;
    }

    static bool Granted(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        // Returning false from this Harmony prefix skips the patched method, so every permission
        // check and request resolves to Granted without asking, unlike the platform, which reports
        // what the user chose.
        return false;
    }

    // Device and app info.
    public string Model => "Phone";
    public string Manufacturer => "Stand-in";
    string IDeviceInfo.Name => "phone";
    string IDeviceInfo.VersionString => "14";
    Version IDeviceInfo.Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;
    public string PackageName => "com.alrator.norvinia";
    public string Name => "norvinia";
    public string VersionString => "1.0.0";
    public Version Version => new(1, 0, 0);
    public string BuildString => "1";
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    /// <summary>
    /// Does nothing here, whereas Essentials opens the app's page in the system settings.
    /// </summary>
    public void ShowSettingsUI() { }

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Caption => 12, NamedSize.Body or NamedSize.Subtitle => 16,
        NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Title => 24, _ => 14,
    };

    // GPS: the position of the last `gps` line; none after `gps off` (no fix: a reading is null).
    public bool IsListeningForeground { get; private set; }
    public bool IsEnabled => true;
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;
    Location Reading() => Position == null ? null : new(Position.Latitude, Position.Longitude) { Accuracy = Position.Accuracy, Timestamp = DateTimeOffset.Now };
    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Reading());
    /// <summary>
    /// The request and the token are ignored and the stored position comes back at once, unlike
    /// Essentials, which honours the requested accuracy and timeout.
    /// </summary>
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Reading());
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(IsListeningForeground = true);
    public void StopListeningForeground() => IsListeningForeground = false;

    public void MoveTo(double latitude, double longitude, double accuracy)
    {
        Position = new(latitude, longitude) { Accuracy = accuracy };
        if (IsListeningForeground) LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(Reading()));
    }

    public void LoseFix() => Position = null;

    // Browser: a link is only recorded as opened.
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());
    public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File?.FullPath);
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    Task<bool> Open(string what) { Opened(what); return Task.FromResult(true); }

    // Files: the app's folders under the temp folder, package files beside the program.
    static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "norvinia-phone", name)).FullName;
    public string CacheDirectory => Folder("cache");
    public string AppDataDirectory => Folder("data");
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>A handler that draws nothing: it carries the MauiContext and passes commands on.</summary>
sealed class NullHandler(IMauiContext context, Action<string> invoked = null) : IViewHandler
{
    public object PlatformView => null;
    public IElement VirtualView { get; private set; }
    IView IViewHandler.VirtualView => VirtualView as IView;
    public IMauiContext MauiContext => context;
    public bool HasContainer { get; set; }
    public object ContainerView => null;
    /// <summary>
    /// Ignores the context passed in, so MauiContext stays the one given to the constructor,
    /// whereas a MAUI handler takes the new one.
    /// </summary>
    public void SetMauiContext(IMauiContext mauiContext) { }
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object args = null) => invoked?.Invoke(command);
    public void DisconnectHandler() { }
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
    public void PlatformArrange(Rect frame) { }
}

/// <summary>An alert open on the screen until a typed line answers it with one of its buttons.</summary>
public sealed record Alert(string Title, string Message, string[] Buttons, Action<string> Answer, bool TakesText);

/// <summary>The app's services plus the keyed delegates through which pages show alerts.</summary>
sealed class PhoneServices(IServiceProvider inner, List<Alert> alerts) : IKeyedServiceProvider
{
    public object GetService(Type serviceType) => inner.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)((_, a) =>
            Open<bool>(a.Title, a.Message, [a.Accept, a.Cancel], b => b != null && b == a.Accept)),
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)((_, a) =>
            Open<string>(a.Title, null, [.. a.Buttons, a.Destruction, a.Cancel], b => b)),
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)((_, a) =>
            Open<string>(a.Title, a.Message, [a.Accept, a.Cancel], b => b == a.Cancel ? null : b == a.Accept ? a.InitialValue : b, true)),
        _ => (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}");

    Task<T> Open<T>(string title, string message, string[] buttons, Func<string, T> result, bool takesText = false)
    {
        var done = new TaskCompletionSource<T>();
        Alert alert = null;
        alert = new(title, message, [.. buttons.Where(b => !string.IsNullOrEmpty(b))], b => { alerts.Remove(alert); done.TrySetResult(result(b)); }, takesText);
        alerts.Add(alert);
        return done.Task;
    }
}
