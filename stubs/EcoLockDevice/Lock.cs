// Stands in for the lock (a device): its state (identity, configuration, clock, bookings, cards,
// peripherals) and its answers to the JSON commands {"Command":"<name>","Payload":{...}} + NUL,
// each answered with "<name>Result" (HID secure element requests with their result class name).
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

partial class Lock
{
    private const string Hardware = "1.2.0";
    private const string ReaderFirmware = "1.3.0";
    private const int MaxPersonalCards = 10;
    private const int BleFlashSize = 0x10000;

    private readonly int _type;
    private readonly string _serialNumber;
    private string _firmware;
    private string _bootloader = "1.0.5";
    private readonly int _bleType;
    private readonly bool _hid;
    private readonly string _cardAtReader;
    private TimeSpan _clockOffset;
    private bool _configSession, _configChanged;
    private int _readerBytes = -1, _bleBytes = -1;
    private readonly List<(int[] Gid, string Name)> _groups = new();
    private readonly List<JsonObject> _entries = new();
    private readonly List<JsonObject> _bookings = new(), _errorBookings = new(), _systemBookings = new(), _hiddenBookings = new();
    private readonly List<JsonObject> _personalCards = new();

    public bool InBootloader { get; set; }

    /// <summary>Set by a command that restarts the lock: into its bootloader (true) or normally.</summary>
    public bool? RebootIntoBootloader { get; private set; }

    public Lock(int type, string serialNumber, string firmware, int bleType, bool hid, string cardAtReader)
    {
        (_type, _serialNumber, _firmware, _bleType, _hid, _cardAtReader) = (type, serialNumber, firmware, bleType, hid, cardAtReader);
        _groups.AddRange([([1], "General"), ([1, 1], "Locker"), ([1, 2], "Signals"), ([2], "Device"), ([3], "Security"), ([4], "Master cards")]);
        Entry([1, 1], 1, "Locker number", 2, "1", 1, 9999);
        Entry([1, 1], 2, "Operation mode", 11, "0", 0, 2, new JsonArray("Free locker", "Personal locker", "Reserved locker"));
        Entry([1, 2], 1, "Buzzer", 4, "true");
        Entry([1, 2], 2, "Opening time (s)", 1, "5", 1, 60);
        Entry([2], 1, "Device name", 6, "Locker", 0, 20);
        Entry([2], 2, "Operating hours", 3, "1234", readOnly: true);
        Entry([3], 1, "Site key", 5, "00000000", 8, 8);
        Entry([4], 1, "Master card 1", 5, "0000000000000000", 16, 16);
        Entry([4], 2, "Master card 2", 5, "0000000000000000", 16, 16);

        // What the lock logged before it was plugged in.
        DateTime past = Now.AddDays(-2);
        AddSystemBooking(1, past);
        AddBooking(0x21, _cardAtReader, 4, past.AddHours(1));
        AddBooking(0x20, _cardAtReader, 4, past.AddHours(5));
        AddErrorBooking(1, past.AddHours(6));
        AddBooking(0x99, "0102030405060708", 9, past.AddHours(7));
        AddErrorBooking(17, past.AddHours(8));
        _hiddenBookings.Add(new JsonObject { ["LN"] = LockerNumber, ["CON_NMB"] = _hiddenBookings.Count + 1, ["TYP"] = "Hidden", ["DT"] = Stamp(past.AddHours(9)), ["HLC"] = 3 });
        _personalCards.Add(new JsonObject { ["CID"] = "0A0B0C0D", ["AddedToList"] = Stamp(past), ["IdType"] = 1 });
    }

    private DateTime Now => DateTime.Now + _clockOffset;

    private int LockerNumber => (int)_entries[0]["Val"]!;

    private static string Stamp(DateTime time) => time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    private static bool IsNumber(int type) => type is 1 or 2 or 3 or 9 or 10 or 11;

    private static JsonNode FromText(int type, string text) =>
        type == 4 ? JsonValue.Create(bool.Parse(text)) : IsNumber(type) ? JsonValue.Create(int.Parse(text)) : JsonValue.Create(text);

    private static int[] Ids(JsonNode? node) => node!.AsArray().Select(n => (int)n!).ToArray();

