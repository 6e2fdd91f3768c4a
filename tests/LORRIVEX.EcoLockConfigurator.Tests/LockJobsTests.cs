using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.Exceptions;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication.Exceptions;
using LORRIVEX.EcoLockConfigurator.Persistence;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common.Bookings;
using Xunit;
using static LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.ReadConfiguration.PersonalLockerCardResponse;
using static LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration.SpecialProperties;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// The jobs on a connected lock, through SerialPortManager, EcoLockService,
/// EcoLockCommunicator and SerialPortClient to the lock stand-in. Each test plugs in its own lock.
/// </summary>
[Collection(LockCollection.Name)]
public class LockJobsTests
{
    /// <summary>
    /// The chain is shared by the whole collection. Its one EcoLockService keeps the current lock
    /// between calls.
    /// </summary>
    private readonly LockChain _chain;

    public LockJobsTests(LockChain chain)
    {
        _chain = chain;
    }

    private EcoLockService Service => _chain.Service;

    /// <summary>
    /// Plugging in must fill CurrentEcoLock from the lock's answers. Unplugging must clear both the
    /// lock and its communicator.
    /// </summary>
    [Fact]
    public async Task Plugged_in_lock_is_read_and_unplugging_it_clears_it()
    {
        using LockDevice device = await _chain.PlugInAsync("COM31", "--type", "57", "--sn", "L2_1000777");

        // PlugInAsync stores the event that reported the lock as read.
        EcoLock ecoLock = device.Connected!.EcoLock!;
        Assert.Same(ecoLock, Service.CurrentEcoLock);
        Assert.Equal(("EcoLock", "L2_1000777", 57, "2.8.3", "1.2.0", "1.0.5", "1.3.0"),
            (ecoLock.LockName, ecoLock.SerialNumber, ecoLock.LockType, ecoLock.FirmwareVersion, ecoLock.HardwareVersion, ecoLock.DeviceBootLoaderVersion, ecoLock.ReaderFirmwareVersion));
        Assert.Equal((1, "Free locker", true), (ecoLock.LockerNumber, ecoLock.Mode, ecoLock.IsLockInDeliveryCondition()));

        // The wait starts before Unplug. It matches only an event with no lock and no exception,
        // which is the one unplugging raises.
        Task<EcoLockChangedEvent> gone = _chain.NextChange(e => e.EcoLock == null && e.Exception == null);
        device.Unplug();
        await gone;
        Assert.Null(Service.CurrentEcoLock);
        Assert.Null(Service.CurrentSelectedCommunicator);
    }

    [Fact]
    public async Task Configuration_is_read_as_the_lock_holds_it()
    {
        using LockDevice device = await _chain.PlugInAsync("COM32");

        // The configuration is read for the lock type that the lock itself reported.
        LockConfiguration config = await Service.ReadLockConfigurationAsync(Service.CurrentEcoLock!.LockType);

        Assert.Equal(56, config.LockType);
        // Top-level groups are expected in this order. Group 1 holds two nested groups, checked on
        // the next line.
        Assert.Equal(["General", "Device", "Security", "Master cards"], config.PropertyGroups.Values.Select(g => g.Name));
        Assert.Equal(["Locker", "Signals"], config.PropertyGroups[1].PropertyGroups.Values.Select(g => g.Name));
        // GetAllConfigurationItems gathers the items from every group and nested group, nine in
        // all.
        Assert.Equal(9, config.GetAllConfigurationItems().Count);
        Property mode = config.GetItem(GetOperationModeGroupId, GetOperationModeItemId)!;
        // The operation mode is a value list with the value 0 and a maximum of 2. Its second
        // possible value reads "Personal locker".
        Assert.Equal((ConfigurationValueType.VALUE_LIST, 0, 2, "Personal locker"), (mode.Type, (int)mode.Value, mode.MaxValue, (string)mode.PossibleValues[1]));
        Property siteKey = config.GetItem(SiteKeyGroupId, SiteKeyItemID)!;
        Assert.Equal(("Site key", DefaultSiteKey, false), (siteKey.Name, (string)siteKey.Value, siteKey.ReadOnly));
        // An item is addressed by a group path and an item id. [1, 2] is nested group 2 inside
        // group 1.
        Assert.True(config.GetItem([2], 2)!.ReadOnly);
        Assert.True((bool)config.GetItem([1, 2], 1)!.Value);
    }

