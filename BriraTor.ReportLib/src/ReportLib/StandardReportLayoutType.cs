/*
 * Layout record read from a database row; Enum.Parse maps the layout_type text to a LayoutType
 * member by name and throws when no member matches.
 */
using System;
using BriraTor.CGCommon;
using BriraTor.InformantAPI;

namespace BriraTor.ReportLib
{
	public class StandardReportLayoutType : CGObject
	{
		public StandardReportLayoutType(KeyValueList dbRow)
			: base(dbRow["layout_id"].ToInt(), dbRow["gui_description"].ToString())
		{
			LayoutType = (LayoutType)Enum.Parse(typeof(LayoutType), dbRow["layout_type"].ToString()); 
			LayoutSubType = dbRow["layout_subtype"].ToString(); 
		}

		public LayoutType LayoutType { get; set; }
		public string LayoutSubType { get; set; }
	}
}
