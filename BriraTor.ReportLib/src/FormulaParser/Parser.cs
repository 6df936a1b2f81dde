/*
 * Parses a tokenized formula into a syntax tree by recursive descent. Syntax and usage errors are
 * reported as FormulaParserException, carrying the offending text and its character span. Parser
 * holds one FormulaTokenizer and a cursor into its token list. Expression, Term, Factor and
 * UnsignedFactor each consume one grammar level and return a subtree made of left-associative
 * SyntaxDualOperator chains, a SyntaxMonoOperator for unary minus, and term or numeric leaves.
 * Setting the external form parses at once, while setting the internal form defers parsing until
 * SyntaxTree is first read.
 */
using System;
using System.Collections.Generic;
using BriraTor.ReportLib;

namespace BriraTor.FormulaParser
{
    // Syntax exceptions

    public class FormulaParserException : Exception
    {
        /// <summary>
        /// Text of the offending token or term, with its start and end positions. A failed %S.
        /// lookup in code generation passes 0 for both positions.
        /// </summary>
        public string Value { get; private set; }
        public int StartPos { get; private set; }
        public int EndPos { get; private set; }

        public FormulaParserException(string message, string value, int startPos, int endPos)
            : base(message)
        {
            Value = value;
            StartPos = startPos;
            EndPos = endPos;
        }
    }


    // This classes defines the nodes in the ST (syntax tree)

    public abstract class SyntaxNode
    {
        protected SyntaxNode()
        {
        }

        /// <summary>
        /// Only SyntaxLeafTerm overrides this, so any operator node reports false, even one whose
        /// operands are all string terms.
        /// </summary>
        public virtual bool IsExpressionAString()
        {
            return false;
        }
    }

    public class SyntaxMonoOperator : SyntaxNode
    {
        public string Operator { get; set; }
        public SyntaxNode Operand { get; set; }


        public SyntaxMonoOperator() : base()
        {
        }
    }

    public class SyntaxDualOperator : SyntaxNode
    {
        public string Operator { get; set; }
        public SyntaxNode LeftOperand { get; set; }
        public SyntaxNode RightOperand { get; set; }

        public SyntaxDualOperator()
            : base()
        {
        }
    }
    
    public abstract class SyntaxLeaf : SyntaxNode
    {
        /// <summary>
        /// For a term leaf this holds the term's DbName; for a numeric leaf it holds the token
        /// text.
        /// </summary>
        public String Value { get; internal set; }
        public int StartPos {get; private set;}
        public int EndPos {get; private set;}

        public SyntaxLeaf(string value, int startPos, int endPos)
            : base()
        {
            Value = value;
            StartPos = startPos;
            EndPos = endPos;
        }
    }

    public class SyntaxLeafTerm : SyntaxLeaf
    {
        public Term Term { get; private set; }

        public SyntaxLeafTerm(Term term, int startPos, int endPos)
            : base(term.DbName, startPos, endPos)
        {
            Term = term;
        }

        /// <summary>
        /// Looks only at TermDatatype; TermCategory plays no part here.
        /// </summary>
        public override bool IsExpressionAString()
        {
            return Term.TermDatatype == TermDataType.StringTerm;
        }
    }

    public class SyntaxLeafNumeric : SyntaxLeaf
    {
        public SyntaxLeafNumeric(string value, int startPos, int endPos) : base(value, startPos, endPos)
        {        
        }
    }


    /// <summary>
    /// A simple syntax analyser for simple formulae.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// The collection supplies the terms the tokenizer recognises. No tokens exist until a
        /// representation is set.
        /// </summary>
        public Parser(StatCollection collection)
        {
            syntaxTree = null;
            Tokenizer = null;
            StatCollection = collection;
        }

        /// <summary>
        /// Returns true if the provided term is present in the expression.
        /// </summary>
        public bool ContainsTerm(Term term)
        {
            // With no representation set, there are no tokens, so no term is reported present.
            if (Tokenizer == null)
                return false;
            return Tokenizer.ContainsTerm(term);
        }