    private void Entry(int[] gid, int item, string name, int type, string def, int min = 0, int max = 0, JsonArray? list = null, bool readOnly = false)
    {
        var entry = new JsonObject { ["GID"] = new JsonArray(gid.Select(g => (JsonNode)g).ToArray()), ["ItemId"] = item, ["Name"] = name, ["T"] = type, ["RO"] = readOnly, ["HelpId"] = _entries.Count + 1 };
        if (max > 0)
        {
            entry["Min"] = min;
            entry["Max"] = max;
        }
        if (list != null)
            entry["ValList"] = list;
        entry["Def"] = def;
        entry["Val"] = FromText(type, def);
        _entries.Add(entry);
    }

    private void AddBooking(int code, string cardId, int cardType, DateTime? at = null) =>
        _bookings.Add(new JsonObject { ["BN"] = _bookings.Count + 1, ["Code"] = code, ["DT"] = Stamp(at ?? Now), ["LN"] = LockerNumber, ["CID"] = cardId, ["Std"] = 2, ["Add_Data"] = "", ["CardType"] = cardType });

    private void AddSystemBooking(int code, DateTime? at = null)
    {
        _systemBookings.Add(new JsonObject { ["LN"] = LockerNumber, ["SLN"] = _systemBookings.Count + 1, ["DT"] = Stamp(at ?? Now), ["SLC"] = code, ["Reps"] = 1 });
        _hiddenBookings.Add(new JsonObject { ["LN"] = LockerNumber, ["CON_NMB"] = _hiddenBookings.Count + 1, ["TYP"] = "System", ["DT"] = Stamp(at ?? Now), ["SLC"] = code });
    }

    private void AddErrorBooking(int code, DateTime? at = null)
    {
        _errorBookings.Add(new JsonObject { ["LN"] = LockerNumber, ["ELN"] = _errorBookings.Count + 1, ["DT"] = Stamp(at ?? Now), ["ELC"] = code, ["REPS"] = 1 });
        _hiddenBookings.Add(new JsonObject { ["LN"] = LockerNumber, ["CON_NMB"] = _hiddenBookings.Count + 1, ["TYP"] = "Error", ["DT"] = Stamp(at ?? Now), ["ELC"] = code });
    }

    /// <summary>Answers each complete command (text up to a NUL) in the input and removes it.</summary>
    public IEnumerable<byte[]> TakeJsonCommands(List<byte> input)
    {
        int end;
        while (RebootIntoBootloader == null && (end = input.IndexOf(0)) >= 0)
        {
            string text = Encoding.ASCII.GetString(input.GetRange(0, end).ToArray());
            input.RemoveRange(0, end + 1);
            // Anything before the command (e.g. a bootloader frame sent while the lock runs its
            // firmware) is noise on the line.
            JsonObject? request = null;
            for (int start = text.IndexOf('{'); request == null && start >= 0; start = text.IndexOf('{', start + 1))
            {
                try
                {
                    request = JsonNode.Parse(text[start..]) as JsonObject;
                }
                catch (JsonException)
                {
                }
            }
            if (request?["Command"] is not JsonValue name || name.GetValueKind() != JsonValueKind.String)
                continue;
            string command = (string)name!;
            JsonObject? payload;
            try
            {
                payload = Answer(command, request["Payload"] as JsonObject ?? new JsonObject());
            }
            catch (Exception e) when (e is InvalidOperationException or FormatException or NullReferenceException)
            {
                payload = new JsonObject { ["State"] = 1 };
            }
            string result = payload == null ? "UnknownCommand"
                : command == "HID_OKSE_RESET_APDU" ? "HID_OKSE_RESET_APDU_Result"
                : command == "HID_OKSE_TRANSMIT_APDU" ? "HID_OKSE_Transmit_APDU_Result"
                : command + "Result";
            yield return Encoding.ASCII.GetBytes(new JsonObject { ["Command"] = result, ["Payload"] = payload ?? new JsonObject { ["Command"] = command } }.ToJsonString() + "\0");
        }
    }

    private static JsonObject State(int state) => new() { ["State"] = state };

    private static JsonObject Values(IEnumerable<JsonObject> values) => new() { ["values"] = new JsonArray(values.Select(v => (JsonNode)v.DeepClone()).ToArray()) };

