/*
 * These tests check three rules of the serial link and need no connected lock chain. The two port
 * tests build a FakeLock, send one request through its EcoLockCommunicator and inspect the reply
 * or the exception. The third test only serializes a WriteConfigurationRequest. In FakeLock, a
 * background loop reads the lock side one byte at a time. It gives the bytes gathered since the
 * last reply to the test's answer callback. The callback decides when a request is complete and
 * what to send back.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.WriteConfiguration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication.Exceptions;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// Rules of the serial link: NTG framing with escaped bytes and the JSON reply name. The lock side
/// is a socat pseudo-terminal pair driven by the test.
/// </summary>
public class CommunicationRulesTests
{
    [Fact]
    public async Task Ntg_reply_holding_escaped_esc_and_etx_arrives_whole()
    {
        // The payload holds 1B 03 and 1B 1B 03 inside the data. If the reader took either sequence
        // as the end of the frame, the reply would come back cut short and the assert below would
        // fail.
        byte[] payload = { 0x01, 0x1B, 0x03, 0x1B, 0x1B, 0x03, 0x02 };
        // Nothing is answered until the received bytes end in 1B 03. Until then the callback
        // returns null and the bytes keep gathering.
        using var fakeLock = new FakeLock(received =>
            received.Length >= 2 && received[^2] == 0x1B && received[^1] == 0x03
                ? new NTGCommand(0x0800, payload) { IsRequest = false }.ToByteArray(true)
                : null);

        NTGCommand reply = await fakeLock.Communicator.SendNtgRequestAsync<NTGCommand, NTGCommand>(new NTGCommand(0x0800), 10000);

        Assert.Equal(payload, reply.Data);
    }

    [Fact]
    public async Task Json_reply_with_another_command_name_is_rejected()
    {
        // The callback replies once the request ends in a zero byte. The reply is a
        // zero-terminated JSON object whose Command is GRResetResult, so its name does not match
        // the alive request.
        using var fakeLock = new FakeLock(received =>
            received[^1] == 0 ? Encoding.ASCII.GetBytes("{\"Command\":\"GRResetResult\",\"Payload\":{\"State\":0}}\0") : null);

        // A well-formed JSON reply with the wrong command name must fail the read rather than be
        // taken as an AliveResponse.
        await Assert.ThrowsAsync<SerialPortReadException>(() =>
            fakeLock.Communicator.SendRequestAsync<AliveResponse, AliveRequest>(new AliveRequest(), 10000));
    }

    [Fact]
    public void Decimal_configuration_value_is_written_as_Val()
    {
        var request = new WriteConfigurationRequest { GroupId = new[] { 1 }, ItemId = 1, Type = ConfigurationValueType.DECIAML, Value = "1.5" };

        // The serialized object must carry the value under the key Val.
        Assert.Equal("1.5", (string?)JToken.FromObject(request)["Val"]);
    }

    /// <summary>
    /// A pseudo-terminal pair: the program's side is COM&lt;n&gt; in a temp folder, the test answers
    /// on the other side whenever answer returns bytes for what arrived so far.
    /// </summary>
    private sealed class FakeLock : IDisposable
    {
        /// <summary>
        /// Each FakeLock gets a fresh temp folder, so its COM41 and lock links do not clash with
        /// another instance.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("comm-rules").FullName;
        private readonly Process _socat;
        private readonly SerialPort _lockSide;
        private readonly SerialPortClient _client;

        public EcoLockCommunicator Communicator { get; }

        public FakeLock(Func<byte[], byte[]?> answer)
        {
            string port = Path.Combine(_folder, "COM41"), lockPort = Path.Combine(_folder, "lock");
            // The two pseudo-terminals are linked with raw,echo=0. Bytes therefore pass unaltered,
            // and nothing written is echoed back to the writer.
            _socat = Process.Start("socat", $"pty,link={port},raw,echo=0 pty,link={lockPort},raw,echo=0");
            // The folder is polled every 50 ms until both links exist. The assert fails the test
            // after 20 seconds.
            for (var watch = Stopwatch.StartNew(); !(File.Exists(port) && File.Exists(lockPort)); Thread.Sleep(50))
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "socat did not create the ports");
            _lockSide = new SerialPort(lockPort, 115200);
            _lockSide.Open();
            Task.Run(() =>
            {
                var received = new List<byte>();
                while (_lockSide.IsOpen)
                {
                    received.Add((byte)_lockSide.ReadByte());
                    // The callback always sees every byte since the last reply. After a reply the
                    // list is cleared, so the next request is judged on its own bytes.
                    byte[]? reply = answer(received.ToArray());
                    if (reply != null)
                    {
                        _lockSide.Write(reply, 0, reply.Length);
                        received.Clear();
                    }
                }
            });
            // The program side opens the COM41 link, as if it were a real port.
            _client = new SerialPortClient(port, NullLogger<SerialPortClient>.Instance);
            Communicator = new EcoLockCommunicator(_client, NullLogger<EcoLockCommunicator>.Instance);
        }

        public void Dispose()
        {
            // The client is closed first, then the lock side, then socat is killed. socat is
            // waited for before the folder holding its links is deleted.
            _client.ClosePort();
            _lockSide.Close();
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }
}