        public string ExternalRepresentation
        {
            get
            {
                return GetExternalRepresentation();
            }

            // Tokenizes and parses immediately, so invalid external text throws here rather than
            // on a later read.
            set
            {
                SetExternalRepresentation(new FormulaTokenizer(value, FormulaRepresentation.External, StatCollection.Terms));
            }
        }

        public string InternalRepresentation
        {
            get
            {
                return GetInternalRepresentation();                
            }

            // Only tokenizes. Syntax errors in internal text surface on the first read of
            // SyntaxTree.
            set
            {
                syntaxTree = null;
                currentPos = 0;
                Tokenizer = new FormulaTokenizer(value, FormulaRepresentation.Internal, StatCollection.Terms);
            }
        }


        public List<Token> TokenizedData
        {
            get
            {
                // Returns a new empty list when nothing has been set. Parse needs at least an EOF
                // token, so reading SyntaxTree in this state makes the list indexer throw
                // ArgumentOutOfRangeException.
                if (Tokenizer == null)
                {
                    return new List<Token>();
                }
                else
                {
                    return Tokenizer.TokenizedData;
                }
            }
        }

        /// <summary>
        /// Returns the token corresponding to a character position
        /// </summary>
        public Token GetToken(int characterPos)
        {
            if (Tokenizer == null)
                return null;
            return Tokenizer.GetToken(characterPos);
        }

        /// <summary>
        /// The statistics defininition to which this expression belongs to.
        /// </summary>
        public StatCollection StatCollection { get; private set; }

        /// <summary>
        /// Gets the root of the syntax tree representing the expression.
        /// </summary>
        public SyntaxNode SyntaxTree
        {
            get
            {
                // The tree is cached after a successful parse. If Parse throws, syntaxTree stays
                // null and the next read parses again.
                if (syntaxTree == null)
                {
                    Parse();
                }
                return syntaxTree;
            }
        }