    [Fact]
    public async Task Changed_configuration_is_written_and_read_back()
    {
        using LockDevice device = await _chain.PlugInAsync("COM33");
        // Three items of different kinds are changed: a number, a text and a flag.
        LockConfiguration config = await Service.ReadLockConfigurationAsync(56);
        config.GetItem(GetLockNumberGroupId, GetLockNumberItemId)!.Value = 42;
        config.GetItem(SiteKeyGroupId, SiteKeyItemID)!.Value = "1A2B3C4D";
        config.GetItem([1, 2], 1)!.Value = false;

        await Service.WriteLockConfigurationAsync(config);

        // A fresh read shows what the lock actually stored, not the edited object.
        LockConfiguration read = await Service.ReadLockConfigurationAsync(56);
        Assert.Equal(42, (int)read.GetItem(GetLockNumberGroupId, GetLockNumberItemId)!.Value);
        Assert.Equal("1A2B3C4D", (string)read.GetItem(SiteKeyGroupId, SiteKeyItemID)!.Value);
        Assert.False((bool)read.GetItem([1, 2], 1)!.Value);
        // Writing also updates CurrentEcoLock. Its locker number follows the new value, and the
        // lock is no longer in delivery condition.
        Assert.Equal((42, false), (Service.CurrentEcoLock!.LockerNumber, Service.CurrentEcoLock.IsLockInDeliveryCondition()));
    }

    [Fact]
    public async Task Refused_value_and_configuration_of_another_lock_type_are_not_written()
    {
        using LockDevice device = await _chain.PlugInAsync("COM34");
        LockConfiguration config = await Service.ReadLockConfigurationAsync(56);
        // A locker number of 0 is expected to be refused by the lock, while 9 for item [1, 2] / 2
        // is expected to be accepted.
        config.GetItem(GetLockNumberGroupId, GetLockNumberItemId)!.Value = 0;
        config.GetItem([1, 2], 2)!.Value = 9;

        var refused = await Assert.ThrowsAsync<ParametersNotAppliedToConfigurationException>(() => Service.WriteLockConfigurationAsync(config));

        // Only the locker number item is reported as not accepted.
        Assert.Equal([GetLockNumberItemId], refused.NotAcceptedParameters.Select(p => p.Item2.ItemId));
        LockConfiguration read = await Service.ReadLockConfigurationAsync(56);
        // The accepted item is still written despite the refused one. Here the locker number keeps
        // 1 and item 2 becomes 9.
        Assert.Equal((1, 9), ((int)read.GetItem(GetLockNumberGroupId, GetLockNumberItemId)!.Value, (int)read.GetItem([1, 2], 2)!.Value));

        // The lock reports type 56, so a configuration marked 57 must be refused with a mismatch
        // exception.
        read.LockType = 57;
        await Assert.ThrowsAsync<LockConfigurationMismatchException>(() => Service.WriteLockConfigurationAsync(read));
    }

    [Fact]
    public async Task Master_card_and_personal_locker_cards_are_read_and_written()
    {
        using LockDevice device = await _chain.PlugInAsync("COM35", "--card", "04A1B2C3D4E5F6");

        Assert.Equal("04A1B2C3D4E5F600", await Service.ReadMasterCardFromNFC());

        PersonalLockerCardsDeck cards = new();
        cards.ListCards(new PersonalLockerCard(new CardEntry { cardId = "11223344", id = 2 }));
        // The card deck is written together with an unchanged configuration.
        await Service.WriteLockConfigurationAsync(await Service.ReadLockConfigurationAsync(56), cards: cards);

        PersonalLockerCardsDeck read = await Service.ReadPersonalLockerCardsAsync(56);
        // The read-back deck holds the card the lock already had, 0A0B0C0D with id type 1,
        // followed by the card written here.
        Assert.Equal([("0A0B0C0D", 1), ("11223344", 2)], read.cards.Select(c => (c.cardId, c.IdType)));
    }

