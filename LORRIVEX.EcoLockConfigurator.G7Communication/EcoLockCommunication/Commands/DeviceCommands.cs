/*
 * Declares the JSON messages exchanged with the lock for alive checks, device info, master card
 * reads and reset. Each request class carries a CommandName tag, and its reply class carries the
 * same tag with a Result suffix. The classes hold only data. JsonProperty attributes map the
 * lock's short keys, such as SN, FW and CID, onto the properties, so renaming a property leaves
 * the wire format alone while changing an attribute string does not. DeviceInfoResponse and
 * MasterCardResponse also override ToString to give a readable multi-line dump of a reply.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands
{
    /// <summary>
    /// Has no fields, so only the command name is sent to the lock.
    /// </summary>
    [CommandName("GRAlive")]
    public class AliveRequest : IRequest
    {
    }

    [CommandName("GRAliveResult")]
    public class AliveResponse : IResponse
    {
        /// <summary>
        /// Gets or sets the state of the Lock when accepting the command.
        /// </summary>
        public int State { get; set; }
    }

    [CommandName("GRGetInfo")]
    public class DeviceInfoRequest : IRequest
    {
    }

    [CommandName("GRGetInfoResult")]
    public class DeviceInfoResponse : Common.IResponse
    {
        /// <summary>
        /// Has no JsonProperty, so its JSON key is the property name itself, which Newtonsoft
        /// matches case-insensitively when reading.
        /// </summary>
        public bool Login { get; set; }

        [JsonProperty("Name")]
        public string LockName { get; set; }

        /// <summary>
        /// Serial Number of the lock e.g. "L2_1000000" 
        /// </summary>
        [JsonProperty("SN")]
        public string SerialNumber { get; set; }

        [JsonProperty("T")]
        public int LockType { get; set; }

        [JsonProperty("FW")]
        public string FW { get; set; }

        [JsonProperty("HW")]
        public string HW { get; set; }

        [JsonProperty("BL")]
        public string BL { get; set; }

        [JsonProperty("LE")]
        public string LE { get; set; }

        [JsonProperty("U_SN")]
        public string U_SN { get; set; }

        [JsonProperty("MN")]
        public string MN { get; set; }

        [JsonProperty("PD_YEAR")]
        public int PD_YEAR { get; set; }

        [JsonProperty("PD_WEEK")]
        public int PD_WEEK { get; set; }

        /// <summary>
        /// Held as ulong so values across the full unsigned 64-bit range deserialize without
        /// overflow, as with ECS and the LC_ numeric fields below.
        /// </summary>
        [JsonProperty("HWUID")]
        public ulong HWUID { get; set; }

        [JsonProperty("ECS")]
        public ulong ECS { get; set; }

        [JsonProperty("LC_BL")]
        public string LC_BL { get; set; }

        [JsonProperty("LC_FW")]
        public string LC_FW { get; set; }

        [JsonProperty("LC_PT")]
        public ulong LC_PT { get; set; }

        [JsonProperty("LC_HW")]
        public ulong LC_HW { get; set; }

        [JsonProperty("LC_AC")]
        public ulong LC_AC { get; set; }

        /// <summary>
        /// Getting the right StandardReader FW version for 13.56MHz RFID Coding plugs
        /// </summary>
        [JsonProperty("ReaderFW")]
        public string ReaderFW { get; set; }

        /// <summary>
        /// LoRaWAN
        /// </summary>
        [JsonProperty("FW_BLE")]
        public string FW_BLE { get; set; }

        /// <summary>
        /// Head Module (OEM)
        /// </summary>
        [JsonProperty("BLE_FW")]
        public string BLE_FW { get; set; }
       
        /// <summary>
        /// Head Module (OEM)
        /// </summary>
        [JsonProperty("BLE_BL")]
        public string BLE_BL { get; set; }
       
        /// <summary>
        /// Head Module (OEM)
        /// </summary>
        [JsonProperty("BLE_SE")]
        public string BLE_SE { get; set; }

        /// <summary>
        /// Head Module (OEM)
        /// </summary>
        [JsonProperty("BLE_ApplicationsID")]
        public string BLE_ApplicationID { get; set; }

        /// <summary>
        /// Head Module (OEM)
        /// </summary>
        [JsonProperty("BLE_TypeID")]
        public int BLE_TypeID { get; set; }

        /// <summary>
        /// Head Module (OEM)
        /// </summary>
        [JsonProperty("BLE_MAC")]
        public string BLE_MAC { get; set; }

        /// <summary>
        /// 125kHz Reader Chip
        /// </summary>
        [JsonProperty("OKSE_FW")]
        public string OKSE_FW { get; set; }

        /// <summary>
        /// 125kHz Reader Chip
        /// </summary>
        [JsonProperty("OKSE_CPUTYPE")]
        public int OKSE_CPUTYPE { get; set; }

        /// <summary>
        /// Writes one "Name: value" line for each public property found by reflection and skips
        /// properties whose value is null. The int, ulong and bool properties can never be null, so
        /// they are always listed, even at 0 or false. Unset strings are left out. An array value
        /// is written as its elements, each followed by ", ", so {1, 2} gives "Name: 1, 2, " and
        /// then a line break.
        /// </summary>
        public override string ToString()
        {
            // Output order follows GetProperties, which the runtime does not promise to be
            // declaration order.
            var properties = GetType().GetProperties();
            StringBuilder builder = new();

            foreach (var item in properties)
            {
                if (item.GetValue(this) != null)
                {
                    if (item.GetValue(this).GetType().IsArray)
                    {
                        builder.Append(item.Name).Append(": ");
                        Array array = (Array)item.GetValue(this);
                        for (int iter = 0; iter < array.Length; iter++)
                        {
                            builder.Append(array.GetValue(iter)).Append(", ");
                        }
                        builder.AppendLine();
                    }
                    else
                    {
                        builder.Append(item.Name).Append(": ").Append(item.GetValue(this)).AppendLine();
                    }
                }
            }
            return builder.ToString();
        }
    }



    [CommandName("GRReadMaster")]
    public class MasterCardRequest : IRequest
    {
        /// <summary>
        /// CarrierIdentifier is left out of the JSON when null. MasterGroup is an int, so it is
        /// always written, as 0 when not set.
        /// </summary>
        [JsonProperty("MG", NullValueHandling = NullValueHandling.Ignore)]
        public int MasterGroup { get; set; }
        [JsonProperty("CID", NullValueHandling = NullValueHandling.Ignore)]
        public string CarrierIdentifier { get; set; }
    }

    [CommandName("GRReadMasterResult")]
    public class MasterCardResponse : IResponse
    {
        [JsonProperty("values")]
        public List<MasterCardEntry> Configuration { get; set; }

        /// <summary>
        /// Appends each entry's ToString followed by a newline. For example, entries (1, "A") and
        /// (2, "B") give "MG: 1 CID: A\nMG: 2 CID: B\n", and an empty list gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string returnValue = "";
            Configuration.ForEach(element => returnValue += element.ToString() + "\n");
            return returnValue;
        }
        /// <summary>
        /// One element of the reply's "values" array.
        /// </summary>
        public class MasterCardEntry
        {
            [JsonProperty("MG", NullValueHandling = NullValueHandling.Ignore)]
            public int MasterGroup { get; set; }
            [JsonProperty("CID")]
            public string CarrierIdentifier { get; set; }
            public override string ToString()
            {
                return "MG: " + MasterGroup.ToString() + " CID: " + CarrierIdentifier;
            }
        }
    }

    [CommandName("GRReadMastercardRFID")]
    public class MasterCardRFIDRequest : IRequest
    {
    }

    [CommandName("GRReadMastercardRFIDResult")]
    public class MasterCardRFIDResponse : IResponse
    {
        /// <summary>
        /// Read from the key CID. When the lock sends no CID or a null one, it keeps its previous
        /// value, null on a fresh object.
        /// </summary>
        [JsonProperty("CID", NullValueHandling = NullValueHandling.Ignore)]
        public string CID_LSB { get; set; }
        [JsonProperty("State")]
        public int State { get; set; }
    }

    [CommandName("GRReset")]
    public class ResetDeviceRequest : IRequest
    {
        /// <summary>
        /// Mode is omitted from the JSON when null. Delay is an int, so it is always sent, as 0
        /// when not set.
        /// </summary>
        [JsonProperty("Mode", NullValueHandling = NullValueHandling.Ignore)]
        public string Mode { get; set; }

        [JsonProperty("Delay", NullValueHandling = NullValueHandling.Ignore)]
        public int Delay { get; set; }
    }

    [CommandName("GRResetResult")]
    public class ResetDeviceResponse : IResponse
    {
        /// <summary>
        /// Gets or sets the state of the Lock when accepting the command.
        /// </summary>
        public int State { get; set; }
    }
}