        /// <summary>
        /// Checks only tokenization: the text is valid if no token is Unknown and the tokenizer
        /// does not throw. It does not parse. Null or empty text counts as valid.
        /// </summary>
        public bool IsValidTokens(string tString)
        {
            if (!string.IsNullOrEmpty(tString))
            {
                try
                {
                    FormulaTokenizer tokenizer = new FormulaTokenizer(tString, FormulaRepresentation.External, StatCollection.Terms);
                    foreach (Token t in tokenizer.TokenizedData)
                    {
                        if (t.Kind == TokenKind.Unknown)
                        {
                            return false;
                        }
                    }
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The new tokenizer is kept even when parsing fails, so ExternalRepresentation then
        /// returns the rejected text while no tree is cached. The exception is rethrown as is.
        /// </summary>
        public void SetExternalRepresentation(FormulaTokenizer tokenizer)
        {
            syntaxTree = null;
            currentPos = 0;
            Tokenizer = tokenizer;
            try
            {
                Parse();
            }
            catch
            {
                syntaxTree = null;
                currentPos = 0;
                throw;
            }
        }


        //--------------------   Implementation  -------------------------------------

        private FormulaTokenizer Tokenizer {get; set; }
        /// <summary>
        /// The cached root and the index into TokenizedData. Both are reset whenever a new
        /// tokenizer is installed.
        /// </summary>
        private SyntaxNode syntaxTree = null;
        private int currentPos = 0;



        private string GetExternalRepresentation()
        {
            if (Tokenizer == null)
                return "";

            return Tokenizer.ExternalRepresentation;  
        }

        private string GetInternalRepresentation()
        {
            if (Tokenizer == null)
                return "";

            return Tokenizer.InternalRepresentation;  
        }

        /// <summary>
        /// Requires EOF after the top-level expression, so trailing input is rejected: the ) in a)
        /// fails, and so does b in a b. The tree is stored only after this check passes.
        /// </summary>
        private void Parse()
        {
            CurrentPos = 0;
            SkipWhiteSpace();
            SyntaxNode tree = Expression();
            AssertToken(TokenKind.EOF);
            syntaxTree = tree;
        }

        /// <summary>
        /// Relies on the token list ending with EOF; that token stops the loop before it can index
        /// past the end.
        /// </summary>
        private void SkipWhiteSpace()
        {
            while (TokenizedData[CurrentPos].Kind != TokenKind.EOF && TokenizedData[CurrentPos].Kind == TokenKind.WhiteSpace) 
            {
                CurrentPos++;
            }
        }



        private int CurrentPos 
        {
            get
            {
                return currentPos;
            }

            set
            {
                currentPos = value;
            }
        }

        private Token CurrentToken
        {
            get 
            { 
                return TokenizedData[CurrentPos]; 
            }
        }

        /// <summary>
        /// Next token that is not whitespace. It is not used by the parser.
        /// </summary>
        private Token NextToken
        {
            get
            {
                if (Tokenizer.TokenizedData[CurrentPos].Kind != TokenKind.EOF)     // If not already there...
                {
                    for (int i = CurrentPos + 1; ; i++)
                    {
                        if (TokenizedData[i].Kind == TokenKind.EOF || TokenizedData[i].Kind != TokenKind.WhiteSpace)
                        {
                            return TokenizedData[i];
                        }
                    }
                }
                else
                {
                    return Tokenizer.TokenizedData[CurrentPos];     // Last token is EOF always
                }
            }
        }

        /// <summary>
        /// Never moves past EOF, so repeated calls at the end stay there. Skipping whitespace
        /// afterwards means CurrentToken is never whitespace between calls.
        /// </summary>
        private void AdvanceToken()
        {
            if (Tokenizer.TokenizedData[CurrentPos].Kind != TokenKind.EOF)     // Last token is EOF always
                CurrentPos += 1;
            SkipWhiteSpace();
        }

        private void AssertToken(TokenKind kind)
        {
            if (CurrentToken.Kind != kind)
            {
                throw new FormulaParserException("Illegal syntax", CurrentToken.Value, CurrentToken.StartPos, CurrentToken.EndPos);
            }
        }

        private void AssertSymbol(string value)
        {
            if (CurrentToken.Kind != TokenKind.Symbol || CurrentToken.Value != value)
            {
                throw new FormulaParserException("Illegal syntax", CurrentToken.Value, CurrentToken.StartPos, CurrentToken.EndPos);
            }
        }

        /// <summary>
        /// Only a direct term leaf is checked; an operator node or a numeric leaf passes.
        /// </summary>
        private void AssertNotSpecialOrString(SyntaxNode node)
        {
            if (node is SyntaxLeafTerm)
            {
                SyntaxLeafTerm leaf = node as SyntaxLeafTerm;
                if (leaf.Term.TermCategory == TermCategory.special || leaf.Term.TermCategory == TermCategory.stringCategory)
                    throw new FormulaParserException("Special or string terms may not be used in an expression", leaf.Term.GuiName, leaf.StartPos, leaf.EndPos);
            }
        }

        /// <summary>
        /// Bars a bare number as an operand of + or -. Numbers stay allowed with * and /, as in
        /// 2*a.
        /// </summary>
        private void AssertNotConstant(SyntaxNode node)
        {
            if (node is SyntaxLeafNumeric)
            {
                throw new FormulaParserException("Numeric constants may not be used with + or -", (node as SyntaxLeafNumeric).Value, (node as SyntaxLeafNumeric).StartPos, (node as SyntaxLeafNumeric).EndPos);
            }
        }

        /// <summary>
        /// Each grammar rule is coded in a corresponding method: Expression(), Term(), Factor(), UnsignedFactor()
        /// </summary>

        private SyntaxNode Expression()
        {
            // Builds a left-associative chain: a-b+c becomes + over (- over a, b) and c. The first
            // pair is checked only after both terms are parsed, so a syntax error on the right is
            // reported before a usage error on the left. Each later term is checked as it is
            // added. Example: 2+a throws Numeric constants may not be used with + or -, with value
            // 2.
            SyntaxNode leftNode = Term();

            if (CurrentToken.Kind == TokenKind.Symbol)
            {
                if (CurrentToken.Value == "+" || CurrentToken.Value == "-")
                {
                    SyntaxDualOperator expRoot = new SyntaxDualOperator();
                    expRoot.Operator = CurrentToken.Value;
                    AdvanceToken();

                    SyntaxNode rightNode = Term();
                    expRoot.LeftOperand = leftNode;
                    expRoot.RightOperand = rightNode;

                    AssertNotSpecialOrString(leftNode);
                    AssertNotConstant(leftNode);
                    AssertNotSpecialOrString(rightNode);
                    AssertNotConstant(rightNode);

                    while (CurrentToken.Kind == TokenKind.Symbol && (CurrentToken.Value == "+" || CurrentToken.Value == "-"))
                    {
                        SyntaxDualOperator newExpRoot = new SyntaxDualOperator();
                        newExpRoot.Operator = CurrentToken.Value;
                        AdvanceToken();
                        SyntaxNode node = Term();
                        newExpRoot.LeftOperand = expRoot;
                        newExpRoot.RightOperand = node;
                        AssertNotSpecialOrString(node);
                        AssertNotConstant(node);

                        expRoot = newExpRoot;
                    }
                    return expRoot;
                }
            }
            return leftNode;
        }

        private SyntaxNode Term()
        {
            // Has the same shape as Expression one level down, which is why * and / bind tighter:
            // in a+b*c, b*c is the right operand of +. Constants are allowed here, but special and
            // string terms are not.
            SyntaxNode leftNode = Factor();

            if (CurrentToken.Kind == TokenKind.Symbol)
            {
                if (CurrentToken.Value == "*" || CurrentToken.Value == "/")
                {
                    SyntaxDualOperator expRoot = new SyntaxDualOperator();
                    expRoot.Operator = CurrentToken.Value;
                    AdvanceToken();

                    SyntaxNode rightNode = Factor();
                    expRoot.LeftOperand = leftNode;
                    expRoot.RightOperand = rightNode;

                    AssertNotSpecialOrString(leftNode);
                    AssertNotSpecialOrString(rightNode);

                    while (CurrentToken.Kind == TokenKind.Symbol && (CurrentToken.Value == "*" || CurrentToken.Value == "/"))
                    {
                        SyntaxDualOperator newExpRoot = new SyntaxDualOperator();
                        newExpRoot.Operator = CurrentToken.Value;
                        AdvanceToken();
                        SyntaxNode node = Factor();
                        newExpRoot.LeftOperand = expRoot;
                        newExpRoot.RightOperand = node;

                        AssertNotSpecialOrString(node);
                        expRoot = newExpRoot;
                    }
                    return expRoot;
                }
            }
            return leftNode;
        }

        private SyntaxNode Factor()
        {
            // A leading + is dropped and the operand is returned as is. A leading - wraps the
            // operand in a SyntaxMonoOperator. Only one sign is accepted, because the operand is
            // read by UnsignedFactor: in --a, the second - fails the ( check.
            if (CurrentToken.Kind == TokenKind.Symbol && CurrentToken.Value == "+")
            {
                AdvanceToken();
                return UnsignedFactor();
            }
            else if (CurrentToken.Kind == TokenKind.Symbol && CurrentToken.Value == "-")
            {
                SyntaxMonoOperator root = new SyntaxMonoOperator();
                root.Operator = "-";
                AdvanceToken();
                root.Operand = UnsignedFactor();
                AssertNotSpecialOrString(root.Operand);
                return root;
            }
            else
            {
                return UnsignedFactor();
            }
        }

        private SyntaxNode UnsignedFactor()
        {
            // Anything other than a term or a number must be a bracketed expression, or
            // AssertSymbol throws Illegal syntax on the current token. Example: empty input leaves
            // EOF first, which fails the ( check. Brackets add no node; the inner tree is returned
            // directly.
            SyntaxNode expRoot;

            switch (CurrentToken.Kind)
            {
                case TokenKind.Term:
                    expRoot = new SyntaxLeafTerm(CurrentToken.Term, CurrentToken.StartPos, CurrentToken.EndPos);
                    AdvanceToken();
                    break;

                case TokenKind.Number:
                    expRoot = new SyntaxLeafNumeric(CurrentToken.Value, CurrentToken.StartPos, CurrentToken.EndPos);
                    AdvanceToken();
                    break;

                default:
                    AssertSymbol("(");
                    AdvanceToken();
                    expRoot = Expression();
                    AssertSymbol(")");
                    AdvanceToken();
                    break;
            }
            return expRoot;
        }
    }

}
