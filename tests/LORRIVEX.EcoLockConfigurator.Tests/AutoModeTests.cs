using System.Threading.Channels;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// An auto-mode session over lock after lock on one port, through AutoModeHelper and the
/// lock chain to the lock stand-in. Each test runs its own session on a new AutoModeHelper, built
/// as the container builds the registered one, as a fresh program start has it.
/// </summary>
[Collection(LockCollection.Name)]
public class AutoModeTests
{
    private readonly LockChain _chain;
    private readonly List<LockDevice> _devices = new();

    public AutoModeTests(LockChain chain)
    {
        _chain = chain;
    }

    private EcoLockService Service => _chain.Service;

    /// <summary>
    /// The end of each lock's run as the session reports it, with the lock as the program last read it.
    /// </summary>
    private static ChannelReader<(AutoModeChangedEventArgs Args, EcoLock Lock)> Results(AutoModeHelper helper, EcoLockService service)
    {
        var results = Channel.CreateUnbounded<(AutoModeChangedEventArgs, EcoLock)>();
        helper.AutoModeEventHandler += (_, e) =>
        {
            if (e.Status is Status.Successful or Status.Error)
                results.Writer.TryWrite((e, service.CurrentEcoLock!));
        };
        return results.Reader;
    }

    /// <summary>
    /// The choices of the settings screen: no firmware but STM32WB, the configuration from the
    /// first lock with another opening time, the first lock number, the time zone; restart,
    /// date/time and antenna adjustment as they are.
    /// </summary>
    private void Select(AutoModeHelper helper, int firstNumber, FirmwareUpdateParameters stm32wb, TimeZoneInfo zone)
    {
        foreach (AutoModeTask task in new[] { helper.FirmwareTask, helper.ReaderFirmwareTask, helper.HIDSEFirmwareTask, helper.BleQuinticFirmwareTask, helper.BleSilabsFirmwareTask })
            task.SetExecution(false);
        helper.BleSTM32WBFirmwareTask.SetExecution(true, stm32wb);
        LockConfiguration config = Service.CurrentEcoLock!.Configuration!;
        config.GetItem([1, 2], 2)!.Value = 12;
        helper.ConfigurationUpdateTask.SetExecution(true, config);
        helper.LockNumberUpdateTask.SetExecution(true, firstNumber);
        helper.SelectedTimeZone = zone;
    }

    /// <summary>
    /// Unplugs the lock before, if any, and plugs in the next one on the same port.
    /// </summary>
    private async Task PlugInAsync(string port, string serialNumber, params string[] options)
    {
        _devices.ForEach(d => d.Unplug());
        _devices.Add(await _chain.PlugInAsync(port, ["--sn", serialNumber, .. options]));
    }

    /// <summary>
    /// Runs a session over the locks that plugIn connects; it ends while the last lock is still
    /// plugged in, as the user ends it.
    /// </summary>
    private async Task SessionAsync(AutoModeHelper helper, Action<Action> retryOffer, Func<Task> plugIn)
    {
        _ = helper.StartAutoModeAsync(retryOffer);
        try
        {
            await plugIn();
        }
        finally
        {
            await helper.EndAutoMode().WaitAsync(TimeSpan.FromMinutes(1));
            _devices.AsEnumerable().Reverse().ToList().ForEach(d => d.Dispose());
        }
    }

    private static Task<(AutoModeChangedEventArgs Args, EcoLock Lock)> NextAsync(ChannelReader<(AutoModeChangedEventArgs, EcoLock)> results) =>
        results.ReadAsync().AsTask().WaitAsync(TimeSpan.FromMinutes(2));

    [Fact]
    public async Task Each_plugged_in_lock_gets_the_configuration_its_own_number_and_the_time_of_the_chosen_zone()
    {
        AutoModeHelper helper = ActivatorUtilities.CreateInstance<AutoModeHelper>(_chain.Services);
        var results = Results(helper, Service);
        TimeZoneInfo tokyo = TimeZoneInfo.FindSystemTimeZoneById("Asia/Tokyo");
        var done = new List<(AutoModeChangedEventArgs Args, EcoLock Lock)>();

        await PlugInAsync("COM51", "L2_1000511", "--ble", "4");
        // The lock's radio already runs 2.8.1, so each lock's STM32WB step is checked and skipped.
        Select(helper, 41, new FirmwareUpdateParameters { FwFile = "ble_stm32wb_2.8.1.bin", FwVersion = "2.8.1", SkipIfAlreadyInstalled = true }, tokyo);
        await SessionAsync(helper, _ => { }, async () =>
        {
            done.Add(await NextAsync(results));
            await PlugInAsync("COM51", "L2_1000512", "--ble", "4");
            done.Add(await NextAsync(results));
        });

        Assert.Equal([(Status.Successful, "L2_1000511", 41), (Status.Successful, "L2_1000512", 42)],
            done.Select(r => (r.Args.Status, r.Args.SerialNumber, r.Args.LockNumber)));
        // As the program read each lock back after writing it.
        Assert.Equal([(41, 12), (42, 12)], done.Select(r => (r.Lock.LockerNumber, (int)r.Lock.Configuration!.GetItem([1, 2], 2)!.Value)));
        DateTime tokyoNow = TimeZoneInfo.ConvertTime(DateTime.Now, tokyo);
        Assert.All(done, r => Assert.InRange(r.Lock.DateTime, tokyoNow.AddMinutes(-5), tokyoNow));
        Assert.All(done, r => Assert.True(r.Args.BleUpdateSkipped));
        Assert.True(Service.Ready);
    }

    [Fact]
    public async Task Lock_that_fails_a_task_is_reported_and_the_next_lock_gets_its_number()
    {
        AutoModeHelper helper = ActivatorUtilities.CreateInstance<AutoModeHelper>(_chain.Services);
        var results = Results(helper, Service);
        var done = new List<(AutoModeChangedEventArgs Args, EcoLock Lock)>();
        int retryOffers = 0;

        // The first lock's radio needs the update, whose file is gone; the second lock has no radio.
        await PlugInAsync("COM52", "L2_1000521", "--ble", "4");
        Select(helper, 7, new FirmwareUpdateParameters { FwFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin"), FwVersion = "2.9.0", SkipIfAlreadyInstalled = true }, TimeZoneInfo.Local);
        await SessionAsync(helper, _ => retryOffers++, async () =>
        {
            done.Add(await NextAsync(results));
            await PlugInAsync("COM52", "L2_1000522");
            done.Add(await NextAsync(results));
        });

        Assert.Equal([(Status.Error, "L2_1000521"), (Status.Successful, "L2_1000522")], done.Select(r => (r.Args.Status, r.Args.SerialNumber)));
        Assert.Equal(1, retryOffers);
        Assert.Equal(7, done[1].Lock.LockerNumber);
        // Set in the local time zone, the settings screen's first choice.
        Assert.InRange(done[1].Lock.DateTime, DateTime.Now.AddMinutes(-5), DateTime.Now);
    }
}
