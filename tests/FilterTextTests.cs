/*
 * Checks, without a server, how a scheduled filter becomes text and back. It covers the escaped
 * value string, the interval string and the organisation-only string, then parsing through
 * FillFromStrings. It also covers the filter line a report prints, which is cut to fit a length
 * limit. Terms are built locally with the Row helper from FormulaTests. The fixture filter holds
 * an errand values term, an organisation values term and an interval on calls offered.
 */
using System.Linq;
using BriraTor.ReportLib;
using Xunit;
using static BriraTor.Tests.FormulaTests;

namespace BriraTor.Tests
{
    public class FilterTextTests
    {
        /// <summary>
        /// Builds a string term from a name and a description alone; Row sets every other flag to
        /// zero.
        /// </summary>
        static Term Text(string name, string gui) => new Term(Row("term_name", name, "gui_description", gui, "term_datatype", "string"), null);

        static readonly Term Org = Text("org_gui_description", "Organisation area");
        static readonly Term Errand = Text("errand_desc", "Errand");
        static readonly Term Offered = new Term(Row("term_name", "calls_offered", "gui_description", "Calls offered", "term_datatype", "integer"), null);

        static ScheduledFilter Filter(params string[] errands)
        {
            var filter = new ScheduledFilter();
            var errand = new FilterValuesTerm { Term = Errand };
            errand.FilterValues.AddRange(errands);
            filter.FilterTerms.Add(errand);
            filter.FilterTerms.Add(new FilterValuesTerm { Term = Org, FilterValues = { "Sales" } });
            // An empty UpperValue leaves the interval open above, so the report text prints it as
            // >= 5 with no upper bound.
            filter.FilterTerms.Add(new FilterIntervalTerm { Term = Offered, Include = true, LowerValue = "5", UpperValue = "" });
            return filter;
        }

        [Fact]
        public void FilterStringsRoundTrip()
        {
            var filter = Filter("Order", "Complaint <b> & more");
            var values = filter.ToValueString();
            // Values are XML-escaped, and only values terms go into this string. The interval has
            // its own string, and an empty filter gives empty strings rather than empty elements.
            Assert.Equal("<filter><term name=\"errand_desc\"><value>Order</value><value>Complaint &lt;b&gt; &amp; more</value></term>"
                + "<term name=\"org_gui_description\"><value>Sales</value></term></filter>", values);
            Assert.Equal("<intervals><term name=\"calls_offered\" include=\"1\" lower=\"5\" upper=\"\" /></intervals>", filter.ToIntervalString());
            Assert.Equal("<filter><term name=\"org_gui_description\"><value>Sales</value></term></filter>", filter.ToValueStringOrgArea());
            Assert.Equal("", new ScheduledFilter().ToValueString());
            Assert.Equal("", new ScheduledFilter().ToIntervalString());

            // FillFromStrings looks terms up by name in DbPort.DbCache.AllTerms, so the local
            // terms go in first. The org term renamed to an unknown name is dropped without an
            // error, leaving the errand and interval terms.
            DbPort.DbCache.AllTerms.InsertRange(0, new[] { Org, Errand, Offered });
            var back = new ScheduledFilter();
            back.FillFromStrings(values.Replace("org_gui_description", "no_such_term"), filter.ToIntervalString());
            Assert.Equal(new[] { "errand_desc", "calls_offered" }, back.FilterTerms.Select(t => t.Term.DbName));
            Assert.Equal(new[] { "Order", "Complaint <b> & more" }, ((FilterValuesTerm)back.FilterTerms[0]).FilterValues);
            Assert.Equal(filter.ToIntervalString(), back.ToIntervalString());
        }

        [Fact]
        public void ReportFilterTextIsShortenedToFit()
        {
            var collection = new StatCollection(Row("collection_id", "1", "gui_description", "Queues", "stat_perspective", "queue"));
            collection.Terms.AddRange(new[] { Org, Errand, Offered });
            var report = new StandardReport { StatCollection = collection };
            var parameters = new ReportParameters { FilterSettings = Filter("Order", "Complaint") };
            // The expected text puts the interval term first, then the two values terms. Each
            // bracket holds the GUI description, the operator and the values, and each bracket is
            // followed by a space.
            Assert.Equal("[Calls offered>= 5] [Errand= Order, Complaint] [Organisation area= Sales] ",
                ReportExcel.computeFilterString(report, parameters, ReportExcel.MaxFilterValues + 1));

            // With thirty errand values the text must stay within 254 characters. The errand list
            // is cut and closed with ", ...]", while the organisation term after it is kept whole.
            parameters.FilterSettings = Filter(Enumerable.Range(1, 30).Select(i => "Errand number " + i).ToArray());
            var text = ReportExcel.computeFilterString(report, parameters, ReportExcel.MaxFilterValues + 1);
            Assert.True(text.Length <= 254);
            Assert.Contains("Errand number 1, ", text);
            Assert.Contains(", ...] ", text);
            Assert.EndsWith("[Organisation area= Sales] ", text);
        }
    }
}
