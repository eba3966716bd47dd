/*
 * Converts a ModuleObj to and from the bytes kept on a tag: fifteen pipe-joined UTF-8 text fields
 * led by the version mark, so Encode's output is what Decode accepts. Numbers use the "R" format
 * and dates the "o" format under invariant culture, so the decimal point is always '.' whatever
 * the machine's locale.
 */
using System;
using System.Globalization;
using System.Text;

namespace RFIDForm.Common.Protocol
{
    /// <summary>
    /// V1：以“|”分隔的 UTF-8 文本，首段为“V1”，标签存储区末尾的 0 字节忽略。
    /// </summary>
    public class ProtocolV1Impl : IProtocol
    {
        private const string Version = "V1";
        private const char Separator = '|';

        public byte[] Encode(ModuleObj tagData)
        {
            var c = CultureInfo.InvariantCulture;
            // Field order here must match Decode's indexes 0 to 14. A '|' inside any text field
            // adds a field, which makes Decode reject the tag. A null string field joins as empty
            // and reads back as "".
            var fields = new string[]
            {
                Version, tagData.Identity, tagData.Epc, tagData.ModuleID, tagData.ProductType,
                tagData.Pmax.ToString("R", c), tagData.Voc.ToString("R", c), tagData.Isc.ToString("R", c),
                tagData.Vpm.ToString("R", c), tagData.Ipm.ToString("R", c), tagData.FF.ToString("R", c),
                tagData.ModuleDate.ToString("o", c), tagData.CellDate.ToString("o", c),
                tagData.CustomerConfigId.ToString(c), tagData.CustomerCode,
            };
            return Encoding.UTF8.GetBytes(string.Join(Separator.ToString(), fields));
        }

        public ModuleObj Decode(byte[] datas)
        {
            // Null gives length 0, and the zero padding at the end of the tag memory is then
            // dropped. For example, a buffer ending in three 0 bytes loses those three, and an
            // all-zero buffer ends with length 0 and no fields.
            var length = datas == null ? 0 : datas.Length;
            while (length > 0 && datas[length - 1] == 0) length--;
            var fields = length > 0 ? Encoding.UTF8.GetString(datas, 0, length).Split(Separator) : new string[0];
            // Refuses anything other than exactly fifteen fields headed "V1", such as a blank tag
            // or text with an extra '|'.
            if (fields.Length != 15 || fields[0] != Version) throw new Exception("标签数据不是 V1 格式。");

            var c = CultureInfo.InvariantCulture;
            // Bad numeric or date text throws FormatException. RoundtripKind keeps the Utc, Local
            // or Unspecified kind that the "o" format wrote.
            return new ModuleObj
            {
                Identity = fields[1],
                Epc = fields[2],
                ModuleID = fields[3],
                ProductType = fields[4],
                Pmax = double.Parse(fields[5], c),
                Voc = double.Parse(fields[6], c),
                Isc = double.Parse(fields[7], c),
                Vpm = double.Parse(fields[8], c),
                Ipm = double.Parse(fields[9], c),
                FF = double.Parse(fields[10], c),
                ModuleDate = DateTime.Parse(fields[11], c, DateTimeStyles.RoundtripKind),
                CellDate = DateTime.Parse(fields[12], c, DateTimeStyles.RoundtripKind),
                CustomerConfigId = int.Parse(fields[13], c),
                CustomerCode = fields[14],
            };
        }
    }
}
