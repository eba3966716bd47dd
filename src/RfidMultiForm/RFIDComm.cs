/*
 * Talks to the reader by building request packets, writing them through an Rs232c object, reading
 * the reply and turning an inventory answer into an RfidData array. Callers construct it with a
 * port and baud rate, call Open, pair each SendMessage with a ReceiveMessage, and call Close when
 * done. A packet is SOH, a two-byte length of the whole packet, a two-byte node address, a command
 * flag and a command, followed by data and two check bytes.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace RfidMultiForm
{
	/// <summary>
	/// Rfidデータ送受信用のユーティリティクラスです
	/// </summary>
	public class RFIDComm
	{
		//Rfid送信パケット構造体
		private struct RfidPacketTx{
			/// <summary>
			/// The fields follow the byte order on the wire; ConvertToBytes copies them one at a
			/// time in this order.
			/// </summary>
			public byte	sof;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=2)]
			public byte[]  length;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=2)]
			public byte[]  nodeAddress;
			public byte	commandFlag;
			public byte	command;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=1)]
			public byte[]  data;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=2)]
			public byte[]  bcc;
		}
		const byte COMMAND_FLAG_REQUEST_SELECTED = 0x10;
		const byte COMMAND_FLAG_REQUEST_ALL		= 0x00;
		const byte COMMAND_FLAG_RESPONSE_ERROR	= 0x10;
		const byte COMMAND_FLAG_RESPONSE_OK		= 0x00;
		const byte SOH					= 0x01;
		//コマンド パラメータ定数
		const byte READ_DETAILS			= 0x05;
		const byte COMMAND_ISO						= 0x60;
		const byte ISO_INVENTORY					= 0x01;
	
		private Rs232c comm;		//RFIDデータを送受信するためのRS232Cクラスのオブジェクト

		/// <summary>
		/// ポートとボーレートを指定して、<see cref="RFIDComm"/>のオブジェクトのインスタンスを新規に生成します。
		/// </summary>
		public RFIDComm(string port, int baudRate)
		{
			comm = new Rs232c(port, baudRate);
		}


		/// <summary>
		/// シリアルポートを取得/設定します。(取得/設定)
		/// </summary>
		public string Port{
			get{
				return comm.Port;
			} 
			set{
				comm.Port = value;
			}
		}

		/// <summary>
		/// シリアルポートをオープンします。
		/// </summary>
		/// <returns>オープンに成功すればTrue</returns>
		public bool Open(){
			return comm.Open();
		}

		/// <summary>
		/// シリアルポートをクローズします。
		/// </summary>
		public void Close(){
			comm.Close();
		}

		/// <summary>
		/// シリアルポートのオープン状態を取得します。
		/// </summary>
		public bool IsOpen{
			get {return comm.IsOpen;}
		}

		/// <summary>
		/// YRT-223Aにメッセージを送信する。
		/// </summary>
		public bool SendMessage(IdTx id, uint address, byte block, byte[] data){


			// Any exception, and any IdTx other than Inventory or ReadDetail, returns false. A
			// result of true only means the bytes were handed to WriteBytes.
			try{
				byte[] txBytes;
				ushort length;
				RfidPacketTx tx = new RfidPacketTx();
				tx.sof = SOH;
				tx.nodeAddress = new byte[2];
				tx.bcc = new byte[2];
				switch(id){
					case IdTx.Inventory:
						tx.commandFlag = COMMAND_FLAG_REQUEST_ALL;
						tx.data = new byte[5];
						tx.data[0] = 0x00;
						tx.data[1] = 0x17;
						tx.data[2] = ISO_INVENTORY;
						tx.data[3] = 0x00;
						// The total of 0x0E = 14 is seven header bytes, five data bytes (the last
						// left at zero) and two check bytes.
						length = 0x0E;
						tx.length  =BitConverter.GetBytes(length);
						tx.command = COMMAND_ISO;
						
						// The first check byte XORs every header and data byte, and the second is
						// its bitwise complement; the zeroed node address adds nothing.
						tx.bcc[0] = 
							(byte)(tx.sof ^ tx.length[0] ^ tx.length[1] ^ tx.nodeAddress[0] ^ tx.nodeAddress[1] ^ tx.commandFlag ^ tx.command);
						if(tx.data != null){
							for (int i = 0; i<tx.data.Length; i++){
								tx.bcc[0] = (byte)(tx.bcc[0] ^ tx.data[i]);
							}
						}
						tx.bcc[1] = (byte)~tx.bcc[0];
						break;
					case IdTx.ReadDetail:
						// Address zero sends no data, so the length is 9. Any other address
						// appends its four bytes in the machine's byte order, which gives 13.
						if(address == 0x00){
							tx.commandFlag = COMMAND_FLAG_REQUEST_ALL;
							tx.data = null;
							length = (ushort)(9 + 0);
							tx.length  =BitConverter.GetBytes(length);
						}else{
							tx.commandFlag = COMMAND_FLAG_REQUEST_SELECTED;
							tx.data = new byte[4];
							byte[] ad = BitConverter.GetBytes(address);
							for (int i = 0; i<4; i++){
								tx.data[i] = ad[i];
							}
							length = (ushort)(9 + tx.data.Length);
							tx.length  =BitConverter.GetBytes(length);
						}
						tx.command = READ_DETAILS;
						tx.bcc[0] = 
							(byte)(tx.sof ^ tx.length[0] ^ tx.length[1] ^ tx.nodeAddress[0] ^ tx.nodeAddress[1] ^ tx.commandFlag ^ tx.command);
						if(tx.data != null){
							for (int i = 0; i<tx.data.Length; i++){
								tx.bcc[0] = (byte)(tx.bcc[0] ^ tx.data[i]);
							}
						}
						tx.bcc[1] = (byte)~tx.bcc[0];
						break;
					default:
						return false;
				}

				txBytes = ConvertToBytes(tx);
				comm.WriteBytes(txBytes);
			}catch(Exception){
				return false;
			}

			return true;
		}

	
		/// <summary>
		/// YRT-223A からメッセージを受け取る。
		/// </summary>
		public bool ReceiveMessage(ref byte[] rxBytes, ref RfidData[] rfidDatas){
			ushort	length  = 0;
			byte	commandFlag = 0;
			byte	command = 0;
			byte[] data = null;
			// rxBytes must be large enough to hold the whole reply, because its size also sets the
			// size of the read buffer.
			byte[] rBytes = new byte[rxBytes.Length];

			ushort counter = 0;

			//新しいメッセージをResive bufferに追加
			if(!comm.IsOpen) return false;
			// Reads chunks until one holds the end of the message. The length comes from bytes 1–2
			// of the first chunk; e.g. length 33 with chunks of 20 and 13 bytes appends 20, then
			// breaks on the 13.
			while(true){
				if (!comm.ReadBytes(ref rBytes)) return false;
				if(counter == 0){
					if(rBytes.Length < 3) return false;
					length = BitConverter.ToUInt16(rBytes,1);
				}
				if(length  <= rBytes.Length + counter) break;
				for(int i = 0; i < rBytes.Length; i++){
					rxBytes[counter + i] = rBytes[i];
				}
				counter += (ushort)rBytes.Length;
			}
			// Only length - counter bytes of the last chunk are kept.
			for(int i = 0; i < length - counter; i++){
				rxBytes[counter +i] = rBytes[i];
			}
	 
			Array.Resize(ref rxBytes, length);

			// RX Bufferの解析
			if(rxBytes.Length < 7) {return false;}
			// A flag of 0x10 marks an error reply and returns false.
			commandFlag = rxBytes[5];
			if(rxBytes[0] != SOH) {return false;}
			//受け取ったメッセージがエラーの場合は処理終了
			if(commandFlag == COMMAND_FLAG_RESPONSE_ERROR) {return false;}

			// RX Bufferの解析:Command種別毎に解析
			command = rxBytes[6];
			switch(command){
				case COMMAND_ISO:// ISOタグインフォーメーション
					if(rxBytes.Length < 23){break;}
					
					ushort iso_dataLength = BitConverter.ToUInt16(rxBytes,7);
					
					ushort dsfId_afiVerBlockSize = BitConverter.ToUInt16(rxBytes,9);
					// After 13 bytes of overhead, each tag takes ten bytes from offset 10: status,
					// DSFID, then an 8-byte id. For example, 33 bytes gives (33-13)/10 = 2 tags.
					int tagCount = (rxBytes.Length - 13)/10;
					rfidDatas = new RfidData[tagCount];
					for(int i = 0; i < tagCount; i++){
						rfidDatas[i].status = rxBytes[10 + i*10];
						rfidDatas[i].dsfId = rxBytes[11 + i*10];
						rfidDatas[i].id = BitConverter.ToUInt64(rxBytes,12 + i*10);
					}
					break;
				case READ_DETAILS: // Cardプロパティ情報
					// The nine bytes from offset 7 are a four-byte id, a map byte, a two-byte
					// block size, a card type and a multi-block byte.
					data = new byte[9];
					Array.Copy(rxBytes,7,data,0,9);
					uint id = BitConverter.ToUInt32(data,0);
					byte map = data[4];
					ushort blockSize = BitConverter.ToUInt16(data,5);
					byte cardType = data[7];
					byte multiBlock = data[8];
					break;
				default: // 未知のコマンド
					return false;
			}
			return true;
		}

		/// <summary>
		/// Removes trailing zero bytes into a new array. An all-zero array gives an empty one, and
		/// an empty array throws IndexOutOfRangeException.
		/// </summary>
		private byte[] ChopBytes(byte[] bytes){
			int cnt = 0;
			do {
				if (bytes[bytes.Length - (1 + cnt)]!= 0) break;
				cnt++;
			}while(cnt < bytes.Length);

			byte[] rBytes = new byte[bytes.Length - cnt];
			for(int i = 0; i < rBytes.Length; i++){
				rBytes[i] = bytes[i];
			}
			return rBytes;
		}
		/// <summary>
		/// The output is sized from the length field, so the data must fit between offset 7 and the
		/// two check bytes written at the end.
		/// </summary>
		private byte[] ConvertToBytes(RfidPacketTx tx){
			ushort length = BitConverter.ToUInt16(tx.length,0);
			byte[] txBytes = new byte[length];

			txBytes[0] = tx.sof;
			txBytes[1] = tx.length[0];
			txBytes[2] = tx.length[1];
			txBytes[3] = tx.nodeAddress[0];
			txBytes[4] = tx.nodeAddress[1];
			txBytes[5] = tx.commandFlag;
			txBytes[6] = tx.command;
			if(tx.data != null){
				for(int i = 0; i < tx.data.Length; i++){
					txBytes[i + 7] = tx.data[i];
				}
			}
			txBytes[length -2] = tx.bcc[0];
			txBytes[length -1] = tx.bcc[1];
			return txBytes;
		}
	}

}
