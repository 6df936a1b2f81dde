/*
 * Tokenizes text whose only structure is brace-delimited term names. The base constructor calls
 * the overridden Next, which turns each run of characters up to the next '{' into one Unknown
 * token and hands each '{' to ReadTerm. ReadTerm resolves the name through ValidateTerm. An
 * unclosed brace or an unknown name sets hasInvalidTerm, which HasInvalidTerm exposes once
 * construction is done. The base constructor can tokenize twice, and the flag is never cleared, so
 * it covers both passes.
 */
using System;
using System.Collections.Generic;

namespace BriraTor.FormulaParser {
    public class ComplexFormulaTokenizer : FormulaTokenizer {
        public ComplexFormulaTokenizer(String data, FormulaRepresentation representation,
            List<ReportLib.Term> validTerms)
            : base(data, representation, validTerms)
        {
        }

        /// <summary>
        /// True once any pass met a '{' with no closing '}' or a name not found among the valid
        /// terms. Names starting with '@' never set it.
        /// </summary>
        public bool HasInvalidTerm
        {
            get
            {
                return hasInvalidTerm;
            }
        }

        /// <summary>
        /// Reads the name from savePos up to pos, so StartRead must have run just after the '{'. An
        /// unknown name sets the flag and throws instead of yielding an Unknown token.
        /// </summary>
        protected Token CreateTermToken(int startPos, int endPos) {
            String value = Data.Substring(savePos, pos - savePos);
            ReportLib.Term term = ValidateTerm(value);
            if (term == null)
            {
                hasInvalidTerm = true;
                throw new FormulaParserException("Term does not exist", value, startPos, endPos);
            }
            return CreateTermToken(term, startPos, endPos);
        }

        /// <summary>
        /// Next calls this only when LA(0) is neither EOF nor '{', so the first Consume is in
        /// bounds. For example, "a + b{x}" yields "a + b" as one token.
        /// </summary>
        protected Token ReadUnknown()
        {
            StartRead();
            Consume();
            while (true)
            {
                char c = LA(0);
                if (c == '{' || c == EOF)
                    break;
                Consume();
            }
            return CreateToken(TokenKind.Unknown);
        }


        protected override Token Next()
        {
            char ch;

            ch = LA(0);

            switch (ch)
            {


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
        bool hasInvalidTerm;
        /// <summary>
        /// Scans like the base ReadTerm, but an unclosed term or an unknown name marks the formula
        /// invalid. For example, "{a{b}" stops at the inner '{', so "{a" becomes Unknown and "{b}"
        /// is read next.
        /// </summary>
        protected override Token ReadTerm()
        {
            Token token;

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
            if (ch != '}') {
                hasInvalidTerm = true;
                savePos = startPos;
                return CreateToken(TokenKind.Unknown);
            }
            {
                int endPos = pos;
                String tokenValue = Data.Substring(savePos, pos - savePos);
                // A name beginning with '@' is not looked up; the whole braced text stays as one
                // Unknown token.
                if (tokenValue.StartsWith("@")) {
                    savePos = startPos;
                    Consume();
                    token = CreateToken(TokenKind.Unknown);
                } else {
                    ReportLib.Term term = ValidateTerm(tokenValue);
                    if (term == null) {
                        hasInvalidTerm = true;
                        savePos = startPos;
                        Consume();
                        token = CreateToken(TokenKind.Unknown);
                    } else {
                        token = CreateTermToken(term, startPos, endPos);
                        Consume();
                    }
                }
            }

            return token;

        }
    }
}
