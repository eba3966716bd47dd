/*
 * Wraps V1 tag encoding in success and failure callbacks and offers a hex formatter for raw tag
 * bytes.
 */
using Common;
using System;
using System.Text;

namespace RFIDForm.Common.Protocol
{
    public class ProtocolManager : Singleton<ProtocolManager>
    {
        /// <summary>
        /// 按 V1 协议编码，成功时交出字节。
        /// </summary>
        public void Encode(ModuleObj tag, Action<byte[]> success, Action<Exception> fail)
        {
            byte[] bytes;
            try
            {
                bytes = new ProtocolV1Impl().Encode(tag);
            }
            catch (Exception ex)
            {
                fail(ex);
                return;
            }
            // This runs outside the try, so an exception thrown by success reaches the caller
            // instead of fail.
            success(bytes);
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0AFF", and an empty
        /// array gives an empty string.
        /// </summary>
        public static string byteToHexString(byte[] bytes)
        {
            var hex = new StringBuilder();
            foreach (var b in bytes) hex.Append(b.ToString("X2"));
            return hex.ToString();
        }
    }
}
