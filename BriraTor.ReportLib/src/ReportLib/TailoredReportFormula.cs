using System.ComponentModel;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// One column of a tailored report. GuiDescription is shown live in lists, so it raises
    /// PropertyChanged. A new formula counts as validated until the editor says otherwise.
    /// </summary>
    public abstract class TailoredReportFormula : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected TailoredReportFormula(string guiDescription)
        {
            guiDesc = guiDescription;
            ValidatedOk = true;
        }

        private string guiDesc;
        public string GuiDescription
        {
            get { return guiDesc; }
            set
            {
                guiDesc = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("GuiDescription"));
            }
        }

        public bool ValidatedOk { get; set; }

        public abstract TailoredReportFormula Clone();

        public virtual bool SameContent(TailoredReportFormula f)
        {
            return f != null && f.GetType() == GetType() && GuiDescription == f.GuiDescription && ValidatedOk == f.ValidatedOk;
        }
    }
}
