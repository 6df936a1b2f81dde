/*
 * Turns a parsed formula tree into the text of a report formula in one recursive pass over the
 * tree. Each public Generate method picks a formula kind (detail, grouping or summary) and a
 * naming style (internal database names or external display names). It then writes an opening
 * wrapper chosen from the formula's format, emits the tree body through GenerateCodeWorker, and
 * writes the matching closing wrapper. Term leaves are expanded from each term's own macro text by
 * EmitTermFormula, which can draw on other terms of the statistics collection and on the current
 * groupings. Choosing a wrapper also sets the format's Alignment.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BriraTor.ReportLib;

namespace BriraTor.FormulaParser
{
    /// <summary>
    /// Generates code for a formula. The nodes of the syntax tree are visited once.
    /// </summary>
    public class CodeGenerator
    {
        /// <summary>
        /// Reads the tree, collection and format references once, at construction. Numeric
        /// formatting is on, so integer, float and percent results are wrapped in ToText(...).
        /// </summary>
        public CodeGenerator(TailoredReportSimpleFormula simpleFormula, List<Term> groupings)
        {
            SyntaxTree = simpleFormula.SimpleFormulaParser.SyntaxTree;
            Collection = simpleFormula.SimpleFormulaParser.StatCollection;
            Groupings = groupings;
            FormulaFormat = simpleFormula.FormulaFormat;

            numericFormattingEnabled = true;
        }

        /// <summary>
        /// Same as the other constructor, except that numericFormatting false leaves numeric
        /// results without the ToText(...) wrapper. The time wrapper is written either way.
        /// </summary>
        public CodeGenerator(TailoredReportSimpleFormula simpleFormula, List<Term> groupings, bool numericFormatting)
        {
            SyntaxTree = simpleFormula.SimpleFormulaParser.SyntaxTree;
            Collection = simpleFormula.SimpleFormulaParser.StatCollection;
            Groupings = groupings;
            FormulaFormat = simpleFormula.FormulaFormat;

            numericFormattingEnabled = numericFormatting;
        }

        /// <summary>
        /// All six Generate methods differ only in the kind and representation they pass. The start
        /// and stop wrappers are taken from the same format and string test so that their
        /// parentheses pair up. Example, with format percent, formatting on and the tree 2*3:
        /// ToText(100*( + 2*3 + ),0,'') gives ToText(100*(2*3),0,'').
        /// </summary>
        public string GenerateInternalDetailCode()
        {
            StringBuilder s = new StringBuilder();
            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));
            GenerateCodeWorker(FormulaType.Detail, FormulaRepresentation.Internal, s, SyntaxTree);
            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));
            return s.ToString();
        }

        public string GenerateInternalGroupingCode()
        {
            StringBuilder s = new StringBuilder();
            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));
            GenerateCodeWorker(FormulaType.Grouping, FormulaRepresentation.Internal, s, SyntaxTree);
            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));
            return s.ToString();
        }

        public string GenerateInternalSummaryCode()
        {
            StringBuilder s = new StringBuilder();
            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));
            GenerateCodeWorker(FormulaType.Summary, FormulaRepresentation.Internal, s, SyntaxTree);
            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));
            return s.ToString();
        }

        /// <summary>
        /// External variants write each term under its GuiName, where the internal ones use its
        /// DbName.
        /// </summary>
        public string GenerateExternalDetailCode()
        {
            StringBuilder s = new StringBuilder();
            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));
            GenerateCodeWorker(FormulaType.Detail, FormulaRepresentation.External, s, SyntaxTree);
            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));
            return s.ToString();
        }

        public string GenerateExternalGroupingCode()
        {
            StringBuilder s = new StringBuilder();
            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));
            GenerateCodeWorker(FormulaType.Grouping, FormulaRepresentation.External, s, SyntaxTree);
            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));
            return s.ToString();
        }

        public string GenerateExternalSummaryCode()
        {
            StringBuilder s = new StringBuilder();
            s.Append(MapFormulaTypeStart(FormulaFormat, SyntaxTree.IsExpressionAString()));
            GenerateCodeWorker(FormulaType.Summary, FormulaRepresentation.External, s, SyntaxTree);
            s.Append(MapFormulaTypeStop(FormulaFormat, SyntaxTree.IsExpressionAString()));
            return s.ToString();
        }


        /// <summary>
        /// Shared by every Generate method. Groupings is read only when grouping code is generated.
        /// </summary>
        private SyntaxNode SyntaxTree { get; set; }
        private StatCollection Collection { get; set; }
        private List<Term> Groupings { get; set; }
        private FormulaFormat FormulaFormat { get; set; }

        /// <summary>
        /// Governs only the ToText wrapper and its closing arguments. The percent factor and the
        /// time wrapper do not depend on it.
        /// </summary>
        bool numericFormattingEnabled;




        /// <summary>
        /// Returns the opening text and sets formulaFormat.Alignment. For the node types here, a
        /// tree counts as a string only when its root is a single term leaf of datatype StringTerm.
        /// In that case no wrapper is written. Numeric formats align right and time is centred. A
        /// DbName not listed gets no wrapper and default alignment.
        /// </summary>
        private string MapFormulaTypeStart(FormulaFormat formulaFormat, bool isExpressionAString)
        {
            if (isExpressionAString)
            {
                formulaFormat.Alignment = "default";
                return "";
            }

            switch (formulaFormat.DbName)
            {
                case "integer":
                    formulaFormat.Alignment = "right";
                    if (numericFormattingEnabled)
                        return "ToText(";
                    else
                        return "";

                case "floatOneDec":
                    formulaFormat.Alignment = "right";
                    if (numericFormattingEnabled)
                        return "ToText(";
                    else
                        return "";

                case "floatTwoDec":
                    formulaFormat.Alignment = "right";
                    if (numericFormattingEnabled)
                        return "ToText(";
                    else
                        return "";

                // The whole body is multiplied inside its own parentheses, so a body a+b is
                // emitted as 100*(a+b) and scaled as a whole.
                case "percent":
                    formulaFormat.Alignment = "right";
                    if (numericFormattingEnabled)
                        return "ToText(100*(";
                    else
                        return "100*(";

                // Wraps the body in Round and then SecToTime whatever numericFormattingEnabled
                // says.
                case "timeHHMMSS":
                    formulaFormat.Alignment = "center";
                    return "SecToTime(Round(";

                default:
                    formulaFormat.Alignment = "default";
                    return "";
            }
        }


        /// <summary>
        /// Closes what MapFormulaTypeStart opened for the same format and flag. Each branch must
        /// stay in step with its start branch, or the emitted parentheses will not balance. The
        /// integer, floatOneDec and floatTwoDec branches pass 0, 1 or 2 as the ToText argument,
        /// matching the format name.
        /// </summary>
        private string MapFormulaTypeStop(FormulaFormat formulaFormat, bool isExpressionAString)
        {
            if (isExpressionAString)
            {
                formulaFormat.Alignment = "default";
                return "";
            }

            switch (formulaFormat.DbName)
            {
                case "integer":
                    if (numericFormattingEnabled)
                        return ",0,'')";
                    else
                        return "";

                case "floatOneDec":
                    if (numericFormattingEnabled)
                        return ",1,'')";
                    else
                        return "";

                case "floatTwoDec":
                    if (numericFormattingEnabled)
                        return ",2,'')";
                    else
                        return "";

                // Closes the 100*( group first, then ToText with the same arguments as integer.
                // Without formatting, only the group is closed.
                case "percent":
                    if (numericFormattingEnabled)
                        return "),0,'')";
                    else
                        return ")";

                case "timeHHMMSS":
                    return "))";

                default:
                    return "";
            }
        }


        /// <summary>
        /// Emits the tree in infix order and adds parentheses only where the tree's shape needs
        /// them, since the tree keeps no record of source brackets. A + or - node is bracketed when
        /// it is the operand of unary minus, either operand of *, or the right operand of + or -.
        /// Example: (a-b)+c parses to + over (- over a, b) and c and is emitted as a-b+c, which
        /// keeps its meaning. a-(b+c) keeps its brackets.
        /// </summary>
        private void GenerateCodeWorker(FormulaType formulaType, FormulaRepresentation rep, StringBuilder s, SyntaxNode node)
        {
            if (node is SyntaxMonoOperator)
            {
                SyntaxMonoOperator m = node as SyntaxMonoOperator;
                // The parser creates unary nodes only for -, so -(a+b) stays -(a+b) and -a stays
                // -a.
                s.Append(m.Operator);
                if (m.Operand is SyntaxDualOperator)
                {
                    if ((m.Operand as SyntaxDualOperator).Operator == "+" || (m.Operand as SyntaxDualOperator).Operator == "-")
                    {
                        s.Append("(");
                        GenerateCodeWorker(formulaType, rep, s, m.Operand);
                        s.Append(")");
                    }
                    else
                    {
                        GenerateCodeWorker(formulaType, rep, s, m.Operand);
                    }
                }
                else
                {
                    GenerateCodeWorker(formulaType, rep, s, m.Operand);
                }
            }
            else if (node is SyntaxDualOperator)
            {
                SyntaxDualOperator d = node as SyntaxDualOperator;
                switch (d.Operator)
                {
                    // Multiplication binds tighter than + and -, so a sum or difference on either
                    // side needs brackets. Example: * over a+b and c gives (a+b)*c. Leaves, * and
                    // / operands go out bare.
                    case "*":
                        if (d.LeftOperand is SyntaxDualOperator)
                        {
                            if ((d.LeftOperand as SyntaxDualOperator).Operator == "+" || (d.LeftOperand as SyntaxDualOperator).Operator == "-")
                            {
                                s.Append("(");
                                GenerateCodeWorker(formulaType, rep, s, d.LeftOperand);
                                s.Append(")");
                            }
                            else
                            {
                                GenerateCodeWorker(formulaType, rep, s, d.LeftOperand);
                            }
                        }
                        else
                        {
                            GenerateCodeWorker(formulaType, rep, s, d.LeftOperand);
                        }
                        s.Append(d.Operator);
                        if (d.RightOperand is SyntaxDualOperator)
                        {
                            if ((d.RightOperand as SyntaxDualOperator).Operator == "+" || (d.RightOperand as SyntaxDualOperator).Operator == "-")
                            {
                                s.Append("(");
                                GenerateCodeWorker(formulaType, rep, s, d.RightOperand);
                                s.Append(")");
                            }
                            else
                            {
                                GenerateCodeWorker(formulaType, rep, s, d.RightOperand);
                            }
                        }
                        else
                        {
                            GenerateCodeWorker(formulaType, rep, s, d.RightOperand);
                        }
                        break;

                    // Division becomes a SafeDiv(left,right) call instead of the / operator. The
                    // call's own parentheses group both sides, so no operand needs brackets.
                    // Example: a/b*c parses to * over (a/b, c) and is emitted SafeDiv(a,b)*c.
                    case "/":
                        s.Append("SafeDiv(");
                        GenerateCodeWorker(formulaType, rep, s, d.LeftOperand);
                        s.Append(",");
                        GenerateCodeWorker(formulaType, rep, s, d.RightOperand);
                        s.Append(")");
                        break;

                    // Reached for + and -, the only other operators the parser builds. The left
                    // operand is never bracketed, because chains are built left-associative: a-b-c
                    // is (a-b)-c and prints correctly as is. A + or - as the right operand can
                    // only come from source brackets, so those brackets are restored.
                    default:
                        GenerateCodeWorker(formulaType, rep, s, d.LeftOperand);
                        s.Append(d.Operator);
                        if (d.RightOperand is SyntaxDualOperator && ((d.RightOperand as SyntaxDualOperator).Operator == "+" || (d.RightOperand as SyntaxDualOperator).Operator == "-"))
                        {
                            s.Append("(");
                            GenerateCodeWorker(formulaType, rep, s, d.RightOperand);
                            s.Append(")");
                        }
                        else
                        {
                            GenerateCodeWorker(formulaType, rep, s, d.RightOperand);
                        }
                        break;
                }  
            }
            else if (node is SyntaxLeafTerm)
            {
                SyntaxLeafTerm t = node as SyntaxLeafTerm;
                s.Append(EmitTermFormula(t.Term, formulaType, rep));
            }
            else if (node is SyntaxLeafNumeric)
            {
                // Numeric constants are copied as their token text.
                SyntaxLeafNumeric c = node as SyntaxLeafNumeric;
                s.Append(c.Value);
            }
        }


        private string EmitTermFormula(Term term, FormulaType formulaType, FormulaRepresentation rep)
        {

            Term foreignTerm;

            switch (formulaType)
            {
                case FormulaType.Detail:
                    if (rep == FormulaRepresentation.Internal)
                        return term.DetailFormulaMacro.Replace("%F", FormulaTokenizer.DelimitedName(term.DbName));
                    else
                        return term.DetailFormulaMacro.Replace("%F", FormulaTokenizer.DelimitedName(term.GuiName));

                default:
                    StringBuilder s = new StringBuilder();
                    string tc;

                    if (formulaType == FormulaType.Grouping)
                    {
                        // A string-category term is written as just its own field (%F) instead of
                        // its macro when two things hold: its grouping macro is exactly the
                        // literal "-", and the term is itself one of the current groupings.
                        if (term.GroupingFormulaMacro == "\"-\"" && term.TermCategory == TermCategory.stringCategory && Groupings.Contains(term) == true)
                        {
                            tc = "%F";
                        }
                        else
                        {
                            // first_name and last_name are treated the same way when their
                            // grouping macro is the literal "-" and the term named agent_name in
                            // DbPort.DbCache.AllTerms is among the groupings. Otherwise they use
                            // their grouping macro as is.
                            if (term.DbName == "first_name" || term.DbName == "last_name")
                            {
                                if (term.GroupingFormulaMacro == "\"-\"" && Groupings.Contains(BriraTor.ReportLib.DbPort.DbCache.AllTerms.Find(t => t.DbName == "agent_name")) == true)
                                {
                                    tc = "%F";
                                }
                                else
                                {
                                    tc = term.GroupingFormulaMacro;
                                }
                            }
                            else
                            {
                                tc = term.GroupingFormulaMacro;
                            }
                        }
                    }
                    else
                    {
                        tc = term.SummaryFormulaMacro;
                    }

                    MacroTokenizer tokenizer = new MacroTokenizer(tc);

                    for (Token t = tokenizer.Next(); t.Kind != TokenKind.EOF; t = tokenizer.Next())
                    {
                        switch (t.Kind)
                        {
                            case TokenKind.Unknown:
                                s.Append(t.Value);
                                break;

                            case TokenKind.Term:
                                // A %S.name token refers to another collection term by DbName. For
                                // example, %S.total loses its three-character prefix to give
                                // total. That name must match a term in Collection.Terms, or a
                                // FormulaParserException is thrown carrying that name and
                                // positions 0, 0.
                                if (t.Value.StartsWith("%S."))
                                {
                                    string foreignTermName = t.Value.Remove(0, 3);
                                    foreignTerm = Collection.Terms.Find(delegate(Term candidate) 
                                                  { 
                                                      return candidate.DbName == foreignTermName; 
                                                  });
                                    if (foreignTerm == null)
                                        throw new FormulaParserException("Formula macro refers to unknown term", foreignTermName, 0, 0);

                                    if (rep == FormulaRepresentation.Internal)
                                        s.Append(FormulaTokenizer.DelimitedName(foreignTermName));
                                    else
                                        s.Append(FormulaTokenizer.DelimitedName(foreignTerm.GuiName));
                                }
                                else
                                {
                                    // Any other term token is written delimited under its own
                                    // text, with no lookup, so it reads the same in both
                                    // representations.
                                    s.Append(FormulaTokenizer.DelimitedName(t.Value));
                                }
                                break;
                        }
                    }

                    string tr;

                    // %F stands for the term being expanded. It is replaced in the rebuilt text by
                    // the delimited DbName for internal output or GuiName for external output.
                    if (rep == FormulaRepresentation.Internal)
                        tr = s.ToString().Replace("%F", FormulaTokenizer.DelimitedName(term.DbName));
                    else
                        tr = s.ToString().Replace("%F", FormulaTokenizer.DelimitedName(term.GuiName));

                    if (formulaType == FormulaType.Grouping)
                        tr = tr.Replace("%G", "{@groupfields}");
                    
                    return tr;
            }
        }
    }
}