    [Fact]
    public async Task Each_kind_of_booking_is_read_and_bookings_are_exported_to_csv()
    {
        using LockDevice device = await _chain.PlugInAsync("COM36");

        // One booking of each kind is expected in the order the lock returns them.
        List<LockBooking> bookings = await Service.ReadBookingsAsync();
        Assert.Equal([BookingCode.LockerClosed, BookingCode.LockerOpened, BookingCode.BlockingCard], bookings.Select(b => b.Type));
        Assert.Equal(("04A1B2C3D4E5F6", CardType.MIFARE_CLASSIC_1K, "L2_1000123"), (bookings[0].CardId, bookings[0].CardType, bookings[0].SerialNumber));
        Assert.Equal([BookingCodesError.CounterIncrementActivation, BookingCodesError.ErrorLogWaterSensor], (await Service.ReadErrorBookingsAsync()).Select(b => b.Type));
        Assert.Equal([BookingCodesSystem.USBConnected], (await Service.ReadSystemBookingsAsync()).Select(b => b.Type));
        Assert.Equal([BookingCodesHidden.System, BookingCodesHidden.Error, BookingCodesHidden.Error, BookingCodesHidden.Hidden], (await Service.ReadHiddenBookingsAsync())!.Select(b => b.Type));

        // As BookingsViewModel.ExportToCSV writes the shown bookings.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "bookings.csv");
        await CSVFileWriter.WriteCSV(file, bookings.Select(b => new BookingViewModel(b)).ToList());
        string[] lines = File.ReadAllLines(file);
        // The temp folder is deleted right after reading, before the asserts, so it is removed
        // whether or not they pass.
        Directory.Delete(Path.GetDirectoryName(file)!, true);
        // The file has four lines beyond one line per booking.
        Assert.Equal(4 + bookings.Count, lines.Length);
        Assert.Contains(";L2_1000123;", lines[1]);
        Assert.StartsWith("1;3;", lines[^1]);
        Assert.Contains(";BlockingCard;", lines[^1]);
    }

    [Fact]
    public async Task Date_and_time_set_are_read_back()
    {
        using LockDevice device = await _chain.PlugInAsync("COM37");
        DateTime time = new(2031, 1, 15, 8, 30, 0);

        await Service.SetTimeAsync(time);

        // A one-minute window is allowed, since the lock's clock runs on between setting and
        // reading.
        Assert.InRange(await Service.ReadDateTimeAsync(), time, time.AddMinutes(1));
        // Reading the time also updates CurrentEcoLock.DateTime.
        Assert.InRange(Service.CurrentEcoLock!.DateTime, time, time.AddMinutes(1));
    }

    [Fact]
    public async Task Total_reset_brings_the_lock_back_in_delivery_condition()
    {
        using LockDevice device = await _chain.PlugInAsync("COM38");
        // Changing the site key first moves the lock out of delivery condition, so the reset has
        // something to undo.
        LockConfiguration config = await Service.ReadLockConfigurationAsync(56);
        config.GetItem(SiteKeyGroupId, SiteKeyItemID)!.Value = "1A2B3C4D";
        await Service.WriteLockConfigurationAsync(config);

        await Service.TotalLockReset();

        lock (device.Output)
            Assert.Contains("reboot COM38", device.Output);
        Assert.True(Service.CurrentEcoLock!.IsLockInDeliveryCondition());
        // The reset must also empty the personal locker cards.
        Assert.Empty((await Service.ReadPersonalLockerCardsAsync(56)).cards);
    }

    [Fact]
    public async Task Restart_battery_alarm_reset_and_antenna_adjustment_are_done()
    {
        using LockDevice device = await _chain.PlugInAsync("COM39");
        EcoLockCommunicator before = Service.CurrentSelectedCommunicator!;

        // The restart returns a new communicator for the restarted lock.
        EcoLockCommunicator? after = await Service.RestartLockAsync();
        await Service.ResetBatteryAlarm();
        await Service.DoAntennaAdjustmentAfterDisconnect();

        lock (device.Output)
            Assert.Contains("reboot COM39", device.Output);
        // After the restart the service must not keep using the old communicator. The new one is
        // on the same port in normal protocol.
        Assert.NotEqual(before, after);
        Assert.Equal(("COM39", CommunicationProtocol.Normal), (after!.ComPortName(), after.Protocol));
        // The system bookings gain one entry per job, in the order the jobs were done, after the
        // USBConnected entry.
        Assert.Equal([BookingCodesSystem.USBConnected, BookingCodesSystem.BatteryMgtReset, BookingCodesSystem.AntennaAdjust],
            (await Service.ReadSystemBookingsAsync()).Select(b => b.Type));
    }

    [Fact]
    public async Task Port_on_which_nothing_answers_gives_a_read_error()
    {
        Task<EcoLockChangedEvent> failed = _chain.NextChange(e => e.Exception != null);

        using LockDevice device = _chain.Start("COM40", "--silent");

        // When nothing answers on the port, the service reports a SerialPortReadException and
        // keeps no current lock.
        Assert.IsType<SerialPortReadException>((await failed).Exception);
        Assert.Null(Service.CurrentEcoLock);
    }
}
