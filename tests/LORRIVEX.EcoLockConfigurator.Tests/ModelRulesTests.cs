using LiteDB;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Xunit;
using static LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.HidSeFirmwareContainer;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// Rules of the model the jobs rest on: a configuration survives the JSON clone and the LiteDB
/// mapping, its value-free hash follows the structure only, unknown booking codes become Unknown,
/// and only a well-formed HID SE file is accepted.
/// </summary>
public class ModelRulesTests
{
    private const string Groups = """[{"GID":[1],"Name":"General"},{"GID":[1,1],"Name":"Locker"},{"GID":[3],"Name":"Security"}]""";
    private const string Items = """
        [{"GID":[1,1],"ItemId":1,"Name":"Lock number","T":2,"Val":5},
         {"GID":[1,1],"ItemId":2,"Name":"Mode","T":11,"Val":1,"ValList":["Free","Personal"]},
         {"GID":[3],"ItemId":1,"Name":"Site key","T":5,"Val":"00000000"}]
        """;

    private static LockConfiguration Read(string groups, string items) => CommandModelMapper.GetConfigurationFromResponse(
        new JObject { ["values"] = JArray.Parse(groups) }.ToObject<ConfigurationGroupResponse>(),
        new JObject { ["values"] = JArray.Parse(items) }.ToObject<ConfigurationResponse>(), 7);

    [Fact]
    public void Configuration_survives_json_clone_and_litedb_mapping()
    {
        LockConfiguration config = Read(Groups, Items);
        var mapper = new BsonMapper();

        foreach (LockConfiguration copy in new[] { config.Clone(), mapper.ToObject<LockConfiguration>(mapper.ToDocument(config)) })
        {
            Assert.Equal(config, copy);
            Assert.Equal(config.GetHashCodeWithoutValues(), copy.GetHashCodeWithoutValues());
            Assert.Equal("Personal", (string)copy.GetItem(new[] { 1, 1 }, 2)!.PossibleValues[copy.GetItem(new[] { 1, 1 }, 2)!.Value]);
        }
    }

    [Fact]
    public void Value_free_hash_ignores_values_and_order_but_not_structure()
    {
        LockConfiguration config = Read(Groups, Items);
        LockConfiguration reordered = Read(
            new JArray(JArray.Parse(Groups).Reverse()).ToString(),
            new JArray(JArray.Parse(Items).Reverse()).ToString().Replace("\"00000000\"", "\"12345678\""));
        LockConfiguration extended = Read(Groups, Items[..^1] + """,{"GID":[3],"ItemId":2,"Name":"Key 2","T":5,"Val":""}]""");

        Assert.Equal(config.GetHashCodeWithoutValues(), reordered.GetHashCodeWithoutValues());
        Assert.NotEqual(config.GetHashCodeWithoutValues(), extended.GetHashCodeWithoutValues());
        Assert.NotEqual(config.PropertyGroups[3], reordered.PropertyGroups[3]);
    }

    [Fact]
    public void Booking_codes_the_enums_do_not_define_become_Unknown()
    {
        Assert.Equal(BookingCode.BlockingCard, BookingCodesParser.Parse(0x99));
        Assert.Equal(BookingCode.Unknown, BookingCodesParser.Parse(0x30));
        Assert.Equal(CardType.Default, CardTypeParser.Parse(0x50));
        Assert.Equal(BookingCodesError.Unknown, BookingCodesErrorParser.Parse(99));
        Assert.Equal(BookingCodesSystem.Unknown, BookingCodesSystemParser.Parse(-1));
        Assert.Equal(BookingCodesHidden.System, BookingCodesHiddenParser.Parse("2"));
        Assert.Equal(BookingCodesHidden.Unknown, BookingCodesHiddenParser.Parse("7"));
        Assert.Equal(BookingCodesHidden.Unknown, BookingCodesHiddenParser.Parse(null));
    }

    [Fact]
    public async Task Hid_se_file_is_split_into_its_parts_and_anything_else_is_refused()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var helper = new HidUpdateHelper(NullLogger<HidUpdateHelper>.Instance);
        string good = Path.Combine(folder, "se.enc"), cut = Path.Combine(folder, "cut.enc"), text = Path.Combine(folder, "text.enc");
        byte[] records = { 0x12, 0, 2, 0xA0, 0x01, 0x10, 0, 1, 0xB0, 0x13, 0, 1, 0x90 };
        File.WriteAllBytes(good, records);
        File.WriteAllBytes(cut, records[..^1]);
        File.WriteAllText(text, "Firmware version: 1.0");

        HidSeFirmwareContainer container = await helper.ReadHIDSEencFileData(good);
        Assert.Equal(new byte[] { 0xA0, 0x01 }, container.GetNextSnmpData(out var tag, out _));
        Assert.Equal(new byte[] { 0x90 }, container.GetNextSnmpData(out tag, out _));
        Assert.Equal(TAG_TYPE.TAG_TYPE_SNMP_RESP, tag);
        Assert.Equal(new byte[] { 0xB0 }, container.GetNextApduData(out _, out _));
        await Assert.ThrowsAsync<NotSupportedException>(() => helper.ReadHIDSEencFileData(cut));
        await Assert.ThrowsAsync<NotSupportedException>(() => helper.ReadHIDSEencFileData(text));
        Directory.Delete(folder, true);
    }
}
