/*
 * Holds one protocol message and renders it as wire text in the form {[type~status~value~…]~data}.
 * This is the text that CGPort encodes as UTF-8 and sends. A new message is an event with status
 * "ok", no values and an empty MetaList.
 */
using System;
using System.Collections.Generic;

namespace BriraTor.InformantAPI
{
	public class InformantMsg
	{
		public enum MsgType
		{
			requestMsg = 0,
			replyMsg = 1,
			eventMsg = 2
		};

		public class BadArg : Exception
		{
			public BadArg()
			{
			}

		}

		private MsgType fMsgType;
		private Identifier fMsgStatus;
		private List<VarValue> fValues;	// value list


		public InformantMsg()
		{
			fValues = new List<VarValue>();
			Data = new MetaList();

			this.fMsgStatus = new Identifier("ok");
			this.fMsgType = MsgType.eventMsg;
		}

		public override string ToString()
		{
			// With type request, two values and data D, this gives "{[request~S~V1~V2]~D}", where
			// S, V1, V2 and D are the Build outputs.
			var strResult = "{[" + MessageType + '~' + fMsgStatus.Build();

			fValues.ForEach(Item => strResult = strResult + '~' + Item.Build());

			strResult = strResult + "]~" + this.Data.Build() + "}";

			return strResult;
		}

		public string MessageType
		{
			get { return MsgTypeAsString(); }
			set { SetMsgType(value); }
		}
		/// <summary>
		/// Only the exact lowercase words are accepted; any other string throws BadArg and leaves
		/// the type unchanged.
		/// </summary>
		private void SetMsgType(string data)
		{
			if (data == "request")
				fMsgType = MsgType.requestMsg;
			else if (data == "reply")
				fMsgType = MsgType.replyMsg;
			else if (data == "event")
				fMsgType = MsgType.eventMsg;
			else
				throw new BadArg();
		}

		private string MsgTypeAsString()
		{
			switch (fMsgType)
			{
				case MsgType.requestMsg:
					return "request";
				case MsgType.replyMsg:
					return "reply";
				case MsgType.eventMsg:
					return "event";
				default:
					// Reached only for a value outside the three members, such as a cast integer.
					return "Unknown message type";
			}
		}

		public string MessageStatus { get => fMsgStatus.Value; set => SetMsgStatus(value); }
		private void SetMsgStatus(string data)
		{
			fMsgStatus = new Identifier(data);
		}

		public void AddVarValue(VarValue data)
		{
			fValues.Add(data);
		}

		public MetaList Data { get; set; }
		
			

	}


	public class InvalidFormatInRequestReply : InformantMsg
	{
		public InvalidFormatInRequestReply(string faultyRequest) : base()
		{
			// Sets the type through the string property, so it must use one of the three accepted
			// words.
			MessageType = "reply";
			MessageStatus = "invalidDataFormatInRequest";
		}
	}
}
