/*
 * Modbus RTU master over one serial port. Connect sets the port properties and opens the port,
 * turning each failure into a numeric code. Request builds an 8-byte frame with a CRC, sets the
 * busy flag and starts a background thread. That thread runs Transaction, which clears stale
 * input, writes the frame and calls Receive. Receive polls the port until the reply length is
 * known and has arrived, then checks the CRC, the address and the function. The outcome is raised
 * as DataReceived or ErrorReceived on the worker thread, and the busy flag is cleared only
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace SANModbusRTU
{
    /// <summary>
    /// RegisterValue holds the reply bytes after the header with the CRC removed. For 0x03 and 0x04
    /// these are the register bytes, two per register with the high byte first.
    /// </summary>
    delegate void DataReceivedEventHandler(int FunctionCode, int RegisterNo, int RegisterQuantity, byte[] RegisterValue);
    /// <summary>
    /// ErrorCode is either one of the 1000-range constants below or the exception code a slave sent
    /// back, which fits in one byte.
    /// </summary>
    delegate void ErrorReceivedEventHandler(int ErrorCode);

    /// <summary>
    /// Modbus RTU master on one serial port. Request sends the frame and returns at once; the
    /// reply is awaited on a worker thread, which raises DataReceived or ErrorReceived there and
    /// only then clears IsBusy.
    /// </summary>
    class SANModbusRTU
    {
        #region [ Error code ]
        /// <summary>
        /// Local failure codes start at 1000, so they cannot be confused with a slave exception
        /// code, which is at most 255.
        /// </summary>
        const int PORT_PROPERTY_ILLEGAL = 1000;
        const int PORT_NOT_OPEN = 1010;
        const int PORT_ILLEGAL = 1011;
        const int PORT_OPENED = 1012;
        const int SEND_DATA_ILLEGAL = 1020;
        const int RECEIVE_DATA_ILLEGAL = 1021;
        const int RECEIVE_TIMEOUT = 1022;
        const int BUSY = 1030;
        #endregion

        #region [ Properties ]
        private SerialPort _port;
        /// <summary>
        /// volatile because the worker thread clears the flag while the caller's thread reads it in
        /// Request and IsBusy.
        /// </summary>
        private volatile bool _isBusy = false;

        /// <summary>
        /// 受信バッファを確認する間隔 (ms)
        /// </summary>
        public int ReceiveWaitIntervalTime { get; set; }
        /// <summary>
        /// 応答全体を待つ時間 (ms)
        /// </summary>
        public int CommunicationTimeout { get; set; }

        public bool IsOpen
        {
            // _port is null before the first successful Connect and after Disconnect.
            get { return _port != null && _port.IsOpen; }
        }
        public bool IsBusy
        {
            get { return _isBusy; }
        }
        #endregion

        #region [ Delegate ]
        public event DataReceivedEventHandler DataReceived;
        public event ErrorReceivedEventHandler ErrorReceived;
        #endregion

        #region [ Public Method ]
        /// <summary>
        /// Returns 0 when the port is open, else the error code.
        /// </summary>
        public int Connect(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            // The same code is returned when another program holds the port, so a caller cannot
            // tell the two cases apart. The tests expect 1012 from a second Connect.
            if (IsOpen) return PORT_OPENED;

            // The setters check each value; Mono's constructor does not.
            SerialPort port = new SerialPort();
            try
            {
                port.PortName = portName;
                port.BaudRate = baudRate;
                port.Parity = parity;
                port.DataBits = dataBits;
                port.StopBits = stopBits;
            }
            catch
            {
                // Any rejected value, such as an empty port name (1000 in the tests), returns
                // before Open; _port keeps its old value.
                return PORT_PROPERTY_ILLEGAL;
            }
            try
            {
                port.Open();
            }
            catch (UnauthorizedAccessException)
            {
                // Windows answers access denied for a port that another program holds.
                return PORT_OPENED;
            }
            catch
            {
                // For example, a port path that does not exist gives 1011.
                return PORT_ILLEGAL;
            }
            // Assigned only after Open succeeds, so IsOpen stays false after any failed attempt.
            _port = port;
            return 0;
        }

        public void Disconnect()
        {
            if (_port != null)
            {
                _port.Close();
                // Clearing the field makes IsOpen false and lets a later Connect open a port
                // again.
                _port = null;
            }
        }

        /// <summary>
        /// Sends slave, function, start register and quantity with the CRC, low byte first.
        /// </summary>
        public void Request(int slaveAddress, int functionCode, int registerNo, int registerQuantity)
        {
            // Both refusals are raised synchronously on the calling thread, not on the worker
            // thread. A Request made from inside a DataReceived or ErrorReceived handler is
            // refused with BUSY, because the flag is cleared only after the handlers return.
            if (_isBusy)
            {
                if (ErrorReceived != null) ErrorReceived(BUSY);
                return;
            }
            if (!IsOpen)
            {
                if (ErrorReceived != null) ErrorReceived(PORT_NOT_OPEN);
                return;
            }

            // Register number and quantity go high byte first, and each cast keeps only the low 8
            // bits. For example, slave 1, function 3, register 0x0100, quantity 1 gives 01 03 01
            // 00 00 01 followed by the CRC.
            byte[] frame = new byte[] { (byte)slaveAddress, (byte)functionCode, (byte)(registerNo >> 8), (byte)registerNo,
                                        (byte)(registerQuantity >> 8), (byte)registerQuantity, 0, 0 };
            // The CRC covers the first six bytes and is stored low byte first in bytes 6 and 7.
            int crc = Crc16(frame, 6);
            frame[6] = (byte)crc;
            frame[7] = (byte)(crc >> 8);

            // The worker keeps this reference, so it uses the port that was open at the time of
            // the request even if _port is later set to null.
            SerialPort port = _port;
            // Set before the thread starts, so a second Request from this thread is refused at
            // once.
            _isBusy = true;
            // A background thread does not keep the process alive while it waits for a reply.
            new Thread(() => Transaction(port, frame, registerNo, registerQuantity)) { IsBackground = true }.Start();
        }
        #endregion

        #region [ Private Method ]
        private void Transaction(SerialPort port, byte[] frame, int registerNo, int registerQuantity)
        {
            byte[] registerValue = null;
            // Where the port throws, the code names the step that failed.
            int errorCode = SEND_DATA_ILLEGAL;
            try
            {
                // Drops stray bytes, such as a late reply to an earlier request that timed out, so
                // Receive sees only this reply.
                port.DiscardInBuffer();
                port.Write(frame, 0, frame.Length);
                // Once the write has succeeded, an exception from Receive is reported as a receive
                // failure rather than a send failure.
                errorCode = RECEIVE_DATA_ILLEGAL;
                errorCode = Receive(port, frame[0], frame[1], registerQuantity, out registerValue);
            }
            catch
            {
            }

            try
            {
                // Handlers run on the worker thread; UI code must marshal to its own dispatcher.
                if (errorCode == 0)
                {
                    if (DataReceived != null) DataReceived(frame[1], registerNo, registerQuantity, registerValue);
                }
                else
                {
                    if (ErrorReceived != null) ErrorReceived(errorCode);
                }
            }
            finally
            {
                // The finally clears the flag even when a handler throws.
                _isBusy = false;
            }
        }

        /// <summary>
        /// Collects the reply until its length is known and reached. Register reads (0x03, 0x04)
        /// carry a byte count, an exception reply is 5 bytes, any other reply 8.
        /// </summary>
        private int Receive(SerialPort port, byte slaveAddress, byte functionCode, int registerQuantity, out byte[] registerValue)
        {
            registerValue = null;
            List<byte> buffer = new List<byte>();
            Stopwatch watch = Stopwatch.StartNew();
            int length = 0;

            // length starts at 0, so the loop first waits for three bytes. The third byte decides
            // the full length, and the loop then waits until that many bytes have arrived.
            while (buffer.Count < 3 || buffer.Count < length)
            {
                // The timeout covers the whole reply, measured from the start of the method. No
                // bytes at all gives 1022; a partial reply gives 1021.
                if (watch.ElapsedMilliseconds > CommunicationTimeout)
                    return (buffer.Count == 0) ? RECEIVE_TIMEOUT : RECEIVE_DATA_ILLEGAL;
                Thread.Sleep(ReceiveWaitIntervalTime);

                // Read may return fewer bytes than BytesToRead reported, so only the count
                // actually read is appended.
                byte[] part = new byte[port.BytesToRead];
                if (part.Length > 0)
                    buffer.AddRange(new ArraySegment<byte>(part, 0, port.Read(part, 0, part.Length)));
                if (buffer.Count < 3) continue;
                // An exception reply sets the high bit of the function, for example 0x83 for 0x03.
                // It is 5 bytes: address, function, code and two CRC bytes. For a read, byte 2 is
                // the data byte count, so a two-register read gives 4 and a length of 9.
                if (buffer[1] == (functionCode | 0x80))
                    length = 5;
                else if (functionCode == 0x03 || functionCode == 0x04)
                    length = 5 + buffer[2];
                else
                    length = 8;
            }

            // Any bytes beyond the computed length are ignored.
            byte[] reply = buffer.GetRange(0, length).ToArray();
            // The received CRC is low byte first, as in Request; a reply from another address is
            // rejected as illegal data.
            if (Crc16(reply, length - 2) != (reply[length - 2] | reply[length - 1] << 8) || reply[0] != slaveAddress)
                return RECEIVE_DATA_ILLEGAL;
            // 例外応答はスレーブのエラーコードを返す
            if (reply[1] == (functionCode | 0x80))
                return reply[2];
            if (reply[1] != functionCode)
                return RECEIVE_DATA_ILLEGAL;

            if (functionCode == 0x03 || functionCode == 0x04)
            {
                // The byte count must be exactly two bytes per requested register; a quantity of 2
                // needs 4.
                if (reply[2] != registerQuantity * 2)
                    return RECEIVE_DATA_ILLEGAL;
                registerValue = new byte[reply[2]];
                Array.Copy(reply, 3, registerValue, 0, reply[2]);
            }
            else
            {
                // Any other function has an 8-byte reply; its four bytes after the function code
                // are returned.
                registerValue = new byte[length - 4];
                Array.Copy(reply, 2, registerValue, 0, length - 4);
            }
            return 0;
        }

        /// <summary>
        /// CRC-16 (Modbus): start 0xFFFF, reflected polynomial 0xA001.
        /// </summary>
        private static int Crc16(byte[] data, int count)
        {
            // Each byte is XORed into the low bits and then shifted out one bit at a time. Because
            // the value starts at 0xFFFF and only shifts right, the result always fits in 16 bits.
            int crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = ((crc & 1) != 0) ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }
        #endregion
    }
}