    private JsonObject? Answer(string command, JsonObject p)
    {
        switch (command)
        {
            case "GRAlive":
                return State(0);
            case "GRGetInfo":
                var info = new JsonObject { ["Login"] = false, ["Name"] = "EcoLock", ["SN"] = _serialNumber, ["T"] = _type, ["FW"] = _firmware, ["HW"] = Hardware, ["BL"] = _bootloader,
                    ["HWUID"] = ulong.Parse(new string(_serialNumber.Where(char.IsAsciiDigit).ToArray())), ["PD_YEAR"] = 2023, ["PD_WEEK"] = 14, ["ReaderFW"] = ReaderFirmware };
                if (_bleType > 0)
                {
                    info["BLE_TypeID"] = _bleType;
                    info["BLE_FW"] = "2.8.1";
                    info["BLE_BL"] = "1.0.0";
                }
                if (_hid)
                {
                    info["OKSE_FW"] = "1.2.3";
                    info["OKSE_CPUTYPE"] = 1;
                }
                return info;
            case "GRGetConfigGroupName":
                return Values(_groups.Select(g => new JsonObject { ["GID"] = new JsonArray(g.Gid.Select(i => (JsonNode)i).ToArray()), ["Name"] = g.Name }));
            case "GRReadConfig":
                int[]? gid = p["GID"] == null ? null : Ids(p["GID"]);
                int item = (int?)p["ItemId"] ?? 0;
                return Values(_entries.Where(e => (gid == null || Ids(e["GID"]).SequenceEqual(gid)) && (item == 0 || (int)e["ItemId"]! == item)));
            case "GRStartConfig":
                _configSession = true;
                return State(0);
            case "GRWriteConfig":
                return State(WriteConfig(Ids(p["GID"]), (int)p["ItemID"]!, p["Val"]));
            case "GREndConfig":
                if (!_configSession)
                    return State(1);
                if (_configChanged)
                    AddBooking(0xB0, "", 0);
                _configSession = _configChanged = false;
                return State(0);
            case "GRGetDateTime":
                return new JsonObject { ["DT"] = Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) };
            case "GRSetDateTime":
                if (!DateTimeOffset.TryParse((string?)p["DT"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                    return State(1);
                // The lock keeps the wall-clock time it is given, without a time zone.
                _clockOffset = time.DateTime - DateTime.Now;
                AddSystemBooking(4);
                return State(0);
            case "GRGetBatBookings":
                return Values(_bookings);
            case "GRGetBatErrorBookings":
                return Values(_errorBookings);
            case "GRGetBatSysBookings":
                return Values(_systemBookings);
            case "GRTimeMachine":
                return Values(_hiddenBookings);
            case "GRReadAuthList":
                string? cid = (string?)p["CID"];
                return Values(_personalCards.Where(c => cid == null || (string)c["CID"]! == cid));
            case "GRLoadAuthList":
                return State(LoadPersonalCard((string?)p["CID"], (int?)p["IdType"] ?? 0));
            case "GRReadMastercardRFID":
                return _cardAtReader == "none" ? State(1) : new JsonObject { ["CID"] = _cardAtReader, ["State"] = 0 };
            case "GRReset":
                RebootIntoBootloader = (string?)p["Mode"] == "B";
                return State(0);
            case "GRInitialize":
                foreach (JsonObject e in _entries.Where(e => !(bool)e["RO"]!))
                    if (Ids(e["GID"]).SequenceEqual([4]) ? (bool?)p["DelM"] ?? true : ((bool?)p["RstL"] ?? true) || ((bool?)p["LdDef"] ?? true))
                        e["Val"] = FromText((int)e["T"]!, (string)e["Def"]!);
                if ((bool?)p["DelALst"] ?? true)
                    _personalCards.Clear();
                AddBooking(0xA0, "", 0);
                AddSystemBooking(5);
                RebootIntoBootloader = false;
                return State(0);
            case "GRAutoAdjAfterUSB":
                AddSystemBooking(23);
                return State(0);
            case "GRBatteryReset":
                AddSystemBooking(16);
                return State(0);
            case "GRGetReaderFWVersion":
                return new JsonObject { ["State"] = 0, ["ReaderFWVersion"] = ReaderFirmware };
            case "GRReaderUpdate":
                if (p["StartDownloadMode"] is JsonObject)
                    _readerBytes = 0;
                if (_readerBytes < 0)
                    return State(1);
                _readerBytes += Convert.FromHexString((string?)p["FWUpdate"]?["FWImageData"] ?? "").Length;
                return State(0);
            case "BLEModuleStartBootloader" or "StartQN90XXBootloader":
                _bleBytes = _bleType > 0 ? 0 : -1;
                return State(_bleType > 0 ? 0 : 1);
            case "BLEModuleUpdate" or "SendQN90XX":
                byte[] block = Convert.FromHexString(((string?)p["Data"] ?? "").TrimEnd('\0'));
                // A block past the end of the radio module's flash is refused.
                if (_bleBytes < 0 || _bleBytes + block.Length > BleFlashSize)
                    return State(1);
                _bleBytes += block.Length;
                // An empty block ends the download into the radio module.
                if (block.Length == 0)
                    Console.WriteLine($"BLE module image received: {_bleBytes} bytes");
                return new JsonObject { ["State"] = 0, ["RespData"] = "" };
            case "HID_OKSE_GET_STATE" or "HID_OKSE_RESET_APDU" or "HID_OKSE_TRANSMIT_APDU":
                var control = new JsonObject { ["State"] = _hid ? 0 : 1, ["SC_State"] = 5, ["ReaderStatus"] = 0 };
                if (_hid && command == "HID_OKSE_RESET_APDU")
                    control["ATR"] = "3B8F8001804F0CA000000306030001000000006A";
                if (_hid && command == "HID_OKSE_TRANSMIT_APDU")
                {
                    // Every well-formed APDU (at least CLA INS P1 P2) is processed: status word 9000.
                    bool wellFormed = Convert.FromHexString((string?)p["HID_OKSE_Control"]?["Data"] ?? "").Length >= 4;
                    control["State"] = wellFormed ? 0 : 1;
                    control["APDU_RSP"] = wellFormed ? "9000" : "6700";
                }
                return new JsonObject { ["TID"] = (int?)p["TID"] ?? 0, ["HID_OKSE_ControlResult"] = control };
            default:
                return null;
        }
    }

    /// <summary>0 = written; 1 = no configuration session; 2 = no such entry; 3 = read-only; 4 = value refused.</summary>
    private int WriteConfig(int[] gid, int item, JsonNode? value)
    {
        JsonObject? entry = _entries.FirstOrDefault(e => Ids(e["GID"]).SequenceEqual(gid) && (int)e["ItemId"]! == item);
        if (!_configSession)
            return 1;
        if (entry == null)
            return 2;
        if ((bool)entry["RO"]!)
            return 3;
        int type = (int)entry["T"]!, min = (int?)entry["Min"] ?? 0, max = (int?)entry["Max"] ?? 0;
        bool valid = value is JsonValue v && (type == 4 ? v.GetValueKind() is JsonValueKind.True or JsonValueKind.False
            : IsNumber(type) ? v.TryGetValue(out int number) && (max == 0 || number >= min && number <= max)
            : v.TryGetValue(out string? text) && (type is not (5 or 22) || text.All(char.IsAsciiHexDigit)) && (max == 0 || text.Length >= min && text.Length <= max));
        if (!valid)
            return 4;
        if (!JsonNode.DeepEquals(entry["Val"], value))
        {
            entry["Val"] = value!.DeepClone();
            _configChanged = true;
        }
        return 0;
    }

    /// <summary>0 = on the list; 1 = not a card id; 2 = list full.</summary>
    private int LoadPersonalCard(string? cid, int idType)
    {
        if (string.IsNullOrEmpty(cid) || !cid.All(char.IsAsciiHexDigit))
            return 1;
        if (_personalCards.Any(c => (string)c["CID"]! == cid))
            return 0;
        if (_personalCards.Count >= MaxPersonalCards)
            return 2;
        _personalCards.Add(new JsonObject { ["CID"] = cid, ["AddedToList"] = Stamp(Now), ["IdType"] = idType });
        return 0;
    }

    /// <summary>Starts again after a restart: in the mode asked for, with no session or download open.</summary>
    public void Reboot()
    {
        InBootloader = RebootIntoBootloader ?? InBootloader;
        RebootIntoBootloader = null;
        _configSession = _configChanged = false;
        _readerBytes = _bleBytes = -1;
        _nextBlock = 0;
    }
}
