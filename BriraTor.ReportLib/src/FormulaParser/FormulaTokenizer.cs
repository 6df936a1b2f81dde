/*
 * Splits a formula string into tokens once, at construction, and keeps them in TokenizedData for
 * queries and for rebuilding the text. The constructor resets the scanner, then calls the virtual
 * Next until it gets an EOF token. Next dispatches on the look-ahead character to the Read
 * methods, which mark a start with StartRead, advance pos with Consume and build each token from
 * the saved start to the current position. Brace-delimited names are resolved against ValidTerms
 * by GUI name or database name, depending on Representation. Internal input is rewritten with GUI
 * names and scanned again, so the tokens kept always describe the external form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BriraTor.FormulaParser
{
    /// <summary>
    /// Holds one token's kind and text, the line and column saved when it was started, and its
    /// character offsets. Term is set only by the term constructor.
    /// </summary>
    public class Token {
      public Token(TokenKind kind, String value, int line, int column, int startPos, int endPos) {
            this.kind = kind;
            this.value = value;
            this.line = line;
            this.column = column;
            this.StartPos = startPos;
            this.EndPos = endPos;
            this.Term = null;
        }

        /// <summary>
        /// Used by CreateTermToken. Value then holds the bare name, while StartPos and EndPos are
        /// the offsets of the surrounding braces.
        /// </summary>
        public Token(TokenKind kind, ReportLib.Term term, String value, int line, int column, int startPos, int endPos) {
            this.kind = kind;
            this.value = value;
            this.line = line;
            this.column = column;
            this.StartPos = startPos;
            this.EndPos = endPos;
            this.Term = term;
        }

        public int Column { 
            get {
                return column;
            }
        }
        public int StartPos { get; private set; }
        public int EndPos { get; private set; }
        public ReportLib.Term Term { get; private set; }

        public TokenKind Kind {
            get {
                return kind;
            }
        }


        public int Line {
            get {
                return line;
            }
        }


        public string Value {
            get {
                return value;
            }
        }
        
        private int line;
        private int column;
        private String value;
        private TokenKind kind;
    }


    public class FormulaTokenizer
    {
        /// <summary>
        /// Filled by the constructor. Its last element is the single EOF token that ended the scan.
        /// </summary>
        public List<Token> TokenizedData { get; private set; }

        /// <summary>
        /// Only tokens of kind Term are compared; the trailing EOF token never matches.
        /// </summary>
        public bool ContainsTerm(ReportLib.Term term)
        {
            foreach (Token token in TokenizedData)
            {
                if (token.Kind == TokenKind.Term &&
                    token.Term == term)
                    return true;
            }
            return false;
        }

        // This may be obsolete since an invalid formula will instead be complemented with "null" constants
        // and thus not contain two equal terms in a row.
        public bool SameTermTwiceAdjacent()
        {
            // Whitespace tokens leave lastTerm untouched, so "{a} {a}" counts as adjacent. Any
            // other non-empty token, such as the "+" in "{a}+{a}", resets it.
            ReportLib.Term lastTerm = null;

            foreach (Token token in TokenizedData)
            {
                if (token.Kind == TokenKind.Term &&
                    lastTerm != null &&
                    token.Term == lastTerm)
                    return true;

                if (token.Kind == TokenKind.Term)
                    lastTerm = token.Term;
                else
                    if (!String.IsNullOrWhiteSpace(token.Value))
                        lastTerm = null;
            }
            return false;
        }

        /// <summary>
        /// Throws ArgumentNullException for null data. validTerms is not checked here; ValidateTerm
        /// searches it whenever a braced name is closed.
        /// </summary>
        public FormulaTokenizer(String data, FormulaRepresentation representation, 
            List<ReportLib.Term> validTerms)
        {
            IgnoreWhiteSpace = false;
            if (data == null) throw new ArgumentNullException("data");
            this.Representation = representation;

            this.Data = data;
            this.ValidTerms = validTerms;

            // Reset must precede the first Next, because it sets pos, line, column and the symbol
            // table that IsSymbol reads.
            Reset();

            TokenizedData = new List<Token>();
            Token token;

            do
            {
                // Next is virtual and runs inside this base constructor, so a subclass override
                // executes before the subclass constructor body.
                token = Next();
                TokenizedData.Add(token);
            }
            while (token.Kind != TokenKind.EOF);

            // Internal text is converted once: ExternalRepresentation writes each resolved term
            // with its GUI name, then the new text is scanned as External. Token offsets and
            // values therefore refer to the rewritten text. For example, internal "{db_x}+1" with
            // GUI name "X" becomes "{X}+1".
            if (Representation == FormulaRepresentation.Internal)
            {
                Data = this.ExternalRepresentation;
                Representation = FormulaRepresentation.External;
                Reset();
                TokenizedData = new List<Token>();

                do
                {
                    token = Next();
                    TokenizedData.Add(token);
                }
                while (token.Kind != TokenKind.EOF);

            }

        }

        /// <summary>
        /// Rebuilds the text from the tokens, writing resolved terms as {GuiName} and every other
        /// token's Value unchanged, so unresolved braced text survives as typed.
        /// </summary>
        public String ExternalRepresentation
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (Token token in this.TokenizedData)
                {
                    if (token.Kind == TokenKind.EOF)
                        break;
                    if (token.Kind == TokenKind.Term)
                        sb.Append(DelimitedName(token.Term.GuiName));
                    else
                        sb.Append(token.Value);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same as ExternalRepresentation but writes DbName. Since the stored tokens are external
        /// after construction, this yields the database form of the formula.
        /// </summary>
        public String InternalRepresentation
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (Token token in this.TokenizedData)
                {
                    if (token.Kind == TokenKind.EOF)
                        break;

                    if (token.Kind == TokenKind.Term)
                        sb.Append(DelimitedName(token.Term.DbName));
                    else
                        sb.Append(token.Value);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns the first token with StartPos &lt; characterPos &lt;= EndPos, or null if none
        /// matches.
        /// </summary>
        public Token GetToken(int characterPos)
        {
            foreach (Token token in this.TokenizedData)
            {
                if (token.Kind == TokenKind.EOF)
                    break;

                // For a term "{ab}" at offsets 0 to 3, this matches characterPos 1, 2 and 3. A
                // one-character token has equal StartPos and EndPos, so it never matches.
                if (characterPos > token.StartPos && characterPos <= token.EndPos)
                    return token;
            }
            return null;
        }

        /// <summary>
        /// Produces the braced form that ReadTerm recognizes.
        /// </summary>
        public static String DelimitedName(String s)
        {
            return "{" + s + "}";
        }

        /// <summary>
        /// True when every character is whitespace, a digit, '.', an arithmetic operator or a
        /// parenthesis; an empty string also gives true.
        /// </summary>
        public static bool IsOutOfTermChars(String text) {
            for (int i = 0; i < text.Length; i++) {
                switch (text[i]) {
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                    case '(':
                    case ')':
                    case '*':
                    case '+':
                    case '-':
                    case '.':
                    case '/':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    continue;
                }
                return false;
            }
            return true;
        }

        /**
         * Reads the next token from the stream. This is the main method that is
         * called from outside the lexer. 
         */
        protected const char EOF = '\0';
    
        /// <summary>
        /// Each call returns one token. The loop repeats only when a whitespace character is
        /// skipped under IgnoreWhiteSpace.
        /// </summary>
        protected virtual Token Next()
        {
            char ch;
        
            while (true) 
            {

                ch = LA(0);

                switch (ch)
                {


                    /**
                     * Check for end of file.
                     */
                    case EOF:
                        return CreateToken(TokenKind.EOF, String.Empty);

                    /**
                     * Whitespace
                     */
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        // The constructor sets IgnoreWhiteSpace to false, so here each whitespace
                        // character becomes its own token.
                        if (IgnoreWhiteSpace)
                            Consume();
                        else
                            return ReadWhitespace();
                        break;

                    /**
                     * Could be a number.
                     */
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        return ReadNumber();

                    /**
                     * Strings are quoted with double quotes.
                     */
                    case '"':
                        return ReadString();

                    // Any other character, including letters, '.' and a stray '}', becomes a
                    // one-character Symbol or Unknown token.
                    default:
                        if (ch == '{')
                            return ReadTerm();
                        else if (IsSymbol(ch))
                        {
                            StartRead();
                            Consume();
                            return CreateToken(TokenKind.Symbol);
                        }
                        else
                        {
                            StartRead();
                            Consume();
                            return CreateToken(TokenKind.Unknown);
                        }
                }
            }


        }

        private bool IgnoreWhiteSpace { get; set; }

        /// <summary>
        /// Marks where the next token starts; CreateToken(kind) later takes the text from savePos
        /// to pos.
        /// </summary>
        protected void StartRead()
        {
            saveLine = line;
            saveCol = column;
            savePos = pos;
        }

        /**
         * Reads a single whitespace character and returns it as a token.
         */
        protected Token ReadWhitespace()
        {
            StartRead();
            char ch = Consume();
            // Newlines are counted as in ReadString, for the tokens that follow.
            if (ch == '\n' || (ch == '\r' && LA(0) != '\n'))
            {
                line++;
                column = 1;
            }
            return CreateToken(TokenKind.WhiteSpace);
        }
    
        /**
         * Reads a number from the stream. Numbers are in the following format:
         *
         * [0-9]*(.[0-9]*)?
         */
        protected Token ReadNumber()
        {
            // Next calls this only on a digit. At most one '.' is taken: "12.5.3" yields Number
            // "12.5", then '.' as Unknown, then Number "3". A trailing point stays, as in "7.".
            StartRead();
            bool foundDecimalPoint = false;
        
            /**
             * Read the first section... This is 0 to many numbers.
             */
            Consume();
            while (true)
            {
                char c = LA(0);
            
                /**
                 * Numbers
                 */
                if (char.IsDigit(c))
                {
                    Consume();
                }
                /**
                 * One decimal point
                 */
                else if (c == '.')
                {
                    if (foundDecimalPoint)
                        break;
                    else
                        foundDecimalPoint = true;

                    Consume();
                }
                else
                {
                    break;
                }                
            }


            /**
             * Create the token and return.
             */

            return CreateToken(TokenKind.Number);
        }

        /// <summary>
        /// startPos is the offset of the '{'. StartRead runs after consuming it, so a term token's
        /// Value is the bare name. Reading stops at the first brace, control character or end of
        /// data.
        /// </summary>
        protected virtual Token ReadTerm() {
            int startPos = pos;

            Consume();
            StartRead();

            char ch;

            while (true)
            {
                ch = LA(0);

                if (IsTermChar(ch))
                    Consume();
                else
                    break;
            }

            // A term token is produced only when a '}' closes the name and ValidateTerm finds it.
            // EndPos is the offset of the '}', which is consumed after the token is built.
            if (ch == '}')
            {
                String s = Data.Substring(savePos, pos - savePos);
                ReportLib.Term term = ValidateTerm(s);

                if (term != null)
                {
                    int endPos = pos;
                    Token token = CreateTermToken(term, startPos, endPos);

                    Consume();
                    return token;

                }
            }

            // On failure, savePos goes back to the '{' so the Unknown token keeps the whole typed
            // text, including the '}' when present. Its line and column still come from the
            // character after the '{'.
            savePos = startPos;
            if (ch == '}')
                Consume();


            return CreateToken(TokenKind.Unknown);


        }

        protected List<BriraTor.ReportLib.Term> ValidTerms { get; set; }
        protected FormulaRepresentation Representation { get; set; }

        /// <summary>
        /// Returns the first term whose GUI name (External) or database name (Internal) exactly
        /// equals the text, with case mattering, or null if none does.
        /// </summary>
        protected ReportLib.Term ValidateTerm(String tokenData)
        {

            if (Representation == FormulaRepresentation.External)
                return this.ValidTerms.Find(t => t.GuiName == tokenData);
            else
                return this.ValidTerms.Find(t => t.DbName == tokenData);
            
        }


        /// <summary>
        /// The token's Value includes the quotes. Inside, two quotes in a row stay part of the
        /// string. An unterminated string runs to the end of the data, and each newline advances
        /// the line count.
        /// </summary>
        protected Token ReadString()
        {
            StartRead();
            Consume();

            while (true)
            {
                char ch = LA(0);

                if (ch == EOF)
                    break;

                /**
                 * Count newlines
                 */

                else 
                if (ch == '\r')
                {
                    Consume();
                    if (LA(0) == '\n')
                        Consume();

                    line++;
                    column = 1;
                }
                else
                if (ch == '\n')
                {
                    Consume();
                    line++;
                    column = 1;
                }

                /**
                 * Check for end of string (must watch out for double quote escape)
                 */
                else if (ch == '"')
                {
                    // After a quote, a second quote is an escape and reading continues; any other
                    // character ends the string.
                    Consume();
                    if (LA(0) != '"')
                        break;

                    Consume();
                }
                else
                {
                    Consume();
                }
            }

            return CreateToken(TokenKind.QuotedString);
        }

        protected bool IsSymbol(char c)
        {

            for (int i = 0; i < symbolChars.Length; i++)
            {
                if (symbolChars[i] == c)
                    return true;
            }
            return false;

        }

        /// <summary>
        /// Accepts anything from space upward except braces. Control characters, newline and the
        /// '\0' EOF marker all end a name.
        /// </summary>
        protected bool IsTermChar(char c){
                return (c >= ' ' && c != '}' && c != '{');
        }


        /**
         * LA(n) means "look ahead" where n can be 0, 1, 2, 3, etc. He we are
         * "looking ahead" in the characters to decide what to do.
         */
        protected char LA(int count)
        {
            // Returns EOF past the end of Data. A NUL character inside Data looks the same, so
            // tokenizing ends there.
            if ((pos + count) >= this.Data.Length)
                return EOF;

            return Data[pos + count];
        }


        /**
         * Consumes a single character from the scanning position.
         */
        protected char Consume()
        {
            // Does no bounds check; callers consume only after LA has shown a character. Only the
            // column is advanced here; ReadWhitespace and ReadString handle line changes.
            char next = this.Data[pos];
            pos++;
            column++;

            return next;

        }


        /**
         * Creates a new token with the given value at the current position
         * of the lexer and returns it to the caller.
         */
        protected Token CreateToken(TokenKind kind, String value)
        {
            // Builds a zero-length token at the current position; Next uses it for EOF.
            return new Token(kind, value, line, column, pos, pos);
        }

        /**
         * Creates a new token from the values currently saved in the "saved"
         * state of the lexer and returns it to the caller. The created token ends
         * where pos is.
         */
        protected Token CreateToken(TokenKind kind)
        {
  
            String value = Data.Substring(savePos, pos - savePos);

            // EndPos is inclusive: it is the last consumed character, pos - 1.
            return new Token(kind, value, saveLine, saveCol, savePos, pos - 1);
        }

        /// <summary>
        /// The text comes from savePos, while the offsets are the caller's, so the two can cover
        /// different spans.
        /// </summary>
        protected Token CreateToken(TokenKind kind, int startPos, int endPos)
        {
            String value = Data.Substring(savePos, pos - savePos);
            return new Token(kind, value, saveLine, saveCol, startPos, endPos);
        }

        /// <summary>
        /// Value is the text from savePos to pos, which is the bare name when called from ReadTerm.
        /// </summary>
        protected Token CreateTermToken(ReportLib.Term term, int startPos, int endPos)
        {
            String value = Data.Substring(savePos, pos - savePos);
            return new Token(TokenKind.Term, term, value, saveLine, saveCol, startPos, endPos);
        }

        /**
         * Resets the state of the scanner back to the very beginning.
         */
        private void Reset()
        {
            // Also rebuilds the symbol table. Running it again before a second pass makes offsets
            // and line numbers start fresh.
            this.symbolChars = new char[] { '+', '-', '/', '*', '(', ')' };
            line = 1;
            column = 1;
            pos = 0;
            saveCol = 0;
            savePos = 0;
            saveLine = 0;

        }

        private int line;
        private int column;


        /// <summary>
        /// For Internal input, the constructor replaces this with the external text, and all token
        /// offsets refer to that final value.
        /// </summary>
        protected string Data;

        protected int pos;

        private char[] symbolChars;


        protected int saveLine;
        protected int saveCol;
        protected int savePos;

    }
}
