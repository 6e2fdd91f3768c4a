using System.Diagnostics;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// Every test that plugs in a lock stand-in (stubs/EcoLockDevice) belongs to this collection. The
/// port watcher sees each COM link in the working directory, so one SerialPortManager and one
/// EcoLockService serve the whole run, as in the program, and one lock is plugged in at a time.
/// </summary>
[CollectionDefinition(Name)]
public class LockCollection : ICollectionFixture<LockChain>
{
    public const string Name = "Lock";
}

/// <summary>
/// The lock classes joined as App.ConfigureServices joins them.
/// </summary>
public sealed class LockChain : IDisposable
{
    public ServiceProvider Services { get; }

    public EcoLockService Service => Services.GetRequiredService<EcoLockService>();

    public LockChain()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<SerialPortManager>();
        services.AddSingleton<EcoLockService>();
        services.AddSingleton<AutoModeHelper>();
        services.AddSingleton<FirmwareUpdateHelper>();
        services.AddSingleton<PeripheralFirmwareUpdateHelper>();
        services.AddSingleton<HidUpdateHelper>();
        Services = services.BuildServiceProvider();
        // Built now, so that it listens to the port manager before any lock is plugged in.
        _ = Service;
    }

    /// <summary>
    /// The next EcoLockChanged event that matches (within a minute).
    /// </summary>
    public Task<EcoLockChangedEvent> NextChange(Func<EcoLockChangedEvent, bool> match)
    {
        var changed = new TaskCompletionSource<EcoLockChangedEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler<EcoLockChangedEvent>? handler = null;
        handler = (_, e) =>
        {
            if (match(e) && changed.TrySetResult(e))
                Service.EcoLockChanged -= handler;
        };
        Service.EcoLockChanged += handler;
        return changed.Task.WaitAsync(TimeSpan.FromMinutes(1));
    }

    /// <summary>
    /// Starts the stand-in on port (options: see stubs/EcoLockDevice/Program.cs) without waiting.
    /// </summary>
    public LockDevice Start(string port, params string[] options) => new(port, options, Services.GetRequiredService<SerialPortManager>());

    /// <summary>
    /// Plugs in a lock and waits until the service has read it; the event is in Connected.
    /// </summary>
    public async Task<LockDevice> PlugInAsync(string port, params string[] options)
    {
        Task<EcoLockChangedEvent> read = NextChange(e => e.Exception != null
            || (e.EcoLock != null || e.DeviceInfo != null) && Service.CurrentSelectedCommunicator?.ComPortName() == port);
        LockDevice device = Start(port, options);
        try
        {
            device.Connected = await read;
            if (device.Connected.Exception != null)
                throw new InvalidOperationException($"lock on {port} not read", device.Connected.Exception);
            return device;
        }
        catch
        {
            device.Dispose();
            throw;
        }
    }

    public void Dispose() => Services.Dispose();
}

/// <summary>
/// One lock stand-in, a child process whose COM link is in the test's working directory.
/// </summary>
public sealed class LockDevice : IDisposable
{
    private readonly Process _process;
    private readonly SerialPortManager _manager;
    private readonly ManualResetEventSlim _unlisted = new(true);

    public string Port { get; }

    public EcoLockChangedEvent? Connected { get; set; }

    /// <summary>
    /// What the stand-in printed ("ready COM7 normal", "reboot COM7", ...).
    /// </summary>
    public List<string> Output { get; } = new();

    public LockDevice(string port, string[] options, SerialPortManager manager)
    {
        Port = port;
        _manager = manager;
        _manager.SerialPortChanged += PortChanged;
        // Its input stays open as a lifeline: the stand-in ends when the test run ends.
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Directory.GetCurrentDirectory(), RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "EcoLockDevice.dll"));
        start.ArgumentList.Add(port);
        foreach (string option in options)
            start.ArgumentList.Add(option);
        _process = Process.Start(start)!;
        _process.OutputDataReceived += (_, e) =>
        {
            if (e.Data != null)
                lock (Output)
                    Output.Add(e.Data);
        };
        _process.BeginOutputReadLine();
    }

    /// <summary>
    /// Follows the port manager's view of this lock's port. A port whose device is gone is closed,
    /// as the system does on Windows; here its pseudo-terminal would otherwise stay open.
    /// </summary>
    private void PortChanged(object? sender, SerialPortChangedEventArgs e)
    {
        if (e.SerialPortClient.ComPortName() != Port)
            return;
        if (e.Type == SerialPortChangedEventArgs.EventType.Connected)
        {
            _unlisted.Reset();
            return;
        }
        e.SerialPortClient.ClosePort();
        _unlisted.Set();
    }

    /// <summary>
    /// Pulls the plug: the lock and its port are gone once the port manager has noticed.
    /// </summary>
    public void Unplug()
    {
        if (!_process.HasExited)
        {
            _process.Kill();
            _process.WaitForExit();
        }
        File.Delete(Path.Combine(Directory.GetCurrentDirectory(), Port));
        _unlisted.Wait(TimeSpan.FromSeconds(30));
    }

    public void Dispose()
    {
        Unplug();
        _manager.SerialPortChanged -= PortChanged;
        _process.Dispose();
    }
}
