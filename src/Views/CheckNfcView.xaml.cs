/*
 * Popup that runs a timed NFC tag scan and returns what it reads. When it opens it reports by
 * toast if NFC is unavailable or disabled, waits half a second, then subscribes to tag messages.
 * Off iOS it also starts listening, the stopwatch and the countdown timer. A supported, non-empty
 * tag closes the popup with its serial number and records; the buttons or the countdown close it
 * with no result. Closing stops listening and unsubscribes on the main thread.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Plugin.NFC;
using System.Diagnostics;

namespace norvinia.Views;

public partial class CheckNfcView : Popup
{
    public const string ALERT_TITLE = "NFC";
    public const string MIME_TYPE = "application/com.alrator.norvinia";
    /// <summary>
    /// Ticks every 500 ms to refresh the countdown and enforce the time limit; it runs only after
    /// StartListening starts it.
    /// </summary>
    IDispatcherTimer timer;

    bool _eventsAlreadySubscribed;
    bool _isDeviceiOS;
    bool _deviceIsListening;
    bool _nfcIsEnabled;
    bool _isClosed;
    Stopwatch stopwatch = new Stopwatch();
    /// <summary>
    /// Seconds the scan may run before the popup closes itself.
    /// </summary>
    int nfcScanDuration = 5;

    public CheckNfcView(norvinia.ViewModels.InfoViewModel infoViewModel)
    {
        InitializeComponent();
        this.BindingContext = infoViewModel;

        timer = this.Dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromMilliseconds(500);
        timer.Tick += (s, e) =>
        {
            // Elapsed time is truncated: at 3.7 s the label shows 5 - 3 = 2, and once it reaches 5
            // s Close is called.
            int elapsedTimeInSeconds = (int)stopwatch.Elapsed.TotalSeconds;
            if (elapsedTimeInSeconds >= nfcScanDuration)
            {
                Close();
            }
            timePointer.Text = (nfcScanDuration - elapsedTimeInSeconds).ToString();
        };
        Opened += CheckNfcView_Opened;
        Closed += CheckNfcView_Closed;
    }

    async void CheckNfcView_Opened(object? sender, PopupOpenedEventArgs e)
    {
        CrossNFC.Legacy = false;
        if (CrossNFC.IsSupported)
        {
            if (!CrossNFC.Current.IsAvailable)
            {
                // An unavailable reader only raises a toast; the enabled check and auto-start
                // still run.
                await Toast.Make("NFC is not available", CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
            }
            NfcIsEnabled = CrossNFC.Current.IsEnabled;
            if (!NfcIsEnabled)
            {
                await Toast.Make("NFC is disabled", CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
            }
            if (DeviceInfo.Platform == DevicePlatform.iOS)
                _isDeviceiOS = true;
            await AutoStartAsync().ConfigureAwait(false);
        }
    }
    void CheckNfcView_Closed(object? sender, PopupClosedEventArgs e)
    {
        // AutoStartAsync reads this flag, so a popup closed during the first half-second never
        // starts listening.
        _isClosed = true;
        // StopListening runs on the thread pool here, which is why its body is posted back to the
        // main thread.
        Task.Run(() => {
            return StopListening();
        });
    }

    void OK_Clicked(object sender, EventArgs e)
    {
        Close();
    }
    void CANCEL_Clicked(object sender, EventArgs e)
    {
        Close();
    }

    public bool DeviceIsListening { get { return _deviceIsListening; } set { _deviceIsListening = value; OnPropertyChanged(nameof(DeviceIsListening)); } }
    /// <summary>
    /// NfcIsDisabled is derived from this value, so a change notification is raised for it as well.
    /// </summary>
    public bool NfcIsEnabled { get { return _nfcIsEnabled; } set { _nfcIsEnabled = value; OnPropertyChanged(nameof(NfcIsEnabled)); OnPropertyChanged(nameof(NfcIsDisabled)); } }
    public bool NfcIsDisabled { get { return !NfcIsEnabled; } }


    async Task AutoStartAsync()
    {
        // Half-second pause after opening before listening starts; a popup closed meanwhile
        // does not start it.
        await Task.Delay(500);
        if (!_isClosed)
            await StartListeningIfNotiOS();
    }

    async Task StartListeningIfNotiOS()
    {
        // On iOS only the handler is attached; the stopwatch and timer are not started, so no
        // countdown runs.
        if (_isDeviceiOS)
        {
            SubscribeEvents();
            return;
        }
        await StartListening();
    }

    async void Current_OnMessageReceived(ITagInfo tagInfo)
    {
        if (tagInfo == null)
        {
            await Toast.Make("No tag found", CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
            return;
        }

        // Some tag info is available: device type, tag ID and technologies available.
        string serialNumber = NFCUtils.ByteArrayToHexString(tagInfo.Identifier, ":");

        if (!tagInfo.IsSupported)
        {
            await Toast.Make("Unsupported tag", CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
            return;
        }
        if (tagInfo.IsEmpty)
        {
            await Toast.Make("Empty tag", CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
            return;
        }

        // The caller receives an anonymous object with serialNumber and Records properties;
        // closing also triggers the Closed handler, which stops listening.
        var result = new { serialNumber, tagInfo.Records };
        Close(result);
    }

    async Task StartListening()
    {
        try
        {
            // Called on the main thread (AutoStartAsync resumes there), where the block runs at once,
            // so an exception thrown inside it is caught here.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                timePointer.Text = nfcScanDuration.ToString();
                SubscribeEvents();
                CrossNFC.Current.StartListening();
                stopwatch.Start();
                timer.Start();
            });
        }
        catch (System.Exception ex)
        {
            await Toast.Make("Πρόβλημα: " + ex.Message, CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
        }
    }

    async Task StopListening()
    {
        try
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CrossNFC.Current.StopListening();
                UnsubscribeEvents();
                stopwatch.Stop();
                timer.Stop();
            });
        }
        catch (System.Exception ex)
        {
            await Toast.Make("Πρόβλημα: " + ex.Message, CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
        }
    }

    void SubscribeEvents()
    {
        // Removing the handler first keeps it attached once even if this is called twice.
        if (_eventsAlreadySubscribed)
        {
            UnsubscribeEvents();
        }
        _eventsAlreadySubscribed = true;
        //Subscribe OnMessageReceived, Tag discovered event call back
        CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
    }

    void UnsubscribeEvents()
    {
        // Removing a handler that is not attached has no effect, so this is also harmless when
        // nothing was subscribed.
        CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
        //Unsubscribe event call
        _eventsAlreadySubscribed = false;
    }
}
