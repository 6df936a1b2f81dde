/*
 * Holds one tailored-report column defined by three code parts, kept as tokenizers built against
 * the collection's terms. Text arrives either as internal text (from the constructor, and
 * therefore from Clone) or as external text (from the External* setters). Both representations are
 * read back from the same tokenizers. Changing any external text clears ValidatedOk, and the three
 * *Correct flags record per-part results set elsewhere.
 */
using BriraTor.FormulaParser;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// A formula given as Crystal code in three parts (data, group, totaling). Each part is kept
    /// tokenized so unknown terms are marked; the *Formula getters give the internal (database
    /// name) text, the External* ones the GUI text.
    /// </summary>
    public class TailoredReportComplexFormula : TailoredReportFormula
    {
        /// <summary>
        /// Kept so the setters and Clone tokenize against the same term list as the constructor.
        /// </summary>
        private StatCollection collection;

        /// <summary>
        /// The three formulas are in internal representation.
        /// </summary>
        public TailoredReportComplexFormula(string guiDescription, string dataFormula, string groupFormula, string totalingFormula, StatCollection collection)
            : base(guiDescription)
        {
            this.collection = collection;
            tokenizedDataFormula = new ComplexFormulaTokenizer(dataFormula, FormulaRepresentation.Internal, collection.Terms);
            tokenizedGroupFormula = new ComplexFormulaTokenizer(groupFormula, FormulaRepresentation.Internal, collection.Terms);
            tokenizedTotalingFormula = new ComplexFormulaTokenizer(totalingFormula, FormulaRepresentation.Internal, collection.Terms);
            // The per-part flags start true and are not touched by the setters.
            DataFormulaCorrect = true;
            GroupFormulaCorrect = true;
            TotalingFormulaCorrect = true;
        }

        public ComplexFormulaTokenizer tokenizedDataFormula { get; private set; }
        public ComplexFormulaTokenizer tokenizedGroupFormula { get; private set; }
        public ComplexFormulaTokenizer tokenizedTotalingFormula { get; private set; }

        /// <summary>
        /// Saving and SameContent use these internal texts, so two formulas with equal internal
        /// text compare equal even if their external text was typed differently.
        /// </summary>
        public string DataFormula { get { return tokenizedDataFormula.InternalRepresentation; } }
        public string GroupFormula { get { return tokenizedGroupFormula.InternalRepresentation; } }
        public string TotalingFormula { get { return tokenizedTotalingFormula.InternalRepresentation; } }

        public string ExternalDataFormula
        {
            get { return tokenizedDataFormula.ExternalRepresentation; }
            // Only a changed text clears ValidatedOk, but the part is re-tokenized from external
            // text even when the value is unchanged.
            set { if (value != ExternalDataFormula) ValidatedOk = false; tokenizedDataFormula = new ComplexFormulaTokenizer(value, FormulaRepresentation.External, collection.Terms); }
        }

        public string ExternalGroupFormula
        {
            get { return tokenizedGroupFormula.ExternalRepresentation; }
            set { if (value != ExternalGroupFormula) ValidatedOk = false; tokenizedGroupFormula = new ComplexFormulaTokenizer(value, FormulaRepresentation.External, collection.Terms); }
        }

        public string ExternalTotalingFormula
        {
            get { return tokenizedTotalingFormula.ExternalRepresentation; }
            set { if (value != ExternalTotalingFormula) ValidatedOk = false; tokenizedTotalingFormula = new ComplexFormulaTokenizer(value, FormulaRepresentation.External, collection.Terms); }
        }

        public bool DataFormulaCorrect { get; set; }
        public bool GroupFormulaCorrect { get; set; }
        public bool TotalingFormulaCorrect { get; set; }

        public override TailoredReportFormula Clone()
        {
            // The copy is rebuilt from internal text, then the validation state is carried over.
            TailoredReportComplexFormula f = new TailoredReportComplexFormula(GuiDescription, DataFormula, GroupFormula, TotalingFormula, collection);
            f.ValidatedOk = ValidatedOk;
            f.DataFormulaCorrect = DataFormulaCorrect;
            f.GroupFormulaCorrect = GroupFormulaCorrect;
            f.TotalingFormulaCorrect = TotalingFormulaCorrect;
            return f;
        }

        /// <summary>
        /// Compares all three internal texts after the base comparison.
        /// </summary>
        public override bool SameContent(TailoredReportFormula f)
        {
            TailoredReportComplexFormula c = f as TailoredReportComplexFormula;
            return base.SameContent(f)
                && DataFormula == c.DataFormula
                && GroupFormula == c.GroupFormula
                && TotalingFormula == c.TotalingFormula;
        }
    }
}
