/*
 * Reads a measuring instrument over Modbus RTU on top of the SANModbusRTU base class. Request
 * turns a ReadCommandList member into a function code, start register and register count, and
 * sends it through the base class. The base class's DataReceived and ErrorReceived events come
 * back here. Replies to function 0x03 are decoded into DataBlock, and every reply or error then
 * raises Completed: with 0 after a reply, or with the error code after a failure. Other code reads
 * the latest values from DataBlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SANModbusRTU;

namespace ValleVan
{
    delegate void CompleteEventHandler(int errorCode);

    class JallevanCOM : SANModbusRTU.SANModbusRTU
    {
        #region [ Properties ]
        #region [ Public ]
        public enum ReadCommandList
        {
            /// <summary>
            /// Each value is the start register sent in the request. ReceiveValueConvert matches
            /// replies on these same values.
            /// </summary>
            ModelName = 0x0003,
            MeasurementUnit = 0x0033,
            MeasurementValue = 0x0036,
            TemperatureValue = 0x0038,
            NONE = 0x0000
        }
        #endregion
        /// <summary>
        /// Clear swaps in a new instance, so code must read this field each time rather than keep a
        /// reference to an older block.
        /// </summary>
        public Jallevan_DataBlock DataBlock = new Jallevan_DataBlock();

        #region [ Private ]

        struct ReadRequestCommand 
        {
            public int FunctionCode { get; set; }
            public int RegisterNo { get; set; }
            public int RegisterQuantity { get; set; }
        }
 
        #endregion
        #endregion
        #region [ Event Method ]
        /// <summary>
        /// Starts with an empty data block and hooks the base class's reply and error events.
        /// </summary>
        public JallevanCOM()
        {
            this.Clear();
            this.DataReceived += new SANModbusRTU.DataReceivedEventHandler(this.ModbusCOM_DataReceived);
            this.ErrorReceived += new SANModbusRTU.ErrorReceivedEventHandler(ModbusCOM_ErrorReceived);
        }

 

        public void Clear()
        {
            this.DataBlock = new Jallevan_DataBlock();
        }
        #endregion

        #region [ Delegate ]
        public event CompleteEventHandler Completed;

        private void ModbusCOM_ErrorReceived(int ErrorCode)
        {
            if (Completed != null)
                Completed(ErrorCode);
        }

        /// <summary>
        /// Only function 0x03, Read Holding Registers in Modbus, is decoded. Functions 0x04, 0x10
        /// and any other code change nothing, yet Completed still reports success after each of
        /// them.
        /// </summary>
        private void ModbusCOM_DataReceived(int FunctionCode, int RegisterNo, int RegisterQuantity, byte[] RegisterValue)
        {
            switch (FunctionCode)
            {
                case 0x03:
                    this.ReceiveValueConvert(RegisterNo, RegisterValue);
                    break;
                case 0x04:
                    break;
                case 0x10:
                    break;
            }
            if (Completed != null)
                Completed(0);

        }
        #endregion


        #region [ Public Method ]
        public void Request(int slaveAddress, ReadCommandList requestCode)
        {
            ReadRequestCommand command = this.getReadRequestCommand(requestCode);
            base.Request(slaveAddress, command.FunctionCode, command.RegisterNo, command.RegisterQuantity);
        }
        #endregion
        #region [ Private Method ]
        /// <summary>
        /// The enum value is sent as the start register. Text items ask for three registers (six
        /// bytes), and numeric items for two registers (four bytes, the size of one float). Any
        /// other member, NONE included, falls back to the model name request.
        /// </summary>
        private ReadRequestCommand getReadRequestCommand(ReadCommandList requestCommand) 
        {
            ReadRequestCommand command = new ReadRequestCommand();
            command.RegisterNo = (int)requestCommand;
            switch (requestCommand)
            {
                case ReadCommandList.ModelName:
                    command.FunctionCode = 0x03;
                    command.RegisterQuantity = 0x0003;
                    break;
                case ReadCommandList.MeasurementUnit:
                    command.FunctionCode = 0x03;
                    command.RegisterQuantity = 0x0003;
                    break;
                case ReadCommandList.MeasurementValue:
                    command.FunctionCode = 0x03;
                    command.RegisterQuantity = 0x0002;
                    break;
                case ReadCommandList.TemperatureValue:

                    command.FunctionCode = 0x03;
                    command.RegisterQuantity = 0x0002;
                    break;
                default:
                    command.FunctionCode = 0x03;
                    command.RegisterNo = (int)ReadCommandList.ModelName;
                    command.RegisterQuantity = 0x0003;
                    break;
            }

            return command;
        }

        /// <summary>
        /// Replies are routed by their start register, and a register not listed here is ignored.
        /// No case assigns TemperatureUnit, so it keeps its default.
        /// </summary>
        private void ReceiveValueConvert(int registerNo, byte[] receiveValue) 
        {
            string stringValue = "";
            switch (registerNo)
            {
                case (int)ReadCommandList.ModelName:
                    stringValue = ByteToText(receiveValue, 0, receiveValue.Length);
                    this.DataBlock.ModelName = stringValue.Trim();
                    break;
                case (int)ReadCommandList.MeasurementUnit:
                    stringValue = ByteToText(receiveValue, 0, receiveValue.Length);
                    this.DataBlock.MeasurementUnit = stringValue.Trim();
                    // The device's plain-letter unit names are replaced with their proper symbols.
                    // Because Contains is used, any text containing them is replaced as a whole.
                    if (this.DataBlock.MeasurementUnit.Contains("MO-cm"))
                        this.DataBlock.MeasurementUnit = "MΩ-cm";
                    if (this.DataBlock.MeasurementUnit.Contains("uS/cm"))
                        this.DataBlock.MeasurementUnit = "μS/cm";

                    break;
                case (int)ReadCommandList.MeasurementValue:
                    this.DataBlock.MeasurementValue = ByteToFloat(receiveValue, 0);
                    break;
                case (int)ReadCommandList.TemperatureValue:
                    this.DataBlock.TemperatureValue = ByteToFloat(receiveValue, 0);
                    break;
            }
        }
        /// <summary>
        /// Each register arrives high byte first, and the two bytes of each register are swapped
        /// before conversion. BitConverter reads little-endian on the usual Windows platforms. So
        /// for received bytes b0 b1 b2 b3, the float's most significant byte is b2: the second
        /// register holds the high word and the first register the low word.
        /// </summary>
        private float ByteToFloat(byte[] ByteData, int StartPoint)
        {
            byte[] bytearray = new byte[4];
            bytearray[0] = ByteData[StartPoint + 1];
            bytearray[1] = ByteData[StartPoint];
            bytearray[2] = ByteData[StartPoint + 3];
            bytearray[3] = ByteData[StartPoint + 2];
            return BitConverter.ToSingle(bytearray, 0);
        }
        /// <summary>
        /// Copies the bytes from StartPoint up to, but not including, EndPoint. It pads an odd
        /// count with a space to make whole pairs, then turns each byte into the character with
        /// that code. Example: five bytes spelling ABCDE give ABCDE plus a space, which the
        /// caller's Trim removes.
        /// </summary>
        private string ByteToText(byte[] ByteData, int StartPoint, int EndPoint)
        {
            int length = (EndPoint - StartPoint);
            int loopPoint = 0;
            byte[] byteArray = new byte[length];
            for (int i = StartPoint; i < EndPoint; i++)
            {
                byteArray[loopPoint] = ByteData[i];
                loopPoint++;
            }
            if (byteArray.Length % 2 != 0)
            {
                byteArray.CopyTo(byteArray = new byte[byteArray.Length + 1], 0);
                byteArray[byteArray.Length - 1] = 0x20;
            }
            byte LoByte = 0;
            string StringData = "";
            string AllStringData = "";
            for (int i = 0; i < byteArray.Length; i = i + 2)
            {
                byte HiByte = byteArray[i];
                LoByte = byteArray[i + 1];
                StringData = ((char)(HiByte)).ToString() + ((char)(LoByte)).ToString();
                AllStringData = AllStringData + StringData;
            }
            return AllStringData;
        }
        
        /// <summary>
        /// Builds an unsigned 16-bit value through hex text: 0x12 and 0x34 give hex 1234, which is
        /// 4660. The result is never negative.
        /// </summary>
        private int ByteToInt16(byte HiByte, byte LoByte)
        {
            return Int32.Parse((HiByte.ToString("X2") + LoByte.ToString("X2")), System.Globalization.NumberStyles.HexNumber);
        }
        #endregion
    }

    /// <summary>
    /// Holds the last decoded readings; the dash and zero defaults remain until the matching reply
    /// has been decoded.
    /// </summary>
    class Jallevan_DataBlock
    {
         #region Variables
        
        public double MeasurementValue = 0;
        public string MeasurementUnit = "-";
        public double TemperatureValue = 0;
        public string TemperatureUnit = "℃";
        public string ModelName = "-";
        #endregion 
    }
}
