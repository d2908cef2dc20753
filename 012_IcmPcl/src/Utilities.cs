/*
 * Keeps one static table of request format strings per Command and fills it with string.Format to
 * build request text or its UTF-8 bytes for IcmCommandsManager. Alongside it are length encoders
 * (hex text, raw byte characters or three decimal digits), a hex-to-bytes decoder, and
 * ParseResponse, which turns a response into tag/value pairs.
 */
using IcmPcl;
using System;
using System.Collections.Generic;
using System.Text;

namespace IcmPcl
{
    public class Utilities
    {
        static CommandRequestFormatDictionary commandRequestFormats = new CommandRequestFormatDictionary();

        public static byte[] CreateMessage(Command command, params string[] paramList)
        {
            var format = commandRequestFormats[command];
            // string.Format ignores extra parameters but throws FormatException when a placeholder
            // has no matching parameter; CC1, for example, needs six.
            var stringMessage = string.Format(format, paramList);
            return System.Text.Encoding.UTF8.GetBytes(stringMessage);
        }

        public static string CreateStringMessage(Command command, params string[] paramList)
        {
            var format = commandRequestFormats[command];
            return string.Format(format, paramList);
            
        }


        public static string HexStringLength(string data, int hexSize)
        {
            int length = data.Length;
            // Produces uppercase hex padded to hexSize digits but never truncated: 300 with
            // hexSize 4 gives "012C", while 70000 gives "11170".
            return string.Format("{0:X" + hexSize.ToString() + "}", length);
        }

        /// <summary>
        /// Big-endian length in bytesSize bytes, as in 300 over 2 bytes giving 0x01, 0x2C, each
        /// byte kept as one character of the same value.
        /// </summary>
        public static string ByteStringLength(string data, int bytesSize)
        {
            byte[] bytesData = new byte[bytesSize];
            int length = data.Length;

            for (int i = 1; i < bytesSize; i++)
            {
                bytesData[i - 1] = (byte)(length / Convert.ToUInt32(Math.Pow(256, i)));
            }
            bytesData[bytesSize - 1] = (byte)(length % 256);

            // Each byte becomes a char with the same code, so values above 127 take two bytes if
            // the string is later encoded as UTF-8.
            return new string(Array.ConvertAll(bytesData, b => (char)b));
        }

        public static string GenerateTag(string tagValue)
        {
            // Three zero-padded decimal digits of length, then the value: "ABCD" gives "004ABCD".
            // A value over 999 characters gets a longer prefix.
            return string.Format("{0:000}", tagValue.Length) + tagValue;
        }

        public static string CalculateTotalLength(string message)
        {
            // The hex length is padded to four digits, decoded into two bytes and kept as two
            // chars: 300 gives "012C", then chars 0x01 and 0x2C. A length above 0xFFFF yields five
            // or more digits, which either throws in the decoder (odd count) or loses bytes beyond
            // the first two (even count).
            byte[] lengthBytes = StringToByteArrayFastest(message.Length.ToString("X").PadLeft(4, '0'));
            return new string(new char[] { (char)lengthBytes[0], (char)lengthBytes[1] });
        }

        public static byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
            {
                throw new Exception("The binary key cannot have an odd number of digits");
            }

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        public static int GetHexVal(char hex)
        {
            // Digits sit below ':' and map by subtracting '0'; anything else subtracts '7', so 'A'
            // (65) gives 10 and 'F' gives 15. Only uppercase letters land in the range 10–15.
            return hex - (hex < ':' ? '0' : '7');
        }

        public static bool ParseResponse(string response, out Dictionary<PCLTags, string> responseTags, out string statusMessage)
        {
            bool returnValue = false;
            responseTags = new Dictionary<PCLTags, string>();
            statusMessage = "";
            try
            {
                    // The first five characters are skipped, then fields are split on the 0x1C
                    // separator. Each field is a three-character tag, three decimal digits of
                    // length and the value, so "PAN005ABCDE" gives PAN = "ABCDE".
                    var tags = response.Substring(5).Split('\u001c');
                foreach(var tag in tags)
                {
                    var tagLength = int.Parse(tag.Substring(3, 3));

                    // An unknown tag, a bad length, a field shorter than six characters (such as
                    // an empty one after a trailing separator) or a repeated tag all throw. The
                    // catch then returns false with responseTags null, and statusMessage stays
                    // empty either way.
                    responseTags.Add((PCLTags)(System.Enum.Parse(typeof(PCLTags),
                        tag.Substring(0, 3), true)), tag.Substring(6, tagLength));
                }
                returnValue = true;
            }
            catch (System.Exception)
            {
                responseTags = null;
                returnValue = false;
            }

            return returnValue;
        }

    }

    public class CommandRequestFormatDictionary : Dictionary<Command, string>
    {
        char FS = '\u001c';

        public CommandRequestFormatDictionary()
        {
            Add(Command.CC0, "CC0{0}");
            Add(Command.CC1, "CC1090{0}{1}{2}{3}0{4}{5}");
            Add(Command.CC6, "CC6");
            Add(Command.CC4, "CC4{0}{1}{2}");
            Add(Command.CE1, "CE1035{0}{1}0{2}{3}0{4}000000001");
            Add(Command.CE4, "CE4{0}!{1}!{2}");
            Add(Command.CE6, "CE6");
            Add(Command.CA0, "CA0{0}");
            Add(Command.CA1, "CA1");
            Add(Command.CA2, "CA2{0}");
            Add(Command.CA5, "CA5{0}");
            Add(Command.CA6, "CA6");
            Add(Command.CA8, "CA8");
            Add(Command.CA9, "CA9{0}{1}");
            Add(Command.CUSTOM, "{0}");
            Add(Command.Ticket, "REQUEST:MSH|TIMEOUT:{0}|TXT_TCKT:{1}");
        }
    }

    public class CommandResponseFormatDictionary : Dictionary<Command, string>
    {
        public CommandResponseFormatDictionary()
        {
        }
    }
}
