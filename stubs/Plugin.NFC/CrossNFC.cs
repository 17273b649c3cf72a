// Stand-in for Plugin.NFC: the phone's NFC reader is a device, so this reader only hands on the
// tags that the phone stand-in presents to it while it listens.
namespace Plugin.NFC;

public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

public interface ITagInfo
{
    byte[] Identifier { get; }
    bool IsSupported { get; }
    bool IsEmpty { get; }
    NFCNdefRecord[] Records { get; }
}

public class NFCNdefRecord
{
    public byte[] Payload { get; set; }
}

public interface INFC
{
    bool IsAvailable { get; }
    bool IsEnabled { get; }
    event NdefMessageReceivedEventHandler OnMessageReceived;
    void StartListening();
    void StopListening();
}

public static class CrossNFC
{
    public static bool Legacy { get; set; } = true;
    public static bool IsSupported => true;
    public static INFC Current { get; } = new NFCReader();
}

/// <summary>The stand-in reader: Present raises OnMessageReceived only while listening.</summary>
public class NFCReader : INFC
{
    class TagInfo : ITagInfo
    {
        public byte[] Identifier { get; init; }
        public bool IsSupported => true;
        public bool IsEmpty => Records.Length == 0;
        public NFCNdefRecord[] Records { get; init; }
    }

    public bool IsAvailable => true;
    public bool IsEnabled => true;
    public bool IsListening { get; private set; }
    public event NdefMessageReceivedEventHandler OnMessageReceived;

    public void StartListening() => IsListening = true;
    public void StopListening() => IsListening = false;

    /// <summary>A tag held to the reader: its id as colon-separated hex, one text record.</summary>
    public bool Present(string id)
    {
        if (!IsListening) return false;
        var identifier = id.Split(':').Select(b => Convert.ToByte(b, 16)).ToArray();
        var record = new NFCNdefRecord { Payload = System.Text.Encoding.UTF8.GetBytes(id) };
        OnMessageReceived?.Invoke(new TagInfo { Identifier = identifier, Records = [record] });
        return true;
    }
}

public static class NFCUtils
{
    public static string ByteArrayToHexString(byte[] bytes, string separator = null) =>
        bytes == null ? string.Empty : string.Join(separator ?? string.Empty, bytes.Select(b => b.ToString("X2")));
}
