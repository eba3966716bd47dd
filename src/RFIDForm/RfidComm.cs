/*
 * Builds command frames for an RFID reader and parses the reader's replies, with the serial I/O
 * delegated to an Rs232c instance. SendMessage fills an RFIDCommandTx for the requested IdTx and
 * computes its XOR check byte. ConvertToBytes then flattens it to the wire layout before it is
 * written. ReceiveMessage reads one reply, classifies it by its second byte and reports the result
 * through RFIDDataRx.id and type. Open must succeed first, or ReceiveMessage returns false without
 * reading.
 */
using System;


namespace RFIDForm
{
    /// <summary>
    /// RS232Cで得られる結果のコードを定義するクラス
    /// </summary>
    public class RFIDComm
    {
        // IDの状態を表すコード
        public const int RX_ID_ERROR_READ = -2;
        /// <summary>
        /// These values are written to RFIDDataRx.id on failed or non-ID replies. A write
        /// acknowledgement also sets id to 0, the same value as RX_ID_NO_READ.
        /// </summary>
        public const int RX_ID_OTHER_READ = -1;
        public const int RX_ID_NO_READ = 0;
        // メモリの種類を表すコード
        public const int RX_TYPE_RO = 0;
        /// <summary>
        /// These match the status byte masked with 3, which ReceiveMessage stores in
        /// RFIDDataRx.type, so every possible result 0 to 3 has a code.
        /// </summary>
        public const int RX_TYPE_RW = 1;
        public const int RX_TYPE_MPT = 2;
        public const int RX_TYPE_OTHER = 3;

        //コマンドデータ
        private const byte SOH = 0x01;			// コマンドスタートバイト
        private const byte READ_SINGLE = 0x08;	// 単一ID読み出しコマンド
        private const byte READ_NORMAL = 0x09;	// 通原ID読み出しコマンド
        private const byte READ_LINE = 0x0A;	// 改行つきID読み出しコマンド
        private const byte PROGRAM_SINGLE = 0xE8;// 単一IDプログラムコマンド
        private const byte PROGRAM_SINGLE2 = 0x06;// 単一IDプログラムコマンド2

        //------------------------------------------------------
        //	RFIDへの受信コマンドの構成
        //		SOH Element buffer
        //		| | Bytes  | | Bytes |
        //		| | Octets | | Data  |
        //		+-+--------+-+-------+
        //		|1|   1    |1|   1   |
        //		+-+--------+-+-------+
        //		Start Length Command  Data
        //------------------------------------------------------

        private struct RFIDCommandRx
        {
            /// <summary>
            /// Holds a reply while ReceiveMessage parses it. Only the fields the reply kind has are
            /// filled: data only for ID reads.
            /// </summary>
            public Byte start;				// スタートSOH
            public Byte length;				// コマンドブロックのデータオクテット数　
            public Byte status;				// ステータス
            public Byte[] data;				// データ IDは64ビット
            public Byte bcc;				// チェックサムBCC
        };

        /// <summary>
        /// Open, Close, IsOpen, Port and all reads and writes go through this one object.
        /// </summary>
        private Rs232c comm;

        // コンストラクタ
        public RFIDComm(string port, int baudRate)
        {
            comm = new Rs232c(port, baudRate);
        }

        // comm.Portのプロパティのラッパー
        public string Port
        {
            get { return comm.Port; }
            set { comm.Port = value; }
        }

        //==============================================================
        // シリアルポートの管理
        //==============================================================

        /**************************************************************/
        /*!
          シリアルポートのオープン
        */
        public bool Open()
        {
            bool ret;

            ret = comm.Open();
            return ret;
        }

        /**************************************************************/
        /*!
          シリアルポートのクローズ
        */
        public void Close()
        {
            comm.Close();
        }

        /**************************************************************/
        /*!
          シリアルポートのオープン状況を調べる
          @param なし
          @return 成功した場合はtrue、失敗した場合はfalse。
        */
        public bool IsOpen
        {
            get { return comm.IsOpen; }
        }

        //==============================================================
        // 材料リーダへメッセージを送る
        //==============================================================
        public bool SendMessage(IdTx id, ref Byte[] txBytes)
        {
            // Read and ReadLine never look at data, so a one-byte array is enough for them.
            // Program reads eight bytes from it.
            Byte[] dummyd = new byte[1];
            return SendMessage(id, dummyd, ref txBytes);
        }

