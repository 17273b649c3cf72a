// The phone stand-in: reads typed lines (typed or piped) and prints the screen after each, until
// `quit`, the end of the input, or the app quitting itself. Time passes while it waits for a line.
using System.Collections.Concurrent;
using Norvinia.Host;

Console.OutputEncoding = System.Text.Encoding.UTF8;
var phone = new Phone();
Console.WriteLine(phone.Start());
if (!Console.IsInputRedirected) Console.WriteLine("(help lists the lines)");
var lines = new BlockingCollection<string>();
new Thread(() => { while (Console.ReadLine() is { } line) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();
while (!phone.Ended && !lines.IsCompleted)
{
    if (!lines.TryTake(out var line)) { phone.Idle(TimeSpan.FromMilliseconds(50)); continue; }
    if (line.Trim() == "quit") break;
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    Console.WriteLine(phone.Do(line));
    if (phone.Ended) Environment.Exit(0);
}
if (phone.Ended) Console.WriteLine("(the app has quit)");
Environment.Exit(0);
