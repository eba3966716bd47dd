/*
 * Opens a serial port through the Win32 kernel32 API and configures it for 8-bit, no-parity,
 * one-stop-bit binary transfer with fixed 50 ms timeouts. The Rs232c constructor only records the
 * port name and baud rate; Open then creates the handle, applies DCB settings and timeouts in that
 * order, and sets the open flag only if every step succeeds. Close releases the handle. The file
 * also declares a tag record type and an enum of transaction kinds.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace RfidMultiForm
{
    /// <summary>
    /// One tag record holding a status byte, a DSFID byte and a 64-bit identifier.
    /// </summary>
    public struct RfidData
    {
        public byte status;
        public byte dsfId;
        public UInt64 id;
    }

    public enum IdTx
    {
        Inventory,
        Read,
        ReadDetail,
        ReadSpecial,
        Write,
        Lock,
    };

    public class Rs232c
    {
        /// <summary>
        /// Sequential layout keeps the fields in the order SetCommState reads through the pointer,
        /// so the field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DCB
        {
            public int DCBLength;
            public int BaudRate;
            public int fBitFields;
            public short wReserved;
            public short XonLim;
            public short XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public byte XonChar;
            public byte XoffChar;
            public byte ErrorChar;
            public byte EofChar;
            public byte EvtChar;
        }

        /// <summary>
        /// Field order matches the five timeout values SetCommTimeouts reads through the pointer.
        /// </summary>
        private struct COMMTIMEOUTS
        {
            public int ReadIntervalTimeout;
            public int ReadTotalTimeoutMultiplier;
            public int ReadTotalTimeoutConstant;
            public int WriteTotalTimeoutMultiplier;
            public int WriteTotalTimeoutConstant;
        }

        // windows API の宣言
 
        [DllImport("kernel32", SetLastError = true)]
        private static extern int CreateFile(
                String lpFileName,
                uint dwDesiredAccess,
                uint dwShareMode,
                uint lpSecurityAttributes,
                uint dwCreationDisposition,
                uint dwFlagsAndAttributes,
                uint hTemplateFile);

        [DllImport("kernel32", SetLastError = true)]
        private static extern unsafe bool ReadFile(
                int hFile,
                void* lpBuffer,
                int nBytesToRead,
                int* nBytesRead,
                int lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        private static extern unsafe bool WriteFile(
                int hFile,
                void* lpBuffer,
                int nBytesToWrite,
                int* nBytesWrite,
                int lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        private static extern int CloseHandle(int hObject);

        [DllImport("kernel32", SetLastError = true)]
        private static extern unsafe int SetCommState(
                int hCommDev,
                DCB* lpDCB);

        [DllImport("kernel32", SetLastError = true)]
        private static extern unsafe int SetCommTimeouts(
                int hCommDev,
                COMMTIMEOUTS* lpCommTimeouts);

        // メンバ変数
        DCB dcb;
        COMMTIMEOUTS commTimeOuts;
        /// <summary>
        /// Win32 handle returned by CreateFile; -1 means the open failed.
        /// </summary>
        int hComm;
        bool openFlag;
        int baudRate;

        // ポート名と通信速度を指定してRs232cオブジェクトを初期化する
        public Rs232c(string port, int baudRate)
        {
            openFlag = false;
            Port = port;
            this.baudRate = baudRate;
        }

        // ポート名
        public string Port { get; set; }

        //　ポートのオープンフラグ
        public bool IsOpen
        {
            get { return openFlag; }
        }

        // ポートをオープンする
        public unsafe bool Open()
        {
            // ポートのオープン
            const uint GENERIC_READ = 0x80000000;
            const uint GENERIC_WRITE = 0x40000000;
            hComm = CreateFile(Port,
                GENERIC_READ | GENERIC_WRITE,
                0,
                0,
                3, /*OPEN_EXISTING*/
                0,
                0);
            // -1 is INVALID_HANDLE_VALUE, returned when the port is missing or already held, since
            // share mode 0 requests exclusive access.
            if (hComm == -1)
            {
                openFlag = false;
                return false;
            };

            // ポート情報の入力
            dcb = new DCB();
            // SetCommState expects DCBLength to hold the structure's own size.
            dcb.DCBLength = sizeof(DCB);
            dcb.BaudRate = baudRate;
            dcb.ByteSize = 8;
            // Only the binary-mode bit is set, so parity checking and flow-control flags in this
            // bit field stay off.
            dcb.fBitFields = 1;     // fBinary
            dcb.Parity = 0;
            // StopBits 0 selects one stop bit, and Parity 0 selects no parity.
            dcb.StopBits = 0;
            fixed (DCB* pDcb = &dcb)
            {
                if (SetCommState(hComm, pDcb) == 0)
                {
                    CloseHandle(hComm);
                    return false;
                }
            }

            // タイムアウト
            commTimeOuts.ReadIntervalTimeout = 50;
            // With the multiplier at 0, a read ends after 50 ms in total or after a 50 ms gap
            // between bytes, whichever comes first. For example, a 10-byte read still waits at
            // most 50 ms, and returns early if bytes stop arriving for 50 ms.
            commTimeOuts.ReadTotalTimeoutMultiplier = 0;
            commTimeOuts.ReadTotalTimeoutConstant = 50;
            commTimeOuts.WriteTotalTimeoutMultiplier = 0;
            // A write is likewise limited to 50 ms regardless of its length.
            commTimeOuts.WriteTotalTimeoutConstant = 50;
            fixed (COMMTIMEOUTS* pTimeouts = &commTimeOuts)
            {
                if (SetCommTimeouts(hComm, pTimeouts) == 0)
                {
                    CloseHandle(hComm);
                    return false;
                }
            }

            openFlag = true;
            return true;
        }

        // ポートをクローズする
        public void Close()
        {
            // The flag is cleared after the handle is closed, so IsOpen reports false from then
            // on.
            CloseHandle(hComm);
            openFlag = false;
        }
    }
}