        //--------------------------------------------------
        //	RFIDへメッセージの送信
        //	引数：	id		メッセージＩＤ
        //			d		送信データ
        //			txBytes	実際送信したデータ
        //	返値：	コマンドが無効だった場合はfalse
        //--------------------------------------------------
        public bool SendMessage(IdTx id, Byte[] data, ref Byte[] txBytes)
        {
            //送信データの生成
            RFIDCommandTx cmd = new RFIDCommandTx();
            // Frame: SOH, length, one or two command bytes, data, then bcc. Length counts the
            // command and data bytes only.
            cmd.start = SOH;

            switch (id)
            {
              case IdTx.Read:
                cmd.length = 2;
                cmd.command1 = READ_SINGLE;
                cmd.data = new Byte[1];
                cmd.data[0] = 0x32;
                // The check byte is the XOR of length, command and data, not of SOH. For Read:
                // 0x02 ^ 0x08 ^ 0x32 = 0x38.
                cmd.bcc = (Byte)(cmd.length ^ cmd.command1 ^ cmd.data[0]);
                break;

              case IdTx.ReadLine:
                cmd.length = 2;
                cmd.command1 = READ_LINE;
                cmd.data = new Byte[1];
                cmd.data[0] = 0x32;
                cmd.bcc = (Byte)(cmd.length ^ cmd.command1 ^ cmd.data[0]);
                break;
              case IdTx.Program:
                // Length 17 is two command bytes plus 15 data bytes, which gives a 20-byte frame.
                cmd.length = 17;
                cmd.command1 = PROGRAM_SINGLE;
                cmd.command2 = PROGRAM_SINGLE2;
                cmd.data = new Byte[15];
                cmd.data[0] = 0x32;
                cmd.data[1] = 0x0f;
                cmd.data[2] = 0x0c;
                cmd.data[3] = 0xbb;
                cmd.data[4] = 0xeb;
              // Bytes 5 to 12 of the data block are the caller's eight bytes, so data must hold at
              // least eight elements.
              for(int i=0; i<8; i++)
                cmd.data[i+5] = data[i];
                cmd.data[13] = 0x00;
                cmd.data[14] = 0x03;
                // The XOR covers length, both command bytes and all 15 data bytes.
                cmd.bcc = (Byte)(cmd.length ^ cmd.command1 ^ cmd.command2);
              for(int i=0; i<15; i++)
                cmd.bcc = (Byte)(cmd.bcc ^ cmd.data[i]);
                break;
            default:
                // Unknown ids send nothing and leave txBytes unchanged.
                return false;
            }

            // txBytes gives the caller the exact frame that was written.
            txBytes = ConvertToBytes(cmd);
            comm.WriteBytes(txBytes);
            return true;
        }

        //==============================================================
        // 材料リーダからコマンド受信
        //==============================================================

        //--------------------------------------------------
        //	RFIDからの受信応答
        //	引数：	rxBytes	元の受信応答
        //			data		受信応答解析結果
        //			返値		true:成功　false:失敗
        //--------------------------------------------------
        public bool ReceiveMessage(ref Byte[] rxBytes, ref RFIDDataRx dataRx)
        {
            // RX_ID_ERROR_READ is only set when bytes were read but the frame is malformed. A
            // closed port or failed read leaves dataRx untouched.
            if (!comm.IsOpen)
                return false;

            RFIDCommandRx rx = new RFIDCommandRx();
            if (!comm.ReadBytes(ref rxBytes))
                return false;

            if (rxBytes.Length < 2 || rxBytes[0] != SOH)
            {
                dataRx.id = RX_ID_ERROR_READ;
                return false;
            }

            // A second byte of 1 marks a write acknowledgement: SOH, length, status, bcc. Only id
            // = 0 is reported back.
            if (rxBytes[1] == 1)
            {				// ライト成功
                if (rxBytes.Length < 4)
                {
                    dataRx.id = RX_ID_ERROR_READ;
                    return false;
                }
                rx.start = rxBytes[0];
                rx.length = rxBytes[1];
                rx.status = rxBytes[2];
                rx.bcc = rxBytes[3];

                dataRx.id = 0;
                return true;

            }
            else if (rxBytes[1] == READ_NORMAL)
            {	// ID読み出し
                // An ID reply is 12 bytes: SOH, length, status, eight ID bytes, bcc.
                if (rxBytes.Length < 12)
                {
                    dataRx.id = RX_ID_ERROR_READ;
                    return false;
                }
                rx.start = rxBytes[0];
                rx.length = rxBytes[1];
                rx.status = rxBytes[2];
                // データ部分コピー
                rx.data = new byte[8];
                for (int i = 0; i < 8; i++)
                    rx.data[i] = rxBytes[i + 3];

                rx.bcc = rxBytes[11];

                // メモリタイプを調べる
                dataRx.type = rx.status & 3;

                // IDを格納
                dataRx.id = BitConverter.ToInt64(rx.data, 0);

                return true;
            }
            else
            {		// その他のメッセージへの返事
                if (rxBytes.Length < 3)
                {
                    dataRx.id = RX_ID_ERROR_READ;
                    return false;
                }
                else
                {
                    // メモリタイプを調べる
                    dataRx.type = rxBytes[2] & 3;
                    // Any other reply with at least three bytes counts as success, with only the
                    // memory type taken from it.
                    dataRx.id = RX_ID_OTHER_READ;
                    return true;
                }
            }
        }


        //==============================================================
        // 材料リーダへ送信するコマンドの構成
        //==============================================================
        private struct RFIDCommandTx
        {
            public Byte start;				// スタートSOH
            public Byte length;				// コマンドブロックのデータオクテット数
            public Byte command1;			// コマンド要素(その1)
            public Byte command2;			// コマンド要素(その2)
            public Byte[] data;				// データ IDは64ビット
            public Byte bcc;				// チェックサムBCC
        };


        //--------------------------------------------------
        //	メッセージの送信
        //	引数：	tx	生成する送信バイト列
        //	返値：	生成したバイト列
        //--------------------------------------------------
        private Byte[] ConvertToBytes(RFIDCommandTx tx)
        {
            // The array size is the length byte plus SOH, the length byte itself and bcc. The
            // check byte goes in the last slot, index 2 + length.
            Byte[] txBytes = new byte[(3 + tx.length)];
            txBytes[0] = tx.start;
            txBytes[1] = tx.length;
            txBytes[2] = tx.command1;
            // A zero command2 means the command has one byte, so the data then starts one slot
            // earlier. For Program, 15 data bytes fill indices 4 to 18 and bcc goes at 19.
            if (tx.command2 != 0)
            {
                txBytes[3] = tx.command2;
                for (int i = 0; i < tx.length - 2; i++)
                    txBytes[i + 4] = tx.data[i];
            }
            else
            {
                for (int i = 0; i < tx.length - 1; i++)
                    txBytes[i + 3] = tx.data[i];
            }
            txBytes[2 + tx.length] = tx.bcc;
            
            return txBytes;
        }
    }

}
