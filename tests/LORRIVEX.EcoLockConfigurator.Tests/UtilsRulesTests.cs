/*
 * Checks one firmware-version rule of EcoLockTypeConverter and the bookkeeping of SettingsSection
 * through Section, a minimal subclass that creates plain sections and settings. Each test builds
 * its own root, so no state carries over between tests.
 */
using LORRIVEX.Core.Entities;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// Rules of the helpers and settings the jobs rest on: firmware versions with build metadata and
/// the settings tree that tracks its edits.
/// </summary>
public class UtilsRulesTests
{
    /// <summary>
    /// Section supplies the two factory methods that SettingsSection calls when it adds subsections
    /// and settings, and it passes on the base class's logger.
    /// </summary>
    private class Section() : SettingsSection(NullLogger<SettingsSection>.Instance)
    {
        protected override SettingsSection CreateSettingsSection(int id, string name, string caption, string description) =>
            new Section { Id = id, Name = name, Caption = caption, Description = description };

        protected override Setting CreateSetting(int id, string name, string caption, string description, string value) =>
            new Setting(_logger, id, name, value, caption, description);
    }

    [Fact]
    public void Firmware_with_build_metadata_takes_the_new_ble_commands()
    {
        // The version has build metadata after "+", and the rule must still return true for lock
        // type 56.
        Assert.True(EcoLockTypeConverter.BLEUpdateUseNewCommandDecider(56, "2.8.3+build.7"));
    }

    [Fact]
    public void Duplicate_subsection_is_stored_beside_one_sharing_its_prefix()
    {
        var root = new Section();
        root.AddSubSection(1, "Db", "", "");
        // DbCache starts with "Db", so a lookup that matched by prefix would confuse it with Db.
        root.AddSubSection(2, "DbCache", "", "");

        Assert.NotNull(root.AddSubSection(3, "Db", "", ""));
        // Index 2 selects the second section named Db, which is the one added with id 3.
        Assert.Equal(3, root.GetSettingsSection("Db", 2).Id);
    }

    [Fact]
    public void Section_stays_changed_after_editing_a_defaulted_setting_and_reading_a_default()
    {
        var root = new Section();
        root.SetStringSetting("Port", "COM2");
        Assert.True(root.IsChanged);

        // Save clears the changed flag; after that, a new int setting and a string read with a
        // default must leave the section marked as changed.
        root.Save();
        root.SetIntSetting("Baud", 9600);
        root.GetStringSetting("Language", "en");
        Assert.True(root.IsChanged);
    }
}
