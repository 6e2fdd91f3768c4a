/*
 * Wraps one serial port and runs one request/response exchange on it at a time. Each send takes a
 * one-slot semaphore, opens the port if needed, clears both buffers and writes. It then allows up
 * to three 100 ms polls for the output to drain and waits for the DataReceived handler to signal
 * that data has arrived. Text commands are sent as null-terminated ASCII and read back up to the
 * next null. Byte commands are read by a framing handler that keeps the bytes between a tag+start
 * pair and a tag+end pair. State shared with the event handlers is meaningful only while the send
 * semaphore is held.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication.Exceptions;
using Microsoft.Extensions.Logging;
using System.IO.Ports;
using System.Text;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication
{
    public class SerialPortClient
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Line settings used for every client: 115200 baud, 8 data bits, no parity and one stop
        /// bit. DEFAULT_TIMEOUT, in ms, is both the port timeout and the minimum wait per exchange.
        /// </summary>
        private const Parity DEFAULT_PARITY = Parity.None;
        private const StopBits DEFAULT_STOP = StopBits.One;
        private const int DEFAULT_DATABITS = 8;
        private const int DEFAULT_BAUDRATE = 115200;
        private const int DEFAULT_TIMEOUT = 4000;

        private readonly SerialPort _serialPort;

        /// <summary>
        /// Set just before a write and cleared by the first DataReceived event or by the send's
        /// finally block. It lets SerialPortDataReceived release _waitReceiveSemaphore only once
        /// per exchange.
        /// </summary>
        private bool _waitingForSemaphore;
        /// <summary>
        /// Serializes ReadIntoByteArrayBuffer, which runs both when ReadByteArray calls it directly
        /// and when the port raises its data event.
        /// </summary>
        private SemaphoreSlim _enterReadIntoByteArraySemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Lets only one exchange run at a time across SendCommandAsync and SendByteArrayAsync.
        /// </summary>
        private readonly SemaphoreSlim _sendReceiveSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Starts at zero with a maximum of one, so it works as a signal. The first data event of
        /// an exchange releases it, and the send awaits it once after writing.
        /// </summary>
        private readonly SemaphoreSlim _waitReceiveSemaphore = new SemaphoreSlim(0, 1);

        /// <summary>
        /// Framing state for the current byte read. ReadByteArray replaces it on each call, and
        /// ReadIntoByteArrayBuffer updates it.
        /// </summary>
        private ByteReceiveContainer _currentReceiveContainer;

        /// <summary>
        /// Only configures the port; OpenSerialPort opens it on the first send.
        /// SerialPortDataReceived stays subscribed for the client's lifetime.
        /// </summary>
        public SerialPortClient(string comPort, ILogger<SerialPortClient> logger)
        {
            _logger = logger;

            _serialPort = new SerialPort(comPort, DEFAULT_BAUDRATE, DEFAULT_PARITY, DEFAULT_DATABITS, DEFAULT_STOP);
            _serialPort.DataReceived += SerialPortDataReceived;
            _serialPort.ReadTimeout = DEFAULT_TIMEOUT;
            _serialPort.WriteTimeout = DEFAULT_TIMEOUT;
            _serialPort.ReadBufferSize = 4096;
        } 

        /// <summary>
        /// Sends requestString as null-terminated ASCII and returns the text received up to the
        /// next null. Any timeout below 4000 ms is raised to 4000. For example, a call with timeout
        /// 1000 still waits 4000 ms for the first data and also uses 4000 as the ReadTimeout.
        /// </summary>
        public async Task<string> SendCommandAsync(string requestString, int timeout = DEFAULT_TIMEOUT)
        {
			// The semaphore is taken before the try block, so the Release in finally runs only
			// after it is owned.
			await _sendReceiveSemaphore.WaitAsync().ConfigureAwait(false);
			if (timeout < DEFAULT_TIMEOUT)
			{
                timeout = DEFAULT_TIMEOUT;
			}
            var responseString = "";

			try
			{
				OpenSerialPort();

				// Discarding stale input first keeps bytes left over from an earlier exchange out
				// of this response.
				_serialPort.DiscardInBuffer();
				_serialPort.DiscardOutBuffer();

				var requestBytes = Encoding.ASCII.GetBytes(requestString + '\0');
				try
				{
					// The flag is set before Write, so a reply that arrives while the write is
					// still running can still signal the wait below.
					_waitingForSemaphore = true;
					_serialPort.Write(requestBytes, 0, requestBytes.Length);
				}
				catch (Exception e)
				{
					_logger.LogError(e, "Error writing on serial port; " + _serialPort.PortName);
					throw new SerialPortWriteException("Error writing on serial port", e);
				}

				var count = 0;

				// Polls at most three times, 100 ms apart. The output buffer therefore gets about
				// 300 ms to drain before the write counts as incomplete.
				while (count < 3 && _serialPort.BytesToWrite > 0)
				{
					Thread.Sleep(100);
					count += 1;
				}

				if (_serialPort.BytesToWrite > 0)
				{
					throw new SerialPortWriteException("Not all bytes were written");
				}
				else
				{
					if (count > 0)
					{
						_logger.LogDebug("Waited " + (count * 100) + "ms until all bytes were written");
					}
				}

				// Fails only when the signal times out and nothing is buffered. If bytes arrived
				// but no signal came, the read still goes ahead.
				if (!await _waitReceiveSemaphore.WaitAsync(timeout).ConfigureAwait(false) && (_serialPort.BytesToRead <= 0))
				{
					_logger.LogDebug("No data received from device " + _serialPort.PortName);
					_logger.LogDebug("Following data were send: \n\r" + requestString + '\0');
					throw new SerialPortReadException("No data received from serial port; " + _serialPort.PortName, new TimeoutException());
				}
				else
				{
					try
                    {
                        // ReadTo blocks until a null arrives or this timeout passes. The null
                        // itself is consumed and is not part of the returned string.
                        _serialPort.ReadTimeout = timeout;
                        responseString = _serialPort.ReadTo(new String(new char[] { '\0' }));
						responseString.Replace('\0', ' '); 
                    }
                    catch (Exception e)
					{
						_logger.LogError(e, "Error reading from serial port; " + _serialPort.PortName);
						throw new SerialPortReadException("Error reading from serial port", e);
					}
				}
			}
			finally
			{
				// Clearing the flag stops a data event that arrives after this exchange from
				// releasing the signal, which would leave a pending signal for the next exchange.
				_waitingForSemaphore = false;
				_sendReceiveSemaphore.Release();
			}
			return responseString;
			
        }

        /// <summary>
        /// Byte-level counterpart of SendCommandAsync. It uses the same locking, write and wait
        /// steps, but returns the framed payload collected by ReadByteArray instead of text up to a
        /// null.
        /// </summary>
        public async Task<byte[]> SendByteArrayAsync(byte[] data, int timeout = DEFAULT_TIMEOUT) 
        {
			await _sendReceiveSemaphore.WaitAsync().ConfigureAwait(false);
			if (timeout < DEFAULT_TIMEOUT)
			{
                timeout = DEFAULT_TIMEOUT;
			}
            byte[] responseData = null;
			try
			{
				OpenSerialPort();

				try
				{
					// Here the buffer discards sit inside the write try block, so a failure while
					// discarding is also reported as SerialPortWriteException.
					_serialPort.DiscardInBuffer();
					_serialPort.DiscardOutBuffer();
					
					_waitingForSemaphore = true;
					_serialPort.Write(data, 0, data.Length);
				}
				catch (Exception e)
				{
					_logger.LogError(e, "Error writing on serial port; " + _serialPort.PortName);
					throw new SerialPortWriteException("Error writing on serial port", e);
				}

				var counter = 0;

				while (counter < 3 && _serialPort.BytesToWrite > 0)
				{
					Thread.Sleep(100);
					counter += 1;
				}

				if (_serialPort.BytesToWrite > 0)
				{
					throw new SerialPortWriteException("Not all bytes were written");
				}
				else
				{
					if (counter > 0)
					{
						_logger.LogDebug("Waited " + (counter * 100) + "ms until all bytes were written");
					}
				}

				if (!await _waitReceiveSemaphore.WaitAsync(timeout).ConfigureAwait(false) && _serialPort.BytesToRead <= 0)
				{
					_logger.LogDebug("No data received from device " + _serialPort.PortName);
					// Each sent byte is appended as its decimal value, with no separator between
					// bytes.
					StringBuilder sb = new StringBuilder("Following data were send: ");
					for (int i = 0; i < data.Length; i++)
					{
						sb.Append(data[i]);
					}
					_logger.LogDebug(sb.ToString());

					throw new SerialPortReadException("No data received from serial port; " + _serialPort.PortName, new TimeoutException());
				}
				else
				{
					try
					{
						// A SerialPortReadException thrown by ReadByteArray is wrapped here in
						// another SerialPortReadException.
						responseData = await ReadByteArray();
					}
					catch (Exception e)
					{
						_logger.LogError(e, "Error reading from serial port; " + _serialPort.PortName);
						throw new SerialPortReadException("Error reading from serial port", e);
					}
				}
			}
			finally
			{
				_waitingForSemaphore = false;
				_sendReceiveSemaphore.Release();
			}
			return responseData;
		
        }

        /// <summary>
        /// Framing state for one read. StartFound and EndFound record the tag+start and tag+end
        /// pairs. LastReceivedChar holds the previous byte so that pairs can be detected.
        /// WaitSemaphore is released once both markers have been seen.
        /// </summary>
        public class ByteReceiveContainer
        {
            public List<byte> ByteArrayBuffer { get; set; } = new List<byte>();
            public SemaphoreSlim WaitSemaphore { get; } = new SemaphoreSlim(0, 1);
            public bool EndFound { get; set; } = false;
            public bool StartFound { get; set; } = false;
            public byte LastReceivedChar { get; set; }
            public bool IsTimedOut = false;
        }

        /// <summary>
        /// Collects one framed packet. It subscribes the framing handler, drains what is already
        /// buffered by calling the handler directly, then waits in 500 ms slices. The loop ends as
        /// soon as EndFound is set or after five timed-out slices, about 2.5 s. The semaphore is
        /// released only when both markers are found, so a successful wait means the packet is
        /// complete.
        /// </summary>
        private async Task<byte[]> ReadByteArray()
        {
            _currentReceiveContainer = new ByteReceiveContainer();
            // Subscribing before the direct call means bytes that arrive in between are still
            // handled. The handler's own semaphore keeps the two callers from interleaving.
            _serialPort.DataReceived += ReadIntoByteArrayBuffer;

            try
            {
                // Drains bytes that are already in the buffer, such as the ones whose data event
                // already signalled the send method. The handler does not use its arguments, so
                // null is passed for both.
                ReadIntoByteArrayBuffer(null, null);
            }
            catch
            {
                _serialPort.DataReceived -= ReadIntoByteArrayBuffer;
                throw;
            }

            var waitingCount = 0;
            var count = 0;
            while(!_currentReceiveContainer.EndFound && waitingCount < 5)
            {
                if (await _currentReceiveContainer.WaitSemaphore.WaitAsync(500).ConfigureAwait(false))
                {
                    waitingCount = 0;
                }
                else
                {
                    waitingCount++;
                    count++;
                    _logger.LogInformation("Waited for package longer than expected");
                }
            }

            // Unsubscribes once the loop exits. The catch block above covers the case where the
            // initial direct call fails.
            _serialPort.DataReceived -= ReadIntoByteArrayBuffer;

            // An end pair that arrives with no start pair before it sets EndFound but leaves
            // StartFound false. The second check below reports that case.
            if (!_currentReceiveContainer.EndFound)
            {
                throw new SerialPortReadException("End value not received, waited " + waitingCount + " seconds (" + count + ")");
            }
            if (!_currentReceiveContainer.StartFound)
            {
                throw new SerialPortReadException("Start value not received, waited " + waitingCount + " seconds (" + waitingCount + ")");
            }

            // The payload excludes both markers. The start pair is never added, and the tag in
            // front of the end byte is removed.
            return _currentReceiveContainer.ByteArrayBuffer.ToArray();
        }

        /// <summary>
        /// Releases the exchange signal on the first data event after a write, then clears the
        /// flag. Later events in the same exchange therefore do not release again, which would
        /// exceed the semaphore's maximum of one.
        /// </summary>
        private void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (_waitingForSemaphore)
            {
                _waitReceiveSemaphore.Release();
                _waitingForSemaphore = false;
            }
        }

        /// <summary>
        /// Reads all available bytes and passes each one through a small state machine that finds
        /// the start and end pairs and keeps the bytes between them.
        /// </summary>
        private void ReadIntoByteArrayBuffer(object sender, SerialDataReceivedEventArgs e)
        {
            _enterReadIntoByteArraySemaphore.Wait();

            try
            {
                // Once a packet is complete, later calls, such as a queued data event, read
                // nothing and leave any remaining bytes in the port.
                if (!_currentReceiveContainer.StartFound || !_currentReceiveContainer.EndFound)
                {
                    // Stops reading once the end marker is found, so bytes after it stay in the
                    // port buffer until the next exchange discards them.
                    while (_serialPort.BytesToRead > 0 && !_currentReceiveContainer.EndFound)
                    {
                        var buffer = new byte[_serialPort.BytesToRead];
                        var bytesRead = _serialPort.Read(buffer, 0, buffer.Length);

                        for (var i = 0; i < bytesRead; i++)
                        {
                            // An end byte counts only when the byte before it was the tag. That
                            // tag was already appended as data, so it is removed. Example: after a
                            // start pair, the bytes A, B, tag, end leave a buffer of A, B.
                            if (!_currentReceiveContainer.EndFound && buffer[i] == (byte)NtgTransmissionChars.EndTX && _currentReceiveContainer.LastReceivedChar == (byte)NtgTransmissionChars.Tag)
                            {
                                _currentReceiveContainer.EndFound = true;
                                if (_currentReceiveContainer.ByteArrayBuffer.Count > 0)
                                {
                                    _currentReceiveContainer.ByteArrayBuffer.RemoveAt(_currentReceiveContainer.ByteArrayBuffer.Count - 1);
                                }
                            }

                            // This check sits after the end check and before the start check so
                            // that neither marker byte is stored. The end byte is skipped because
                            // EndFound is already set, and the start byte because StartFound is
                            // still false.
                            if (_currentReceiveContainer.StartFound && !_currentReceiveContainer.EndFound)
                            {
                                _currentReceiveContainer.ByteArrayBuffer.Add(buffer[i]);
                            }

                            if (!_currentReceiveContainer.StartFound && buffer[i] == (byte)NtgTransmissionChars.StartTX && _currentReceiveContainer.LastReceivedChar == (byte)NtgTransmissionChars.Tag)
                            {
                                _currentReceiveContainer.StartFound = true;
                            }

                            // A doubled ESC is one escaped data byte, so it cannot start a marker pair.
                            _currentReceiveContainer.LastReceivedChar = buffer[i] == (byte)NtgTransmissionChars.Tag && _currentReceiveContainer.LastReceivedChar == (byte)NtgTransmissionChars.Tag ? (byte)0 : buffer[i];

                        }
                    }

                    // Completed packets are skipped on entry, so this release happens at most once
                    // per container. An end pair with no start pair does not release it; that case
                    // ends the wait loop through EndFound instead.
                    if (_currentReceiveContainer.StartFound && _currentReceiveContainer.EndFound)
                    {
                        _currentReceiveContainer.WaitSemaphore.Release();
                    }
                }
            }
            finally
            {
                _enterReadIntoByteArraySemaphore.Release();
            }
        }

        public string ComPortName() => _serialPort.PortName;

        /// <summary>
        /// Opens the port only when it is closed, so every send can call it. A failure is logged
        /// and rethrown as SerialPortOpenException with the port name.
        /// </summary>
        private void OpenSerialPort()
        {
            if (!_serialPort.IsOpen)
            {
                _logger.LogDebug(_serialPort.PortName + ": try to open port");
                try
                {
                    _serialPort.Open();
                    _logger.LogDebug(_serialPort.PortName + ": port opened");
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Was not able to open serial port: " + _serialPort.PortName);
                    throw new SerialPortOpenException("Was not able to open serial port: " + _serialPort.PortName, _serialPort.PortName, e);
                }
            }
        }

        /// <summary>
        /// Errors while closing are logged and swallowed, so the caller is not told whether the
        /// close succeeded. A later send reopens the port.
        /// </summary>
        public void ClosePort()
        {
            if (_serialPort.IsOpen)
            {
                _logger.LogDebug(_serialPort.PortName + ": try to close port");
                try
                {
                    _serialPort.Close();
                    _logger.LogDebug(_serialPort.PortName + ": port closed");
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Was not able to close serial port: " + _serialPort.PortName);
                }
            }
        }

        /// <summary>
        /// Equality and the hash code both come from the wrapped SerialPort object, so two clients
        /// compare by that object and not by port name.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is SerialPortClient client &&
                   _serialPort != null &&
                   _serialPort.Equals(client._serialPort);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_serialPort);
        }

        public override string ToString()
        {
            return _serialPort.PortName;
        }
    }
}
