/*
 * Turns the hex text of Modbus RTU frames into bytes and back. Frame text is space-separated hex;
 * a token may hold one byte ("0A") or a whole word ("0001"). GenerateCRC appends the Modbus CRC-16
 * low byte first, OriginalBytesToDataArray takes the data words out of a function-03 reply,
 * AnalyBitMessage names the set bits of a status word, and GenerateSettingFrames builds the write
 * frames of a settings dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Infrastructure.Services
{
    public class StringOperater
    {
        public static readonly StringOperater Insstance = new StringOperater();

        private StringOperater()
        {
        }

        /// <summary>
        /// 十六进制字符串转字节数组: whitespace is dropped and every two hex digits give one byte.
        /// </summary>
        public byte[] StrToHexByte(string hexString)
        {
            var text = Regex.Replace(hexString, @"\s", string.Empty);
            var bytes = new byte[text.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// The frame's bytes followed by its CRC, low byte first.
        /// </summary>
        public byte[] GenerateCRCB(string hexString)
        {
            var data = StrToHexByte(hexString);
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 1) == 1 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return data.Concat(new[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }).ToArray();
        }

        /// <summary>
        /// 生成带CRC校验的命令: "04 03 4E 21 00 06" gives "04 03 4E 21 00 06 82 BF".
        /// </summary>
        public string GenerateCRC(string hexString)
        {
            return string.Join(" ", GenerateCRCB(hexString).Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// 设置命令: one write frame "{id} 10 {register} 00 01 02 {value}" with its CRC for every field
        /// of the dialog's block (field name: index in the block, scale it is read with) that the
        /// edited copy changed. The register is the block start plus the index and the value is
        /// divided by the scale, so 56.4 read x0.1 is sent as 564 (0234). A value that is no number
        /// throws.
        /// </summary>
        public List<string> GenerateSettingFrames(object original, object edited, int id, int blockStart,
            IDictionary<string, Tuple<int, double>> fields)
        {
            return CopyServices.FindDifference(original, edited)
                .Where(d => fields.ContainsKey(d.Key))
                .Select(d => GenerateCRC(string.Format("{0:X2} 10 {1:X4} 00 01 02 {2:X4}", id, blockStart + fields[d.Key].Item1,
                    (short)Math.Round(Convert.ToDouble(d.Value, CultureInfo.InvariantCulture) / fields[d.Key].Item2))))
                .ToList();
        }

        /// <summary>
        /// The dataLength words of a function-03 reply (address, function, byte count, the words,
        /// CRC) as four-digit hex text, or null when the reply is shorter than that.
        /// </summary>
        public string[] OriginalBytesToDataArray(byte[] bytes, int dataLength)
        {
            if (bytes == null || bytes.Length < dataLength * 2 + 5)
                return null;
            var datas = new string[dataLength];
            for (var i = 0; i < dataLength; i++)
            {
                datas[i] = bytes[3 + i * 2].ToString("X2") + bytes[4 + i * 2].ToString("X2");
            }
            return datas;
        }

        /// <summary>
        /// 解析位信息: messages[i] followed by ";" for every set bit i of the hex word, lowest bit
        /// first; bits beyond the table are not named.
        /// </summary>
        public string AnalyBitMessage(string data, string[] messages)
        {
            var value = Convert.ToInt32(data, 16);
            var sb = new StringBuilder();
            for (var i = 0; i < messages.Length; i++)
            {
                if ((value >> i & 1) == 1)
                {
                    sb.Append(messages[i]).Append(';');
                }
            }
            return sb.ToString();
        }
    }
}
