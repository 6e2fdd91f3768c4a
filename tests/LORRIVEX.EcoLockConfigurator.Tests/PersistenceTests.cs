/*
 * Covers three persistence paths with one small configuration built by Config: the
 * PersistenceManager library stored in a LiteDB file, file import and export through
 * ConfigFileImportExport, and CSV text from CSVFileWriter. Every test works in its own temporary
 * directory, which Dispose deletes. The library test also opens the database file directly to
 * count the stored configurations after the manager's deletes.
 */
using System.Security;
using LiteDB;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.Persistence;
using LORRIVEX.EcoLockConfigurator.Persistence.CustomAttributes;
using LORRIVEX.EcoLockConfigurator.Persistence.Entities;
using LORRIVEX.EcoLockConfigurator.Persistence.Exceptions;
using LORRIVEX.EcoLockConfigurator.Settings;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// The configuration library in LiteDB, configuration files (.json and legacy
/// .gatconfig) and the CSV export of the auto-mode history (bookings: LockJobsTests).
/// </summary>
public class PersistenceTests : IDisposable
{
    private const string Groups = """[{"GID":[1],"Name":"General"},{"GID":[1,1],"Name":"Locker"}]""";
    /// <summary>
    /// These are the same two groups as Groups, with ids written as hex digits, two per level, so
    /// "0101" matches [1,1]; the legacy test relies on the two lists mapping to equal
    /// configurations.
    /// </summary>
    private const string HexGroups = """[{"GID":"01","Name":"General"},{"GID":"0101","Name":"Locker"}]""";
    private const string Items = """[{"GID":[1,1],"ItemId":1,"Name":"Lock number","T":2,"Val":5},{"GID":[1,1],"ItemId":2,"Name":"Operating Mode","T":11,"Val":1,"ValList":["Free","Personal"]}]""";

    private readonly string _dir = Directory.CreateTempSubdirectory("persistence").FullName + "/";

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Calling Config twice with one name gives equal configurations, which the asserts compare
    /// against loaded or parsed copies; 51 is passed as the mapper's last argument.
    /// </summary>
    private static LockConfiguration Config(string name)
    {
        var config = CommandModelMapper.GetConfigurationFromResponse(new JObject { ["values"] = JArray.Parse(Groups) }.ToObject<ConfigurationGroupResponse>(),
            new JObject { ["values"] = JArray.Parse(Items) }.ToObject<ConfigurationResponse>(), 51);
        config.ConfigurationDescription = name;
        return config;
    }

    [Fact]
    public void Library_saves_renames_moves_and_deletes_configurations()
    {
        var library = new PersistenceManager(NullLogger<PersistenceManager>.Instance,
            Options.Create(new AppConfig { ApplicationData = _dir, DatabaseName = "library.db" }));
        // LoadFolder without an argument returns the root folder, whose Id is the parent for
        // top-level inserts.
        int root = library.LoadFolder().Id;
        library.InsertFolder(root, new ConfigurationFolder { Name = "Hall A" });
        library.InsertConfiguration(root, new ConfigurationContainer(Config("first")));
        library.InsertConfiguration(root, new ConfigurationContainer(Config("second")));
        int folder = library.LoadFolder().ChildFolders.Single().Id;
        library.InsertFolder(folder, new ConfigurationFolder { Name = "Row 1" });
        int sub = library.LoadFolder(folder).ChildFolders.Single().Id;
        // A folder cannot be moved into itself or into one of its own descendants; both cases
        // throw ArgumentException.
        Assert.Throws<ArgumentException>(() => library.MoveFolder(folder, sub)); // into its own subfolder
        Assert.Throws<ArgumentException>(() => library.MoveFolder(folder, folder));

        var first = library.LoadFolder().Configurations.Single(c => c.Name == "first");
        first.Name = "renamed";
        // The rename is saved before the move; the asserts below check both the new name and the
        // new parent.
        library.UpdateConfiguration(first);
        library.MoveConfiguration(first.Id, folder);

        Assert.Equal("second", library.LoadFolder().Configurations.Single().Name);
        var moved = library.LoadFolder(folder).Configurations.Single();
        Assert.Equal("renamed", moved.Name);
        // The stored configuration, including the ValList strings checked next, must equal a
        // freshly built one with the same name.
        Assert.Equal(Config("renamed"), moved.Configuration);
        Assert.Equal("Personal", (string)moved.Configuration.GetItem([1, 1], 2)!.PossibleValues[1]);
        // A second configuration with an existing name in the same folder is rejected.
        Assert.Throws<NameAlreadyExistsException>(() => library.InsertConfiguration(folder, new ConfigurationContainer(Config("renamed"))));

        library.DeleteConfiguration(library.LoadFolder().Configurations.Single().Id);
        library.DeleteFolder(folder);
        Assert.Empty(library.LoadFolder().Configurations);
        Assert.Empty(library.LoadFolder().ChildFolders);
        // Opening the file directly counts the stored documents instead of relying on the
        // manager's view of them.
        using var db = new LiteDatabase(_dir + "library.db");
        Assert.Equal(0, db.GetCollection("configurations").Count()); // the folder took its configuration with it
    }

