/*
 * Splits a time text into tokens at once. The constructor calls Next until it gives an EOF token
 * and keeps every token, EOF included, in TokenizedData. Next skips whitespace and returns a run
 * of digits as TimeUnit, '-' or ',' as Symbol, and any other single character as Unknown. pos is
 * the read position and savePos the start of the current token.
 */
using System;
using System.Collections.Generic;

namespace BriraTor.ReportLib
{
    public class TimeTokenizer
    {
        // ********************
        //  Tokenizer-class
        //      Gets a list on numbered days
        // ********************
        private const char EOF = '\0';
        private int pos = 0;
        private int savePos = 0;

        public List<TimeToken> TokenizedData { get; private set; }

        private char[] symbolChars = { '-', ',' };
        public TimeTokenizer(string data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            Data = data;

            Reset();

            TokenizedData = new List<TimeToken>();
            TimeToken last;
            do
            {
                last = Next();
                // The EOF token is stored too, so TokenizedData is never empty; for an empty text
                // it holds only EOF.
                TokenizedData.Add(last);
            } while (last.Kind != TimeTokenKind.EOF);

        }
        private string Data { get; set; }
        private void Reset()
        {
            pos = 0;
            savePos = 0;
        }

        char LA(int count)
        {
            // Reading past the end gives the EOF character instead of throwing, which ends every
            // scan loop; a '\0' inside the data is read as the end as well.
            if (pos + count >= Data.Length)
                return EOF;
            return Data[pos + count];
        }

        char Consume()
        {
            char ret = Data[pos];
            pos++;
            return ret;
        }

        TimeToken CreateToken(TimeTokenKind kind, string value)
        {
            return new TimeToken(kind, value);
        }

        TimeToken CreateToken(TimeTokenKind kind)
        {
            // The token text is the span from savePos to pos, so StartRead must run before the
            // first Consume of a token.
            string tokenValue = Data.Substring(savePos, pos - savePos);
            return new TimeToken(kind, tokenValue);
        }

        void StartRead()
        {
            savePos = pos;
        }

        bool IsSymbol(char c)
        {
            for (int i = 0; i < symbolChars.Length; i++)
            {
                if (symbolChars[i] == c)
                    return true;
            }
            return false;
        }

        private TimeToken Next()
        {
            char lookAhead;
            while (true)
            {
                lookAhead = LA(0);
                switch (lookAhead)
                {
                    case '0': case '1': case '2': case '3': case '4': case '5': case '6': case '7': case '8': case '9':
                        return ReadTimeUnit();

                    case EOF:
                        return CreateToken(TimeTokenKind.EOF, string.Empty);

                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        Consume();
                        break;

                    default:
                        if (IsSymbol(lookAhead))
                        {
                            StartRead();
                            Consume();
                            return CreateToken(TimeTokenKind.Symbol);
                        }
                        else
                        {
                            StartRead();
                            Consume();
                            return CreateToken(TimeTokenKind.Unknown);
                        }
                }
            }
        }

        #region Read
        /// <summary>
        /// Example: "12-3" gives TimeUnit "12", Symbol "-", TimeUnit "3", then EOF.
        /// </summary>
        private TimeToken ReadTimeUnit()
        {
            StartRead();
            Consume();
            while (true)
            {
                char lookAhead = LA(0);
                // Char.IsDigit also accepts non-ASCII digits after the first character, though
                // only '0' to '9' can start a unit.
                if (!Char.IsDigit(lookAhead))
                    break;
                Consume();
            }
            return CreateToken(TimeTokenKind.TimeUnit);

        }
        #endregion


    }
}
