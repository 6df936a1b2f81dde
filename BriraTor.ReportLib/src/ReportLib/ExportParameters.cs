/*
 * Holds how a report is exported: a format, plus file placement or e-mail details in the two
 * subclasses. FormatExtension turns Format into a file extension. Clone builds a new object of the
 * same subclass and fills it through the CopyFields chain, where each level calls its base and
 * then copies its own properties. SameContent compares the same properties level by level, and the
 * static SameContent handles nulls before calling the virtual one.
 */
namespace BriraTor.ReportLib
{
    public abstract class ExportParameters
    {
        /// <summary>
        /// Every subclass starts from the rpt format, including EmailExportParameters, whose
        /// constructor calls this one implicitly.
        /// </summary>
        public ExportParameters()
        {
            this.Format = ReportExportFormat.rpt;
        }

        public ReportExportFormat Format { get; set; }

        /// <summary>
        /// Maps each format to its extension. rec shares "xls" with xls, and rpt or any value
        /// without its own case falls through to "rpt".
        /// </summary>
        public string FormatExtension
        {
            get
            {
                switch (this.Format)
                {
                    case ReportExportFormat.doc:
                        return "doc";
                    case ReportExportFormat.htm:
                        return "htm";
                    case ReportExportFormat.pdf:
                        return "pdf";
                    case ReportExportFormat.rtf:
                        return "rtf";
                    case ReportExportFormat.tab:
                        return "tab";
                    case ReportExportFormat.txt:
                        return "txt";
                    case ReportExportFormat.rec:
                    case ReportExportFormat.xls:
                        return "xls";
                    case ReportExportFormat.xlsx:
                        return "xlsx";
                    case ReportExportFormat.xml:
                        return "xml";
                    case ReportExportFormat.xlsm:
                        return "xlsm";
                    default:
                        return "rpt";
                }
            }
        }

        public abstract ExportParameters Clone();

        /// <summary>
        /// Overrides call this first and then copy their own properties, so the format is set once,
        /// at the base level.
        /// </summary>
        protected virtual void CopyFields(ExportParameters template)
        {
            this.Format = template.Format;
        }

        /// <summary>
        /// Two nulls count as equal, and a null against an object as unequal. Otherwise the check
        /// runs as o1's override, so the argument order decides which subclass's fields are
        /// compared.
        /// </summary>
        public static bool SameContent(ExportParameters o1, ExportParameters o2)
        {
            if (o1 != null)
            {
                return o1.SameContent(o2);
            }
            else
            {
                return o2 == null;
            }
        }

        /// <summary>
        /// Overrides pass their argument on after an as cast, so an object of another subclass
        /// arrives here as null and the result is false before any field is read.
        /// </summary>
        public virtual bool SameContent(object obj)
        {
            ExportParameters o = obj as ExportParameters;
            if (o == null)
            {
                return false;
            }

            if (this.Format != o.Format)
            {
                return false;
            }

            return true;
        }
    }

    public class FileExportParameters: ExportParameters
    {
        public FileExportParameters() : base()
        {
            this.FileDirType = ReportExportFileDirType.dateDir;
            this.FileDirName = "";
            this.FileName = "";
        }

        public ReportExportFileDirType FileDirType { get; set; }

        public string FileDirName { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Builds a fresh object and copies into it, so later edits to the clone leave this object
        /// unchanged.
        /// </summary>
        public override ExportParameters Clone()
        {
            FileExportParameters clone = new FileExportParameters();
            clone.CopyFields(this);
            return clone;
        }

        /// <summary>
        /// template must be a FileExportParameters, as Clone always passes; with any other type, t
        /// is null.
        /// </summary>
        protected override void CopyFields(ExportParameters template)
        {
            base.CopyFields(template);
            FileExportParameters t = template as FileExportParameters;
            this.FileDirType = t.FileDirType;
            this.FileDirName = t.FileDirName;
            this.FileName = t.FileName;
        }

        /// <summary>
        /// A null or non-file argument becomes null through the cast and is rejected by the base
        /// check, which is why fep can be read afterwards without a null test.
        /// </summary>
        public override bool SameContent(object obj)
        {
            FileExportParameters fep = obj as FileExportParameters;

            if (!base.SameContent(fep))
            {
                return false;
            }

            if (this.FileDirType != fep.FileDirType)
            {
                return false;
            }

            if (this.FileDirName != fep.FileDirName)
            {
                return false;
            }

            if (this.FileName != fep.FileName)
            {
                return false;
            }

            return true;
        }
    }

    public class EmailExportParameters: ExportParameters
    {
        public EmailExportParameters()
        {
            this.EmailToList = "";
            this.EmailBodyText = "";
        }

        public string EmailToList { get; set; }

        public string EmailBodyText { get; set; }

        public override ExportParameters Clone()
        {
            EmailExportParameters clone = new EmailExportParameters();
            clone.CopyFields(this);
            return clone;
        }

        /// <summary>
        /// template must be an EmailExportParameters, as Clone always passes.
        /// </summary>
        protected override void CopyFields(ExportParameters template)
        {
            base.CopyFields(template);
            EmailExportParameters t = template as EmailExportParameters;
            this.EmailToList = t.EmailToList;
            this.EmailBodyText = t.EmailBodyText;
        }

        /// <summary>
        /// Strings compare by value, so two recipient lists match only when their text is
        /// identical, including separators and spacing.
        /// </summary>
        public override bool SameContent(object obj)
        {
            EmailExportParameters eep = obj as EmailExportParameters;

            if (!base.SameContent(eep))
            {
                return false;
            }

            if (this.EmailToList != eep.EmailToList)
            {
                return false;
            }

            if (this.EmailBodyText != eep.EmailBodyText)
            {
                return false;
            }

            return true;
        }
    }
}
