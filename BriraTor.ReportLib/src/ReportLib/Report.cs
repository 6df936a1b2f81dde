/*
 * Abstract base for report definitions that are built either empty or from a database row. It
 * holds the info text, stat collection, media list and publication state that every report shares.
 * CopyFields and SameContent extend CGObject's copy and compare so these fields are included.
 * GetValidFilters picks filters from the cached filter set that fit the report's stat collection,
 * the given time unit and the areas the caller may access.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BriraTor.CGCommon;
using BriraTor.InformantAPI;

namespace BriraTor.ReportLib
{
	public abstract class Report : CGObject
	{
		/// <summary>
		/// Gives an empty report with id zero and blank names; the lists start empty so callers can
		/// add to them without null checks.
		/// </summary>
		public Report()
			: base("", "")
		{
			Id = 0;
			GuiName = "";
			InfoText = "";
			StatCollection = null;
			Media = new List<ReportMedia>();
			Published = false;
			PublishedAreas = new List<OrgArea>();
		}
		/// <summary>
		/// Reads report_id, gui_description, info_text and published from the row; StatCollection
		/// stays null until it is assigned later.
		/// </summary>
		public Report(KeyValueList dbRow)
			: base(dbRow["report_id"].ToInt(), dbRow["gui_description"].ToString())
		{
			InfoText = dbRow["info_text"].ToString();
			StatCollection = null;
			Media = new List<ReportMedia>();
			Published = dbRow["published"].ToBool();
			PublishedAreas = new List<OrgArea>();
		}

		protected override void CopyFields(CGObject template)
		{
			Report t = template as Report;
			base.CopyFields(template);
			
			InfoText = t.InfoText;
			StatCollection = t.StatCollection;
			// Builds a new list holding the template's ReportMedia items, so adding or removing
			// media on one report leaves the other's list unchanged.
			Media = new List<ReportMedia>();
			foreach (ReportMedia m in t.Media)
				Media.Add(m);
		}

		public override bool SameContent(object obj)
		{
			Report tmp = obj as Report;
			if (!base.SameContent(tmp))
				return false;

			if (InfoText != tmp.InfoText
				|| StatCollection != tmp.StatCollection)
				return false;

			// Media order does not matter: the counts must be equal, and each item here needs an
			// entry in the other list with the same Media and Direction.
			if (Media.Count() != tmp.Media.Count())
				return false;
			for (int i = 0; i < Media.Count(); i++)
			{
				if (tmp.Media.Find(m => m.Media == Media[i].Media && m.Direction == Media[i].Direction) == null)
					return false;
			}
			
			return true;
		}

		public virtual bool Complete
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// A filter is kept as soon as any one of its terms fits the time unit and names a term in
		/// the stat collection; the break stops it from being added twice.
		/// </summary>
		public List<NamedFilter> GetValidFilters(TimeUnit timeUnit)
		{
			List<NamedFilter> result = new List<NamedFilter>();

			// For org-area collections, a filter with an area term is skipped unless direct access
			// covers one of its areas.
			if (this.StatCollection.OrgAreaCollection)
			{
				foreach (NamedFilter f in DbPort.DbCache.AllFilters)
				{
					FilterTerm areaFilterTerm = f.FilterTerms.Find(ft => ft.Term.DbName == "org_gui_description");
					if (areaFilterTerm != null)
					{
						FilterValuesTerm areaFilterValuesTerm = areaFilterTerm as FilterValuesTerm;
						if (!DbPort.DbCache.ReportAccessAreas.ReportDirectAccessToAnyOrgArea(areaFilterValuesTerm.FilterValues))
							continue;
					}

					foreach (FilterTerm fTerm in f.FilterTerms)
					{
						if (fTerm.Term.DbName == "org_gui_description")
						{
							FilterValuesTerm areaTerm = fTerm as FilterValuesTerm;
							// An area term with a single value never counts as a matching term,
							// though the filter may still match on another term.
							if (areaTerm.FilterValues.Count() == 1) //one area report
								continue;
						}

						// A null TimeUnitRestriction means the term fits every time unit.
						if (fTerm.Term.TimeUnitRestriction == null || fTerm.Term.TimeUnitRestriction == timeUnit)
						{
							if (this.StatCollection.Terms.Find(t => t.DbName == fTerm.Term.DbName) != null)
							{
								result.Add(f);
								break;
							}
						}
					}
				}
			}
			else
			{
				foreach (NamedFilter f in DbPort.DbCache.AllFilters)
				{
					FilterTerm areaTerm = f.FilterTerms.Find(ft => ft.Term.DbName == "org_gui_description");
					if (areaTerm != null)
					{
						FilterValuesTerm areaValuesTerm = areaTerm as FilterValuesTerm;
						// Otherwise a filter with an area term must name exactly one area the
						// caller can access, and any subarea term must hit an accessible subarea
						// of that area.
						if (areaValuesTerm.FilterValues.Count() != 1 || !DbPort.DbCache.ReportAccessAreas.ReportAccessToAnyOrgArea(areaValuesTerm.FilterValues))
							continue;
						OrgArea area = DbPort.DbCache.ReportAccessAreas.Find(o => o.GuiName == areaValuesTerm.FilterValues[0]);
						FilterTerm subTerm = f.FilterTerms.Find(ft => ft.Term.DbName == "subarea_gui_description");
						if (subTerm != null)
						{
							if (!area.ReportAccessToAnySubArea((subTerm as FilterValuesTerm).FilterValues))
								continue;
						}
					}

					foreach (FilterTerm fTerm in f.FilterTerms)
					{
						// Here the area term never counts as a match, and a subarea term with one
						// value is passed over.
						if (fTerm.Term.DbName == "org_gui_description")
							continue;
						
						if (fTerm.Term.DbName == "subarea_gui_description")
						{
							FilterValuesTerm subValuesTerm = fTerm as FilterValuesTerm;
							if (subValuesTerm.FilterValues.Count() == 1) //one subarea report
								continue;
						}

						if (fTerm.Term.TimeUnitRestriction == null || fTerm.Term.TimeUnitRestriction == timeUnit)
						{
							if (this.StatCollection.Terms.Find(t => t.DbName == fTerm.Term.DbName) != null)
							{
								result.Add(f);
								break;
							}
						}
					}
				}
			}

			return result;
		}

		public abstract TimeUnit DefaultTimeUnit
		{ get; }

		public abstract LayoutType GetLayoutType();

		public abstract List<string> GetPreviewTermGuiDesc();

		public string InfoText { get; set; }

		public StatCollection StatCollection { get; set; }
		public List<ReportMedia> Media { get; set; }

		public bool Published { get; set; }
		public List<OrgArea> PublishedAreas { get; set; }
	}
}