    [Fact]
    public void Configuration_files_round_trip_as_json_and_legacy_gatconfig_is_read()
    {
        var files = new ConfigFileImportExport(NullLogger<ConfigFileImportExport>.Instance);
        var config = Config("Hall A");
        // Export followed by parse must return an equal configuration that keeps the GUID and the
        // description.
        files.ExportConfigurations(config, _dir + "hall.json");
        var parsed = files.ParseConfiguration(_dir + "hall.json");
        Assert.Equal(config, parsed);
        Assert.Equal((config.GUID, "Hall A"), (parsed.GUID, parsed.ConfigurationDescription));

        // With the triple-dollar raw string the JSON braces stay literal, and {{{Items}}} inserts
        // the item list.
        string envelope = $$$"""{"Command":"GRReadConfigResult","Payload":{"values":{{{Items}}}}}""";
        // Gatconfig escapes the envelope and the hex groups as XML text; the description element
        // is passed in so that one variant can leave it out.
        string Gatconfig(string description) => $"<gatconfig><devicemodelid>51</devicemodelid>{description}<configuration>{SecurityElement.Escape(envelope)}</configuration>" +
                                                $"<configurationgroupnames>{SecurityElement.Escape(HexGroups)}</configurationgroupnames></gatconfig>";
        File.WriteAllText(_dir + "old.gatconfig", Gatconfig("<description>Old hall</description>"));
        var legacy = files.ParseConfiguration(_dir + "old.gatconfig");
        Assert.Equal(Config("Old hall"), legacy);
        Assert.Equal("Old hall", legacy.ConfigurationDescription);

        // A legacy file without a description element is refused with FileParsingException.
        File.WriteAllText(_dir + "broken.gatconfig", Gatconfig(""));
        Assert.Throws<FileParsingException>(() => files.ParseConfiguration(_dir + "broken.gatconfig"));
        File.Copy(_dir + "hall.json", _dir + "hall.txt");
        // The same JSON content under a .txt name is rejected, so the format is chosen by file
        // extension.
        Assert.Throws<ArgumentException>(() => files.ParseConfiguration(_dir + "hall.txt"));
    }

    private class HistoryRow
    {
        /// <summary>
        /// CSVHeader sets the column name; Row has no attribute, and the second assert shows that
        /// only LockerNumber is written.
        /// </summary>
        [CSVHeader(Name = "LockerNumber")] public string LockNumber { get; set; }
        public int Row { get; set; } // no CSV column
    }

    [Fact]
    public void Auto_mode_history_csv_numbers_rows_and_names_the_operating_mode()
    {
        var rows = new List<HistoryRow> { new() { LockNumber = "5" }, new() { LockNumber = "?" } };
        // Both flags true add a Number column counting rows from 1 and leave out the blank lines;
        // the value rows are appended as name;value lines.
        string csv = CSVFileWriter.GetCSVString(rows, true, true)
                     + CSVFileWriter.GetCSVStringFromValues(["Operating Mode", "1"]) + CSVFileWriter.GetCSVStringFromValues(["Lock number", "5"]);

        // Every field ends with ";" and every line with CRLF; the Operating Mode value 1 is
        // written as the mode's name, not as the number.
        Assert.Equal("Number;LockerNumber;\r\n1;5;\r\n2;?;\r\nOperating Mode;PersonalLocker_ProgrammingCard;\r\nLock number;5;\r\n", csv);
        // With the default flags, three empty lines come before the header and no Number column is
        // written.
        Assert.Equal("\r\n\r\n\r\nLockerNumber;\r\n5;\r\n?;\r\n", CSVFileWriter.GetCSVString(rows)); // with the (empty) basic-data part, as bookings
    }
}
