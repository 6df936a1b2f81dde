/*
 * Splits macro text into literal runs and {name} placeholders, one token per call to Next, until
 * an EOF token. Reset starts the scan over. Unlike FormulaTokenizer, it looks no names up, leaves
 * Token.Term null and counts newlines inside Consume. Each run of text up to the next '{' becomes
 * one Unknown token. A '{' with no closing '}' throws FormulaParserException.
 */
using BriraTor.ReportLib;
using System;

namespace BriraTor.FormulaParser {
    public class MacroTokenizer {
        public string Data { get; private set; }
        public MacroTokenizer(String data) {
            if (data == null) throw new ArgumentNullException("data");
            this.Data = data;
            Reset();
        }

        public void Reset() {
            line = 1;
            column = 1;
            pos = 0;
            saveCol = 0;
            savePos = 0;
            saveLine = 0;
        }

        protected char LA(int count) {
            if ((pos + count) >= this.Data.Length)
                return EOF;

            return Data[pos + count];
        }

        protected char Consume() {
            char next = this.Data[pos];
            pos++;
            column++;
            // Line and column update here, so every token's saved position accounts for earlier
            // newlines.
            if (next == '\n') {
                line++;
                column = 1;
            }

            return next;

        }

        protected Token CreateToken(TokenKind kind, String value) {
            return new Token(kind, value, line, column, pos, pos);
        }

        protected Token CreateToken(TokenKind kind) {

            String value = Data.Substring(savePos, pos - savePos);

            return new Token(kind, value, saveLine, saveCol, savePos, pos - 1);
        }

        protected Token CreateToken(TokenKind kind, int startPos, int endPos) {
            String value = Data.Substring(savePos, pos - savePos);
            return new Token(kind, value, saveLine, saveCol, startPos, endPos);
        }

        public Token Next() {
            char ch;

            ch = LA(0);

            switch (ch) {


                /**
                 * Check for end of file.
                 */
                case EOF:
                    return CreateToken(TokenKind.EOF, String.Empty);


                case '{':
                    return ReadTerm();
                default:
                    return ReadUnknown();                   
            }


        }

        private void StartRead() {
            saveLine = line;
            saveCol = column;
            savePos = pos;
        }

        /// <summary>
        /// Next calls this only on a character that is neither EOF nor '{', so the first Consume is
        /// in bounds.
        /// </summary>
        protected Token ReadUnknown() {
            StartRead();
            Consume();
            while (true) {
                char c = LA(0);
                if (c == '{' || c == EOF)
                    break;
                Consume();
            }
            return CreateToken(TokenKind.Unknown);
        }

        /// <summary>
        /// Braces are left out of Value; StartPos is the '{' and EndPos the '}'. Here '{' is
        /// allowed inside a name, so "{a{b}" gives the single term "a{b".
        /// </summary>
        protected Token ReadTerm() {
            int startPos = pos;

            Consume();
            StartRead();

            char ch;

            while (true) {
                ch = LA(0);

                if (IsTermChar(ch))
                    Consume();
                else
                    break;
            }

            // Reached at end of data or at a control character such as a newline. The reported
            // text starts at the '{' and ends with the last consumed character.
            if (ch != '}') {
                String badTerm = Data.Substring(startPos, pos - startPos);
            
                throw new FormulaParserException("Illegal term syntax", badTerm, startPos, pos - 1);
            }
            {
                int endPos = pos;
                Token token = CreateToken(TokenKind.Term, startPos, endPos);

                Consume();
                return token;
            }

        }
        protected bool IsTermChar(char c) {
        return (c >= ' ' && c != '}' );
        }
        private const char EOF = '\0';
        private int line;
        private int column;
        private int pos;
        private int saveLine;
        private int saveCol;
        private int savePos;

    }
}
