using System.Reflection;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Exceptions;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication.Exceptions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication
{
    /// <summary>
    /// Talks to one lock over its serial port, either in the JSON command protocol (Normal) or in
    /// the binary NTG bootloader protocol. Two communicators are equal when they use the same
    /// SerialPortClient.
    /// </summary>
    public class EcoLockCommunicator
    {
        private static readonly JsonSerializerSettings ReplySettings = new() { DateParseHandling = DateParseHandling.None };

        private readonly SerialPortClient _serialPortClient;
        private readonly ILogger<EcoLockCommunicator> _logger;
        private int _hidTransactionId;

        /// <summary>
        /// The protocol a communicator created after the next reconnect starts in; set before the
        /// lock is restarted into another mode.
        /// </summary>
        public static CommunicationProtocol NextExpectedProtocol { get; set; } = CommunicationProtocol.Normal;

        public CommunicationProtocol Protocol { get; private set; }

        public EcoLockCommunicator(SerialPortClient serialPortClient, ILogger<EcoLockCommunicator> logger)
        {
            _serialPortClient = serialPortClient;
            _logger = logger;
            Protocol = NextExpectedProtocol;
        }

        /// <summary>
        /// Sends a JSON command named by the request's CommandName; the reply must carry that name
        /// followed by "Result".
        /// </summary>
        public Task<TResp> SendRequestAsync<TResp, TReq>(TReq request, int timeout = 4000) where TReq : IRequest where TResp : IResponse
        {
            string command = request.GetType().GetCustomAttribute<CommandNameAttribute>()!.Name;
            return SendEnvelopeAsync<TResp>(command, request, command + "Result", timeout);
        }

        /// <summary>
        /// Sends a HID secure element request inside the JSON protocol, named by its type, with the
        /// next transaction id; the reply is named by the result type and must echo the id.
        /// </summary>
        public async Task<TResp> SendHidRequestAsync<TResp, TReq>(TReq request, int timeout = 4000) where TReq : IHidRequest where TResp : IHidResponse
        {
            request.TID = Interlocked.Increment(ref _hidTransactionId);
            TResp response = await SendEnvelopeAsync<TResp>(request.GetType().Name, request, typeof(TResp).Name, timeout).ConfigureAwait(false);
            if (response.TID != request.TID)
                throw new SerialPortReadException($"{this}: reply TID {response.TID} does not match request TID {request.TID}");
            return response;
        }

        /// <summary>
        /// Sends one NTG frame and parses the framed reply; NTGCommand checks its length and CRC.
        /// </summary>
        public async Task<TResp> SendNtgRequestAsync<TResp, TReq>(TReq request, int timeout) where TReq : INtgRequest where TResp : INtgResponse
        {
            byte[] reply = await _serialPortClient.SendByteArrayAsync(request.ToByteArray(true), timeout).ConfigureAwait(false);
            return (TResp)(INtgResponse)new NTGCommand(reply);
        }

        /// <summary>
        /// Finds out which protocol the lock speaks, trying the expected one first: GRAlive in JSON,
        /// device info (0x0800) in NTG. Throws LockIsInErrorStateException when the lock answers
        /// GRAlive with a state other than 0, and the last failure when neither protocol answers.
        /// </summary>
        public async Task ValidateProtocol()
        {
            CommunicationProtocol expected = Protocol;
            try
            {
                await ProbeAsync(expected).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not LockIsInErrorStateException)
            {
                _logger.LogDebug(ex, $"{this}: no answer in {expected} protocol");
                await ProbeAsync(expected == CommunicationProtocol.NTG ? CommunicationProtocol.Normal : CommunicationProtocol.NTG).ConfigureAwait(false);
            }
            _logger.LogInformation($"{this}: lock speaks {Protocol}");
        }

        private async Task ProbeAsync(CommunicationProtocol protocol)
        {
            if (protocol == CommunicationProtocol.NTG)
            {
                await SendNtgRequestAsync<NTGCommand, NTGCommand>(new NTGCommand((ushort)NTGCommandCodes.GetDeviceInformation), 4000).ConfigureAwait(false);
                Protocol = CommunicationProtocol.NTG;
                return;
            }
            AliveResponse alive = await SendRequestAsync<AliveResponse, AliveRequest>(new AliveRequest()).ConfigureAwait(false);
            Protocol = CommunicationProtocol.Normal;
            if (alive.State != 0)
                throw new LockIsInErrorStateException($"{this}: lock reports state {alive.State}");
        }

        private async Task<TResp> SendEnvelopeAsync<TResp>(string command, object payload, string resultCommand, int timeout)
        {
            string requestString = JsonConvert.SerializeObject(new Envelope { Command = command, Payload = JToken.FromObject(payload) });
            _logger.LogDebug($"{this}: send {requestString}");
            string responseString = await _serialPortClient.SendCommandAsync(requestString, timeout).ConfigureAwait(false);
            _logger.LogDebug($"{this}: received {responseString}");
            Envelope response = JsonConvert.DeserializeObject<Envelope>(responseString, ReplySettings);
            if (response?.Command != resultCommand)
                throw new SerialPortReadException($"{this}: expected {resultCommand} but received {response?.Command}");
            return response.Payload.ToObject<TResp>()!;
        }

        public string ComPortName() => _serialPortClient.ComPortName();

        public override bool Equals(object? obj) => obj is EcoLockCommunicator other && _serialPortClient.Equals(other._serialPortClient);

        public override int GetHashCode() => _serialPortClient.GetHashCode();

        public override string ToString() => _serialPortClient.ToString();
    }
}
