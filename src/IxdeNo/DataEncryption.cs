/*
 * Wraps a string in a reversible text encoding. Each character is followed by one random hex
 * digit, and the whole result is framed by the control characters STX and ETX. Decoding drops the
 * final frame character and keeps every second character. License uses the decode step on the
 * stored license line.
 */
using System;
using System.Collections.Generic;

namespace IxdeNo
{
    /// <summary>
    /// Usage method
    /// <returns>
    /// DataEncryption.Code01_Encode(string data)
    /// DataEncryption.Code01_Decode(string data)
    /// </returns>
    /// </summary>
    class DataEncryption
    {
        /// <summary>
        /// Encode + letter + random numberX
        /// </summary>
        /// <param name="data">Source Data</param>
        /// <returns>result data</returns>
        public static string Code01_Encode(string data)
        {
            string EncodeData = "";

            System.Random r = new System.Random();

            foreach (char chPart in data)
            {
                // r.Next(16) gives a number from 0 to 15, written as one uppercase hex digit. The
                // output therefore has two characters per input character plus the two frame
                // characters.
                EncodeData = EncodeData + chPart.ToString() + r.Next(16).ToString("X1");
            }
            EncodeData = (char)0x02 + EncodeData + (char)0x03;

            return EncodeData;
        }

        /// <summary>
        /// Expects at least one character, since Remove(Length - 1) throws on an empty string.
        /// Example: for STX A 7 B C ETX, removing ETX leaves STX A 7 B C. Counting from 1, the even
        /// positions hold A and B, which gives AB.
        /// </summary>
        public static string Code01_Decode(string data)
        {
            string dataEnd = data.Remove(data.Length - 1);

            string DecodeData = "";
            int loop = 1;
            foreach (char chPart in dataEnd)
            {
                if (loop % 2 == 0)
                {
                    DecodeData = DecodeData + chPart.ToString();
                }
                loop++;
            }
            return DecodeData;
        }
    }
}
