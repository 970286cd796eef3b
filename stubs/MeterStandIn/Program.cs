// Stand-in for the water-quality meter, a device: one Modbus RTU slave on a serial port.
// It answers function 0x03 reads of the registers that JallevanCOM.ReadCommandList names, built
// from the values on its command line; it drops frames with a bad CRC or another slave address
// and answers any other register or function with a Modbus exception reply.
//
// Usage: MeterStandIn.exe PORT SLAVE MODEL UNIT MEASUREMENT TEMPERATURE
//   e.g. MeterStandIn.exe COM4 1 SP100 MO-cm 18.2 25.0   (mono MeterStandIn.exe on Linux)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Text;

namespace MeterStandIn
{
    class Program
    {
        const int ILLEGAL_FUNCTION = 0x01;
        const int ILLEGAL_DATA_ADDRESS = 0x02;

        static int Main(string[] args)
        {
            if (args.Length != 6)
            {
                Console.Error.WriteLine("Usage: MeterStandIn.exe PORT SLAVE MODEL UNIT MEASUREMENT TEMPERATURE");
                return 2;
            }
            byte slaveAddress = byte.Parse(args[1]);
            Dictionary<int, int> registers = new Dictionary<int, int>();
            SetText(registers, 0x0003, args[2]);
            SetText(registers, 0x0033, args[3]);
            SetFloat(registers, 0x0036, float.Parse(args[4], CultureInfo.InvariantCulture));
            SetFloat(registers, 0x0038, float.Parse(args[5], CultureInfo.InvariantCulture));

            SerialPort port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
            port.Open();
            // A silence of this length ends a frame, as the RTU gap does.
            port.ReadTimeout = 20;
            Console.WriteLine("ready");

            List<byte> frame = new List<byte>();
            byte[] part = new byte[256];
            while (true)
            {
                try
                {
                    int count = port.Read(part, 0, part.Length);
                    for (int i = 0; i < count; i++) frame.Add(part[i]);
                    continue;
                }
                catch (TimeoutException)
                {
                }
                if (frame.Count == 0) continue;

                byte[] reply = Answer(frame.ToArray(), slaveAddress, registers);
                frame.Clear();
                if (reply != null) port.Write(reply, 0, reply.Length);
            }
        }

        /// <summary>
        /// Null where the frame is dropped.
        /// </summary>
        static byte[] Answer(byte[] request, byte slaveAddress, Dictionary<int, int> registers)
        {
            if (request.Length < 4 || request[0] != slaveAddress) return null;
            if (Crc(request, request.Length - 2) != BitConverter.ToUInt16(request, request.Length - 2)) return null;

            byte function = request[1];
            if (function != 0x03 || request.Length != 8)
                return WithCrc(slaveAddress, (byte)(function | 0x80), ILLEGAL_FUNCTION);

            int start = request[2] << 8 | request[3];
            int quantity = request[4] << 8 | request[5];
            List<byte> reply = new List<byte> { slaveAddress, function, (byte)(quantity * 2) };
            for (int register = start; register < start + quantity; register++)
            {
                if (!registers.ContainsKey(register))
                    return WithCrc(slaveAddress, (byte)(function | 0x80), ILLEGAL_DATA_ADDRESS);
                reply.Add((byte)(registers[register] >> 8));
                reply.Add((byte)registers[register]);
            }
            return WithCrc(reply.ToArray());
        }

        /// <summary>
        /// Three registers of text, two characters a register, the first in the high byte.
        /// </summary>
        static void SetText(Dictionary<int, int> registers, int start, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text.PadRight(6).Substring(0, 6));
            for (int i = 0; i < 3; i++)
                registers[start + i] = bytes[2 * i] << 8 | bytes[2 * i + 1];
        }

        /// <summary>
        /// Two registers: the low 16 bits of the IEEE 754 value first, then the high 16 bits.
        /// </summary>
        static void SetFloat(Dictionary<int, int> registers, int start, float value)
        {
            uint bits = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
            registers[start] = (int)(bits & 0xFFFF);
            registers[start + 1] = (int)(bits >> 16);
        }

        static byte[] WithCrc(params byte[] data)
        {
            byte[] frame = new byte[data.Length + 2];
            data.CopyTo(frame, 0);
            ushort crc = Crc(data, data.Length);
            frame[data.Length] = (byte)crc;
            frame[data.Length + 1] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>
        /// CRC-16 of the Modbus RTU frame, computed with its lookup-free shift register.
        /// </summary>
        static ushort Crc(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in new ArraySegment<byte>(data, 0, length))
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 0x0001) == 0 ? crc >> 1 : (crc >> 1) ^ 0xA001);
            }
            return crc;
        }
    }
}
