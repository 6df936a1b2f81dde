/*
 * Parses a byte stream of '{'…'}' messages into InformantMsg objects incrementally and hands each
 * finished one to CompleteMessage. A message may be split over any number of Parse calls: Peek
 * decodes one UTF-8 character at a time, sets NeedMoreData when the bytes run out so MainLoop
 * returns, and keeps a cut multi-byte sequence in RestData for the next chunk. ContinueParsing
 * runs one step of the parse method for the current State, which either consumes one character
 * through Step or changes State and leaves the character for the next step. Token text gathers in
 * Buffer, and SaveParsedData files it by MessagePart and State into the header, a value or
 * key/value list, or nested meta lists held on the CurrentMetaList stack. Errors are logged and
 * mostly end in Reset, which drops the partial message and waits for the next '{'.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BriraTor.CGCommon;

namespace BriraTor.InformantAPI
{
    public class InformantProtocol
    {
        /// <summary>
        /// Receives each message whose closing '}' arrives with no meta list left open.
        /// </summary>
        public delegate void CompleteMsg(InformantMsg Msg);

        /// <summary>
        /// Receives the consumed text of a request message that Reset abandons after its header.
        /// </summary>
        public delegate void InvalidDataFormatInRequest(string MsgToLog);

        /// <summary>
        /// Shows which section of the message is being read, and decides where SaveParsedData files
        /// the token in Buffer.
        /// </summary>
        enum MsgPart
        {
            Hdr,
            KeyValueList,
            ValueList,
            MetaList,
            MetaListName,
            NamedMetaList
        };

        /// <summary>
        /// Holds the bytes being parsed: the current chunk, preceded by any cut UTF-8 bytes carried
        /// over from the previous chunk.
        /// </summary>
        private byte[] InData;
        /// <summary>
        /// Holds the leading bytes of a UTF-8 sequence that the previous chunk ended in the middle
        /// of. Parse prepends them while RestDataExists is set.
        /// </summary>
        private byte[] RestData;
        private bool RestDataExists;
        /// <summary>
        /// Collects the characters of the token being read. SaveParsedData empties it after each
        /// token.
        /// </summary>
        private StringBuilder Buffer = new StringBuilder();
        /// <summary>
        /// These arrays are reused by every Peek call to decode one character.
        /// </summary>
        private byte[] OneByteBuffer = new byte[1];
        private byte[] TwoByteBuffer = new byte[2];
        private byte[] ThreeByteBuffer = new byte[3];
        private InformantMsg CurrentMsg;
        /// <summary>
        /// Holds every character consumed by Step since the current message began, so the text can
        /// go to the IncompleteRequest callback.
        /// </summary>
        private StringBuilder MessageForLog = new StringBuilder();
        /// <summary>
        /// Holds the open meta lists with the innermost on top. Single items and finished lists are
        /// added to the top list.
        /// </summary>
        private Stack<MetaList> CurrentMetaList;
        private KeyValueList CurrentKeyValueList;
        private ValueList CurrentValueList;

        /// <summary>
        /// ContinueParsing picks the parse method from this state. States without their own case
        /// fall to ParseHdr or ParseData.
        /// </summary>
        enum StateName
        {
            StartMsg,
            StartHdr,
            MsgType,
            CtrMsgStatus,
            MsgStatus,
            Literal,
            LiteralQuoted,
            Identifier,
            Num,
            MetaItem,
            VarValue,
            Undefined,
        };

        private StateName State;
        /// <summary>
        /// Gives the state that the next SaveParsedData moves to. Afterwards SaveParsedData sets
        /// the default for the current MessagePart: VarValue in key/value or value lists, MetaItem
        /// in meta lists, Undefined in the header.
        /// </summary>
        private StateName NextState;
        private MsgPart MessagePart;

        /// <summary>
        /// Index of the next byte in InData to decode, set to zero by each Parse call.
        /// </summary>
        public int i { get; set; }

        public InformantProtocol()
        {
            // MessagePart starts as Hdr, the enum's first value, so this Reset skips the
            // incomplete-request branch and never reads the still-null CurrentMsg.
            Reset(); 
        }

        /// <summary>
        /// Takes the next chunk of the stream. All parser state carries over between calls, so a
        /// message may arrive in pieces.
        /// </summary>
        public void Parse(byte[] Data) 
        {
            NeedMoreData = false;
            if (RestDataExists)
            {
                // For example, if the previous chunk ended after the first two bytes of a
                // three-byte character, those two bytes start InData and Peek sees the whole
                // sequence.
                InData = new byte[RestData.Length + Data.Length];
                RestData.CopyTo(InData, 0);
                Data.CopyTo(InData, RestData.Length);
                RestDataExists = false;
            }
            else
           {
                InData = Data;
            }
            i = 0;
            // Returns once a step finds no more data, and the next Parse call continues from the
            // same state.
            MainLoop();
        }

        private void MainLoop()
        {
            try
            {
                do
                {
                    // Each call does at most one step, and the loop ends when Peek reports the end
                    // of InData.
                    ContinueParsing();
                } while (!NeedMoreData);
            }
            catch (InformantMsg.BadArg)
            {
                // A BadArg while building the message drops that message. MainLoop then carries on
                // from the current index, so the rest of the chunk is still read.
                Log("Parse", new List<object> { new String(System.Text.Encoding.UTF8.GetChars(InData)) }, "Failed to parse message when in state " + State.ToString() + ".", LogLevel.Error);
                Reset();
                MainLoop();
            }
        }

        public CompleteMsg CompleteMessage { get; set; }
        public InvalidDataFormatInRequest IncompleteRequest { get; set; }

        /// <summary>
        /// Returns the character at i and moves i past it only when incrementIndex is set, decoding
        /// one, two or three bytes by the lead byte. At the end of InData it returns '\0' and sets
        /// NeedMoreData, and callers check NeedMoreData rather than the character.
        /// </summary>
        private char Peek(bool incrementIndex = false)
        {
            if (i >= InData.Length)
            {
                NeedMoreData = true;
                // Ending exactly on a character boundary leaves nothing to carry over.
                RestDataExists = false;
                return '\0';
            }

            char[] Result;
            // Bytes below 0xC0 are decoded one at a time. This covers ASCII, which includes every
            // character the grammar treats specially.
            if (!IsUTF8Header(InData[i]))
            {
                OneByteBuffer[0] = InData[i];
                Result = System.Text.Encoding.UTF8.GetChars(OneByteBuffer);
                if (incrementIndex) i += 1;
                return Result[0];
            }

            if (IsUTF8TwoByteHeader(InData[i]) && i + 1 < InData.Length)
            {
                TwoByteBuffer[0] = InData[i];
                TwoByteBuffer[1] = InData[i + 1];
                Result = System.Text.Encoding.UTF8.GetChars(TwoByteBuffer);
                if (incrementIndex) i += 2;
                return Result[0];
            }

            if (IsUTF8ThreeByteHeader(InData[i]) && i + 2 < InData.Length)
            {
                ThreeByteBuffer[0] = InData[i];
                ThreeByteBuffer[1] = InData[i + 1];
                ThreeByteBuffer[2] = InData[i + 2];
                Result = System.Text.Encoding.UTF8.GetChars(ThreeByteBuffer);
                if (incrementIndex) i += 3;
                return Result[0];
            }

            // When the end of the chunk cuts the sequence, its bytes are kept in RestData and i is
            // not moved, so the character is decoded whole after the next Parse.
            if (IsUTF8TwoByteHeader(InData[i]) && (i + 1) >= InData.Length)
            {
                NeedMoreData = true;
                RestDataExists = true;
                RestData = new byte[1];
                RestData[0] = InData[i];
                return '\0';
            }

            if (IsUTF8ThreeByteHeader(InData[i]) && (i + 2) >= InData.Length)
            {
                NeedMoreData = true;
                RestDataExists = true;
                if ((i + 1) >= InData.Length)
                {
                    RestData = new byte[1];
                    RestData[0] = InData[i];
                }
                else
                {
                    RestData = new byte[2];
                    RestData[0] = InData[i];
                    RestData[1] = InData[i + 1];
                }
                return '\0';
            }

            //We need to take care of the situation when starting on the last byte of a string that is 
            //not utf8. In that case we might not only get one byte, despite the function's name...
            OneByteBuffer[0] = InData[i];
            // Lead bytes from 0xF0 up match neither length test and are also decoded one byte at a
            // time here.
            Result = System.Text.Encoding.UTF8.GetChars(OneByteBuffer);
            if (incrementIndex) i += 1;
            return Result[0];
        }

        /// <summary>
        /// Returns true for any multi-byte lead byte. Continuation bytes 0x80 to 0xBF lie below it,
        /// so Peek decodes them singly.
        /// </summary>
        private bool IsUTF8Header(byte b)
        {
            return b >= 0xC0; //1100 0000
        }

        private bool IsUTF8TwoByteHeader(byte b)
        {
            return b >= 0xC0 && b < 0xE0; //1100 0000 & < 1110 0000 
        }

        private bool IsUTF8ThreeByteHeader(byte b)
        {
            return b >= 0xE0 && b < 0xF0; //1110 0000 & < 1111 0000 
        }

        /// <summary>
        /// Set by Peek when InData is exhausted. While it is set, Step, SaveToBuffer and the parse
        /// methods do nothing, and MainLoop returns.
        /// </summary>
        private bool NeedMoreData { get; set; }

        /// <summary>
        /// Runs one step for the current State: it either consumes one character or changes State
        /// and leaves the character for the next step.
        /// </summary>
        private void ContinueParsing()
        {
            if (NeedMoreData) return;

            switch (State)
            {
                case StateName.VarValue:
                    ParseVarValue();
                    return;

                case StateName.MsgType:
                case StateName.MsgStatus:
                case StateName.Identifier:
                    ParseIdentifier();
                    return;

                case StateName.Num:
                    ParseNum();
                    return;

                case StateName.Literal:
                case StateName.LiteralQuoted:
                    ParseLiteral();
                    return;

                case StateName.MetaItem:
                    ParseMetaItem();
                    return;

                default:
                    // States with no case of their own (StartMsg, StartHdr, CtrMsgStatus,
                    // Undefined) go to the header or the data parser according to MessagePart.
                    if (MessagePart == MsgPart.Hdr)
                        ParseHdr();
                    else
                        ParseData();
                    break;
            }
        }

        /// <summary>
        /// Drops the message being built and returns to waiting for '{'.
        /// </summary>
        private void Reset()
        {
            // For a request abandoned after its header, this first consumes input up to the next
            // '{' or the end of the chunk, so MessageForLog holds the rest of that message, and
            // then reports the text.
            if (MessagePart != MsgPart.Hdr && CurrentMsg.MessageType == "request" && IncompleteRequest != null)
            {
                while (Peek() != '{' && !NeedMoreData)
                {
                    Step();
                }

                IncompleteRequest(MessageForLog.ToString());
            }

            Buffer.Clear();
            MessageForLog.Clear();

            State = StateName.StartMsg;
            NextState = StateName.Undefined;
            MessagePart = MsgPart.Hdr;
            CurrentMsg = new InformantMsg();
            CurrentMetaList = new Stack<MetaList>();
            CurrentKeyValueList = new KeyValueList();
            CurrentValueList = new ValueList();
        }

        /// <summary>
        /// Whitespace is kept only while State is Literal and dropped everywhere else, so the input
        /// 1 2 read as a number gives 12.
        /// </summary>
        private void SaveToBuffer(char p)
        {
            if (!NeedMoreData)
            {
                if (State == StateName.Literal)
                {
                    Buffer.Append(p);
                }
                else
                {
                    if (!char.IsWhiteSpace(p))
                    {
                        Buffer.Append(p);

                    }
                }
            }
        }

        private void Step(StateName NewNextState)
        {
            if (!NeedMoreData)
            {
                NextState = NewNextState;
                Step();
            }
        }

        /// <summary>
        /// Consumes the character at i and records it in MessageForLog.
        /// </summary>
        private void Step() 
        {
            if (!NeedMoreData)
            {
                char Current = Peek(true); //Increments the index i to the next character.
                MessageForLog.Append(Current);
            }
        }

        /// <summary>
        /// Reads a header shaped as '{[type~status~value~…]'. While State is StartMsg, every
        /// character before '{' is consumed without being looked at.
        /// </summary>
        private void ParseHdr()
        {
            char Current = Peek(false);

            if (!NeedMoreData)
            {
                if (State != StateName.StartMsg || Current == '{')
                {
                    switch (Current)
                    {
                        case '{':
                            if (State == StateName.StartMsg)
                            {
                                State = StateName.StartHdr;
                            }
                            else
                            {
                                Log("ParseHdr", null, "Parsing of header failed. Found { when expecting [. ", LogLevel.Error);
                                Reset();
                                // The nested call has read the '{' as the start of the next message.
                                ContinueParsing();
                                return;
                            }
                            break;

                        case '[':
                            if (State == StateName.StartHdr)
                            {
                                State = StateName.MsgType;
                                NextState = StateName.CtrMsgStatus;
                            }
                            else
                            {
                                Log("ParseHdr", null, "Parsing of header failed. Found [ when expecting message type. Throwing illegal char away! Trying to continue.", LogLevel.Error);

                            }
                            break;

                        case '~':
                            if (State == StateName.CtrMsgStatus)
                            {
                                // The '~' after the type introduces the status, which
                                // ParseIdentifier reads.
                                State = StateName.MsgStatus;
                            }
                            else
                            {
                                // A '~' after the status or after a header value starts the next
                                // value. In state Undefined, SaveParsedData files nothing and only
                                // switches State to VarValue.
                                SaveParsedData(StateName.VarValue);
                            }
                            break;

                        case ']':
                            if (State != StateName.MsgType)
                            {
                                // Files any pending token and passes the rest of the message to
                                // the data and meta list parsers.
                                SaveParsedData();
                                MessagePart = MsgPart.MetaList;
                            }
                            else
                            {
                                Log("ParseHdr", null, "Parsing of header failed. Found ] when in state " + State.ToString() + ".Reseting state to find next message.", LogLevel.Error);
                                Reset();
                            }
                            break;

                        case '\\':
                        default:
                            if (State != StateName.StartMsg)
                            {
                                SaveToBuffer(Current);
                            }
                            break;
                    }
                }
                Step();
            }
        }

        /// <summary>
        /// Runs while State is Undefined after the header's ']'. A '~' moves on to list parsing,
        /// and a ']' closes an open meta list.
        /// </summary>
        private void ParseData()
        {
            char Current = Peek(false);
            if (!NeedMoreData)
            {
                switch (Current)
                {
                    case ']':
                        if (!CloseMetaList())
                            return;
                        break;
                    case '~':
                        // SaveParsedData stores nothing in state Undefined, so this only moves
                        // State to MetaItem, where list parsing starts.
                        SaveParsedData(StateName.MetaItem);
                        break;
                    default:
                        SaveToBuffer(Current);
                        break;
                }
                Step();
            }
        }

        /// <summary>
        /// A ']' with no open list means the nesting is broken, so the message is dropped and
        /// parsing restarts at the ']'; false tells the caller that the restart has stepped already.
        /// </summary>
        private bool CloseMetaList()
        {
            if (CurrentMetaList.Count > 0)
            {
                // With part MetaList and state MetaItem, SaveParsedData pops the top list (see its
                // MetaItem case).
                MessagePart = MsgPart.MetaList;
                State = StateName.MetaItem;
                SaveParsedData();
                return true;
            }
            else
            {
                Log("CloseMetaList", null, "No meta list to close.", LogLevel.Error);
                Reset();
                ContinueParsing();
                return false;
            }
        }

        /// <summary>
        /// Decides what the next item is from its first character: '&lt;' starts a value list, '('
        /// a key/value list, '[' a nested list and '}' ends the message, while any other non-blank
        /// character starts a single value.
        /// </summary>
        private void ParseMetaItem()
        {
            char Current = Peek(false);
            if (!NeedMoreData)
            {
                switch (Current)
                {
                    case '<':
                        Step();

                        MessagePart = MsgPart.ValueList;
                        State = StateName.VarValue;
                        break;

                    case '(':
                        Step();
                        MessagePart = MsgPart.KeyValueList;
                        State = StateName.Identifier;
                        break;

                    case '}':
                        // The '}' is left unread. HandleCompleteMsg returns to StartMsg, and
                        // ParseHdr then skips the '}' as a character before '{'.
                        HandleCompleteMsg();
                        break;

                    case '~':
                        Step();
                        break;

                    case ']':
                        if (CloseMetaList())
                            Step();
                        break;

                    case '[':
                        Step();

                        // For 'name=[', ParseIdentifier already pushed the named list at '=', so
                        // no second list is pushed here.
                        if (MessagePart != MsgPart.NamedMetaList)
                            Add(new MetaList());

                        MessagePart = MsgPart.MetaList;
                        State = StateName.MetaItem;
                        break;

                    case '\\':
                    default:
                        if (Char.IsWhiteSpace(Current))
                        {
                            Step();
                        }
                        else
                        {
                            // The character is left unread for ParseVarValue to classify.
                            State = StateName.VarValue;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Skips to the start of one value and picks its parser. A '&gt;' or ')' instead ends the
        /// open value or key/value list.
        /// </summary>
        private void ParseVarValue()
        {
            char Current = Peek(false);
            if (!NeedMoreData)
            {
                if (Char.IsWhiteSpace(Current))
                {
                    Step();
                }
                else
                {
                    switch (Current)
                    {
                        case '~':
                            Step();
                            break;

                        case '>':
                        case ')':
                            // With State VarValue, SaveParsedData adds the finished list to the
                            // top meta list and moves to MetaItem. The closing character is
                            // consumed afterwards.
                            SaveParsedData(StateName.MetaItem);
                            Step();
                            break;

                        case '"':
                            State = StateName.Literal;
                            Step();
                            break;

                        default:
                            // Buffer is empty here, so a digit or '-' starts a number and a letter
                            // starts an identifier. A '.' or '_' fits neither and resets the
                            // parser.
                            if (isLegalNum(Current))
                            {
                                State = StateName.Num;
                            }
                            else if (isLegalIdentifier(Current))
                            {
                                State = StateName.Identifier;
                            }
                            else
                            {
                                Log("ParseVarValue", null, "Parsing of VarValue failed because a VarValue cannot start with "+ Current+". MessagePart was "+MessagePart.ToString(), LogLevel.Error);
                                Reset();
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Appends number characters until an end character. An illegal character is logged and
        /// skipped rather than stored.
        /// </summary>
        private void ParseNum()
        {
            char Current = Peek(false);
            if (!NeedMoreData)
            {
                // At an end character, IsEndControlChar has already filed the number, and the end
                // character stays unread for the next state.
                if (!IsEndControlChar(Current))
                {
                    if (isLegalNum(Current))
                    {
                        SaveToBuffer(Current);
                    }
                    else
                    {
                        Log("ParseNum", null, "Parsing of num failed. " + Current + " cannot be included in a num.", LogLevel.Error);
                    }
                    Step();
                }
            }
        }

        /// <summary>
        /// Buffer.Length makes the test depend on position: '-' is legal only first and '.' only
        /// after a first character. Whitespace passes, but SaveToBuffer drops it. For example, -1.5
        /// is accepted character by character.
        /// </summary>
        private bool isLegalNum(char p)
        {
            if (p >= '0' && p <= '9') return true;
            if (p == '-' && Buffer.Length == 0) return true;
            if (p == '.' && Buffer.Length > 0) return true;
            if (Char.IsWhiteSpace(p)) return true;
            return false;
        }

        /// <summary>
        /// Reads a name up to an end character. In a key/value list, '=' ends the key; elsewhere,
        /// '=' makes the name read so far the name of a new meta list.
        /// </summary>
        private void ParseIdentifier()
        {
            char Current = Peek(false);
            if (!NeedMoreData)
            {
                if (!IsEndControlChar(Current))
                {
                    if (Current == '=')
                    {
                        if (MessagePart == MsgPart.KeyValueList)
                        {
                            SaveParsedData(StateName.VarValue);
                            Step();
                        }
                        else
                        {
                            // For example, with 'cfg=[a]' this pushes an empty list and the
                            // MetaListName step names it cfg. NamedMetaList then tells
                            // ParseMetaItem not to push again at '['.
                            Add(new MetaList());
                            MessagePart = MsgPart.MetaListName;
                            SaveParsedData(StateName.MetaItem);
                            MessagePart = MsgPart.NamedMetaList;
                            Step();
                        }
                    }
                    else
                    {
                        if (isLegalIdentifier(Current))
                        {
                            SaveToBuffer(Current);
                        }
                        else
                        {
                            Log("ParseIdentifier", new List<object> { new String(System.Text.Encoding.UTF8.GetChars(InData)), i }, "Parsing of identifier failed. " + Current + " cannot be a part of an identifier.", LogLevel.Error);
                        }                       
                        Step();
                    }
                }
            }
        }

        /// <summary>
        /// Letters may start a name, while digits and '_' may only follow one. So a_1 is legal, but
        /// _a and 1a are not.
        /// </summary>
        private bool isLegalIdentifier(char p)
        {
            if (p >= 'a' && p <= 'z') return true;
            if (p >= 'A' && p <= 'Z') return true;
            if (p >= '0' && p <= '9' && Buffer.Length > 0) return true;
            if (p == '_' && Buffer.Length > 0) return true;
            if (Char.IsWhiteSpace(p)) return true;
            return false;
        }

        /// <summary>
        /// Collects a quoted string up to the closing '"', which is consumed. A backslash is
        /// dropped and the character after it is kept as it is, so the input "a\"b" yields a"b.
        /// </summary>
        private void ParseLiteral()
        {
            char Current = Peek(false);
            if (!NeedMoreData)
            {
                if (State == StateName.Literal)
                {
                    switch (Current)
                    {
                        case '"':
                            SaveParsedData();
                            Step();
                            break;
                        case '\\':
                            State = StateName.LiteralQuoted;
                            Step();
                            break;
                        default:
                            SaveToBuffer(Current);
                            Step();
                            break;
                    }
                }
                else
                {
                    // State goes back to Literal before the save, so an escaped whitespace
                    // character is kept as well.
                    State = StateName.Literal;
                    SaveToBuffer(Current);
                    Step();
                }
            }
        }

          /// <summary>
          /// For ']', '&gt;', ')', '~' and '}', this files the current token and returns true
          /// without consuming the character, so the next state sees it.
          /// </summary>
          private bool IsEndControlChar(char p)
          {
              switch (p)
            {
                case ']':
                case '>':
                case ')':
                case '~':
                case '}':
                    if (p == '~' && Buffer.Length == 0)
                        Log("IsEndControlChar", null, "Got empty value when in state " + State.ToString(), LogLevel.Error);

                    SaveParsedData();
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The given state applies to this one transition only, because SaveParsedData then sets
        /// NextState back to the default for the MessagePart.
        /// </summary>
        private void SaveParsedData(StateName NewNextState)
        {
            NextState = NewNextState;
            SaveParsedData();
        }

        private void Add(MetaList item)
        {
            CurrentMetaList.Push(item);
        }

        /// <summary>
        /// An item arriving with no list open is dropped.
        /// </summary>
        private void Add(MetaItem item)
        {
            if (CurrentMetaList.Count > 0)
                CurrentMetaList.Peek().Add(item);
        }

        private void SetName(Identifier Name)
        {
            if (CurrentMetaList.Count > 0)
                CurrentMetaList.Peek().SetName(Name);
        }

        /// <summary>
        /// Files Buffer according to MessagePart and State, clears Buffer and moves State to
        /// NextState.
        /// </summary>
        private void SaveParsedData()
        {
            if (MessagePart == MsgPart.Hdr)
            {
                switch (State)
                {
                    case StateName.MsgType:
                        CurrentMsg.MessageType = Buffer.ToString();
                        break;
                    case StateName.MsgStatus:
                        CurrentMsg.MessageStatus = Buffer.ToString();
                        break;
                    case StateName.Identifier:
                        CurrentMsg.AddVarValue(new Identifier(Buffer.ToString()));
                        break;
                    case StateName.Literal:
                        CurrentMsg.AddVarValue(new Literal(Buffer.ToString()));
                        break;
                    case StateName.Num:
                        CurrentMsg.AddVarValue(new Num(Buffer.ToString()));
                        break;
                }
            }
            else if (MessagePart == MsgPart.KeyValueList)
            {
                switch (State)
                {
                    case StateName.Identifier:
                        CurrentKeyValueList.Add(new Identifier(Buffer.ToString()));
                        break;
                    case StateName.Literal:
                        CurrentKeyValueList.Add(new Literal(Buffer.ToString()));
                        break;
                    case StateName.Num:
                        CurrentKeyValueList.Add(new Num(Buffer.ToString()));
                        break;
                    case StateName.VarValue:
                        // The key/value list is complete: it joins the top meta list and reading
                        // returns to the meta list part.
                        Add(CurrentKeyValueList);
                        MessagePart = MsgPart.MetaList;
                        CurrentKeyValueList = new KeyValueList();
                        break;
                }
            }
            else if (MessagePart == MsgPart.ValueList)
            {
                switch (State)
                {
                    case StateName.Identifier:
                        CurrentValueList.Add(new Identifier(Buffer.ToString()));
                        break;
                    case StateName.Literal:
                        CurrentValueList.Add(new Literal(Buffer.ToString()));
                        break;
                    case StateName.Num:
                        CurrentValueList.Add(new Num(Buffer.ToString()));
                        break;
                    case StateName.VarValue:
                        Add(CurrentValueList);
                        MessagePart = MsgPart.MetaList;
                        CurrentValueList = new ValueList();
                        break;
                }
            }
            else if (MessagePart == MsgPart.MetaList)
            {
                switch (State)
                {
                    case StateName.Identifier:
                        Add(new Identifier(Buffer.ToString()));
                        break;
                    case StateName.Literal:
                        Add(new Literal(Buffer.ToString()));
                        break;
                    case StateName.Num:
                        Add(new Num(Buffer.ToString()));
                        break;
                    // When a list closes, the popped list becomes CurrentMsg.Data and, if another
                    // list is still open, is added to it. For example, with [a~[b]] the inner
                    // close sets Data to [b] and adds it to the outer list; the outer close then
                    // sets Data to the outer list, which the message keeps.
                    case StateName.MetaItem:
                        if (CurrentMetaList.Count > 0) //Nested lists
                        {
                            CurrentMsg.Data = CurrentMetaList.Pop();
                            if (CurrentMetaList.Count > 0) CurrentMetaList.Peek().Add(CurrentMsg.Data);
                        }
                        break;
                }
            }
            else if (MessagePart == MsgPart.MetaListName)
            {
                // Names the list that ParseIdentifier pushed at '='.
                SetName(new Identifier(Buffer.ToString()));
            }

            Buffer.Clear();
            State = NextState;

            // Sets the default next state for this part. Callers that need a different one use the
            // overload, which sets NextState before this runs.
            switch (MessagePart)
            {
                case MsgPart.KeyValueList:
                case MsgPart.ValueList:
                    NextState = StateName.VarValue;
                    break;
                case MsgPart.MetaList:
                case MsgPart.MetaListName:
                case MsgPart.NamedMetaList:
                    NextState = StateName.MetaItem;
                    break;
                case MsgPart.Hdr:
                default:
                    NextState = StateName.Undefined;
                    break;
            }

        }

        /// <summary>
        /// Delivers the message only when every list is closed. A '}' with lists still open is an
        /// error, and the message is dropped.
        /// </summary>
        private void HandleCompleteMsg()
        {
            if (CurrentMetaList.Count == 0)
            {
                if (CompleteMessage != null)
                {
                    CompleteMessage(CurrentMsg);
                }
                else
                {
                    Log("HandleCompleteMsg",null,"No delegate for parse result.", LogLevel.Debug);
                }
                // Clears state directly instead of calling Reset, which would treat a finished
                // request as incomplete and report it to IncompleteRequest.
                CurrentMsg = new InformantMsg();
                CurrentMetaList = new Stack<MetaList>();
                CurrentKeyValueList = new KeyValueList();
                CurrentValueList = new ValueList();
                State = StateName.StartMsg;
                NextState = StateName.Undefined;
                MessagePart = MsgPart.Hdr;
                MessageForLog.Clear();
                Buffer.Clear();
            }
            else
            {
                Log("HandleCompleteMsg", null, "Recieved end char to early!", LogLevel.Error);
                Reset();
            }        
        }

        /// <summary>
        /// Wraps a parser error or debug note in a LogInfoMsg named after the runtime type and
        /// passes it to LogHandler.
        /// </summary>
        private void Log(string method, List<object> Args,string Text, LogLevel LogLvl)
        {
            LogHandler.Log(new LogInfoMsg 
            {
                Module = this.GetType().Name,
                Method = method,
                Args = new LogInfoMsg.Arguments(Args),
                LogText = Text,
                LogLvl = LogLvl
            });
        }

    }
}
