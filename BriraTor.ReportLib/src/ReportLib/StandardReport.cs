/*
 * Standard report whose layout type comes from StdLayoutType and whose preview shows the GuiName
 * of each term in Terms. DefaultTimeUnit reads the first unit of StatCollection, so StatCollection
 * must be set and hold at least one unit first.
 */
using System.Collections.Generic;
using System.Linq;
using BriraTor.CGCommon;
using BriraTor.InformantAPI;

namespace BriraTor.ReportLib
{
	public class StandardReport : Report
	{
		public StandardReport() : base()
		{
			StdLayoutType = null;
			Units = new List<StandardReportUnit>();
			Terms = new List<Term>();
		}
		public StandardReport(KeyValueList dbRow) : base(dbRow)
		{
			Units = new List<StandardReportUnit>();
			Terms = new List<Term>();
		}
		public override LayoutType GetLayoutType()
		{
			// StdLayoutType is null after the parameterless constructor, so it must be assigned
			// before this is called.
			return StdLayoutType.LayoutType;
		}

		public override List<string> GetPreviewTermGuiDesc()
		{
			IEnumerable<string> strCollection = Terms.Select(t => t.GuiName);
			return strCollection.ToList<string>();
		}

		public StandardReportLayoutType StdLayoutType { get; set; }

		public List<StandardReportUnit> Units { get; set; }

		public List<Term> Terms { get; set; }

		public override TimeUnit DefaultTimeUnit 
		{
			get
			{
				return StatCollection.Units[0].TimeUnit;
			}
		}
	}
}
