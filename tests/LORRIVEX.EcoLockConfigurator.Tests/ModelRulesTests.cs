/*
 * Builds lock configurations from JSON group and item lists through the mapper used for
 * read-configuration responses, then checks how the value-free hash, equality and the Mode
 * property behave. Each test calls Read on the constant lists, sometimes after editing their text,
 * so that each variant differs from the base configuration in exactly one way.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// Rules of the model the jobs rest on: a configuration's value-free hash follows its structure
/// only, while its equality also compares the values.
/// </summary>
public class ModelRulesTests
{
    private const string Groups = """[{"GID":[1],"Name":"General"},{"GID":[1,1],"Name":"Locker"},{"GID":[3],"Name":"Security"}]""";
    private const string Items = """
        [{"GID":[1,1],"ItemId":1,"Name":"Lock number","T":2,"Val":5},
         {"GID":[1,1],"ItemId":2,"Name":"Mode","T":11,"Val":1},
         {"GID":[3],"ItemId":1,"Name":"Site key","T":5,"Val":"00000000"}]
        """;

    /// <summary>
    /// Read wraps each array under a "values" key so it deserializes into the response types; the
    /// trailing 7 is passed to the mapper unchanged.
    /// </summary>
    private static LockConfiguration Read(string groups, string items) => CommandModelMapper.GetConfigurationFromResponse(
        new JObject { ["values"] = JArray.Parse(groups) }.ToObject<ConfigurationGroupResponse>(),
        new JObject { ["values"] = JArray.Parse(items) }.ToObject<ConfigurationResponse>(), 7);

    [Fact]
    public void Value_free_hash_ignores_values_and_order_but_not_structure()
    {
        LockConfiguration config = Read(Groups, Items);
        // Both lists are reversed and only the group 3 item's value text is replaced, so the
        // structure stays the same while one value differs.
        LockConfiguration reordered = Read(
            new JArray(JArray.Parse(Groups).Reverse()).ToString(),
            new JArray(JArray.Parse(Items).Reverse()).ToString().Replace("\"00000000\"", "\"12345678\""));
        // Items[..^1] cuts off the closing bracket so that one more item, ItemId 2 in group 3, can
        // be appended before the array is closed again.
        LockConfiguration extended = Read(Groups, Items[..^1] + """,{"GID":[3],"ItemId":2,"Name":"Key 2","T":5,"Val":""}]""");

        Assert.Equal(config.GetHashCodeWithoutValues(), reordered.GetHashCodeWithoutValues());
        Assert.NotEqual(config.GetHashCodeWithoutValues(), extended.GetHashCodeWithoutValues());
        // Group 3 holds the changed value, so its equality must see a difference that the
        // value-free hash ignored.
        Assert.NotEqual(config.PropertyGroups[3], reordered.PropertyGroups[3]);
    }

    [Fact]
    public void Clone_is_found_in_a_hash_set_of_its_original()
    {
        LockConfiguration config = Read(Groups, Items);

        // The lookup only succeeds if the clone has the same hash code and compares equal to the
        // original, so this one check covers both.
        Assert.True(new HashSet<LockConfiguration> { config }.Contains(config.Clone()));
    }

    [Fact]
    public void Mode_of_a_configuration_without_the_operation_mode_item_is_empty()
    {
        // Item 2 is renumbered to 3, so the configuration no longer has item 2 but still has the
        // same number of items.
        var ecoLock = new EcoLock(EcoLockStatus.Normal) { Configuration = Read(Groups, Items.Replace("\"ItemId\":2", "\"ItemId\":3")) };

        Assert.Equal("", ecoLock.Mode);
    }
}
