/*
 * Parses an explicit list of periods into nodes, then expands those nodes into sorted,
 * duplicate-free lists of database-format days, weeks or months. A period is a single day, week or
 * month, or a range of them; a '-' joins a range and a ',' separates list items. The public
 * constructor tokenizes the text and runs a small recursive-descent parser (TP and TPRest) over
 * the tokens. Parsing must end exactly at EOF. The time unit fixed at construction decides which
 * specification class each term becomes and which list methods work. The token list is kept, and
 * the text form is rebuilt from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BriraTor.FormulaParser;


namespace BriraTor.ReportLib
{
    public class AbsoluteTimePeriod : TimePeriod
    {
        /// <summary>
        /// Parsed terms in input order; each entry is either a single specification or an inclusive
        /// from-to range.
        /// </summary>
        private List<TimePeriodNode> TimePeriodList;
        private TimeTokenizer Tokenizer;

        /// <summary>
        /// Leaves the object unparsed with no tokenizer; Clone uses it and must follow it with
        /// CopyFields before any other member is used.
        /// </summary>
        private AbsoluteTimePeriod() 
        {
            TimeUnit = DatabaseCache.TimeUnits.Day;
            TimePeriodList = new List<TimePeriodNode>();
            Tokenizer = null;
            CurrentPos = 0;
        }

        public AbsoluteTimePeriod(TimeUnit timeUnit, string data)
        {
            TimePeriodList = new List<TimePeriodNode>();
            Tokenizer = new TimeTokenizer(data);
            // TimeUnit must be set before TP runs, because AssertValidTime picks the specification
            // class from it.
            TimeUnit = timeUnit;
            CurrentPos = 0;
            TP();
            // Any token left after the last term makes this throw Illegal syntax.
            AssertToken(TimeTokenKind.EOF);
        }

        public override string ToString()
        {
            return BuildString();
        }

        public override string ToAbsoluteTimePeriod()
        {
            return BuildString();
        }

        /// <summary>
        /// Works for every unit, unlike WeekList and MonthList. A day adds itself, a week its seven
        /// days and a month all its days, with ranges inclusive at both ends.
        /// </summary>
        public override List<string> DayList()
        {
            List<string> L = new List<string>();
            foreach (TimePeriodNode N in TimePeriodList)
            {
                if (N is SingleTimePeriodNode)
                {
                    SingleTimePeriodNode N2 = N as SingleTimePeriodNode;
                    if (N2.TimeSpec is TimeDaySpecification)
                    {
                        TimeDaySpecification TD = N2.TimeSpec as TimeDaySpecification;
                        L.Add(CGDateTime.DateTimeToDbShortDate(TD.Day));
                    }
                    else if (N2.TimeSpec is TimeWeekSpecification)
                    {
                        TimeWeekSpecification TW = N2.TimeSpec as TimeWeekSpecification;
                        List<DateTime> WeekDays = TW.Week.Days;
                        foreach (DateTime D in WeekDays)
                        {
                            L.Add(CGDateTime.DateTimeToDbShortDate(D));
                        }
                    }
                    else
                    {
                        TimeMonthSpecification TM = N2.TimeSpec as TimeMonthSpecification;
                        List<DateTime> DaysOfMonth = CGDateTime.MonthToDays(TM.Month);
                        foreach (DateTime D in DaysOfMonth)
                        {
                            L.Add(CGDateTime.DateTimeToDbShortDate(D));
                        }
                    }
                }
                else
                {
                    // Both range ends come from the same TimeUnit, so TimeSpecTo has the same
                    // specification class as TimeSpecFrom.
                    DualTimePeriodNode N3 = N as DualTimePeriodNode;
                    if (N3.TimeSpecFrom is TimeDaySpecification)
                    {
                        TimeDaySpecification TD = N3.TimeSpecFrom as TimeDaySpecification;
                        TimeDaySpecification TDE = N3.TimeSpecTo as TimeDaySpecification;
                        for (DateTime D = TD.Day; D <= TDE.Day; D = D.AddDays(1))
                        {
                            L.Add(CGDateTime.DateTimeToDbShortDate(D));
                        }
                    }
                    else if (N3.TimeSpecFrom is TimeWeekSpecification)
                    {
                        TimeWeekSpecification TW = N3.TimeSpecFrom as TimeWeekSpecification;
                        TimeWeekSpecification TWE = N3.TimeSpecTo as TimeWeekSpecification;
                        // Steps one week at a time, with AddWeeks rolling into the next year; the
                        // condition includes the end week.
                        for (Week W = TW.Week; W.LessThan(TWE.Week) || W.Equals(TWE.Week); W = W.AddWeeks(1))
                        {
                            List<DateTime> DaysOfWeek = W.Days;
                            foreach (DateTime D in DaysOfWeek)
                            {
                                L.Add(CGDateTime.DateTimeToDbShortDate(D));
                            }
                        }
                    }
                    else
                    {
                        TimeMonthSpecification TM = N3.TimeSpecFrom as TimeMonthSpecification;
                        TimeMonthSpecification TME = N3.TimeSpecTo as TimeMonthSpecification;
                        // Month bounds are the first of the month at midnight, so AddMonths(1)
                        // lands on each month up to and including the end.
                        for (DateTime M = TM.Month; M <= TME.Month; M = M.AddMonths(1))
                        {
                            List<DateTime> DaysOfMonth = CGDateTime.MonthToDays(M);
                            foreach (DateTime D in DaysOfMonth)
                            {
                                L.Add(CGDateTime.DateTimeToDbShortDate(D));
                            }
                        }
                    }
                }
            }
            // yyyyMMdd strings sort chronologically as text, and Distinct keeps first occurrences
            // in order. So a day listed alone and also inside a range appears once, still sorted.
            L.Sort();
            return L.Distinct().ToList();
        }

        /// <summary>
        /// Returns yyyyww week keys; any unit other than week throws NotSupportedException.
        /// </summary>
        public override List<string> WeekList()
        {
            if (TimeUnit != DatabaseCache.TimeUnits.Week)
            {
                throw new NotSupportedException();
            }
            List<string> L = new List<string>();
            foreach (TimePeriodNode N in TimePeriodList)
            {
                if (N is SingleTimePeriodNode)
                {
                    SingleTimePeriodNode N2 = N as SingleTimePeriodNode;
                    TimeWeekSpecification TW = N2.TimeSpec as TimeWeekSpecification;
                    L.Add(TW.Week.WeekToDbWeek());
                }
                else
                {
                    DualTimePeriodNode N3 = N as DualTimePeriodNode;
                    TimeWeekSpecification TW = N3.TimeSpecFrom as TimeWeekSpecification;
                    TimeWeekSpecification TWE = N3.TimeSpecTo as TimeWeekSpecification;
                    for (Week W = TW.Week; W.LessThan(TWE.Week) || W.Equals(TWE.Week); W = W.AddWeeks(1))
                    {
                        L.Add(W.WeekToDbWeek());
                    }
                }
            }
            L.Sort();
            return L.Distinct().ToList();
        }

        /// <summary>
        /// Returns yyyyMM month keys; any unit other than month throws NotSupportedException.
        /// </summary>
        public override List<string> MonthList()
        {
            if (TimeUnit != DatabaseCache.TimeUnits.Month)
            {
                throw new NotSupportedException();
            }
            List<string> L = new List<string>();
            foreach (TimePeriodNode N in TimePeriodList)
            {
                if (N is SingleTimePeriodNode)
                {
                    SingleTimePeriodNode N2 = N as SingleTimePeriodNode;
                    TimeMonthSpecification TM = N2.TimeSpec as TimeMonthSpecification;
                    L.Add(CGDateTime.DateTimeToDbMonth(TM.Month));
                }
                else
                {
                    DualTimePeriodNode N3 = N as DualTimePeriodNode;
                    TimeMonthSpecification TM = N3.TimeSpecFrom as TimeMonthSpecification;
                    TimeMonthSpecification TME = N3.TimeSpecTo as TimeMonthSpecification;
                    for (DateTime D = TM.Month; D <= TME.Month; D = D.AddMonths(1))
                    {
                        L.Add(CGDateTime.DateTimeToDbMonth(D));
                    }
                }
            }
            L.Sort();
            return L.Distinct().ToList();
        }

        /// <summary>
        /// A limit of zero means no limit, and only day-unit periods are checked. Example: limit 5
        /// with a seven-day range gives a DayList count of 7, which is greater than 5, so the
        /// result is true.
        /// </summary>
        public override bool ExceedsMaxDaysAllowed(int maxDaysAllowed)
        {
            if (maxDaysAllowed == 0)
            {
                return false;
            }
            if (TimeUnit != DatabaseCache.TimeUnits.Day)
            {
                return false;
            }
            if (DayList().Count > maxDaysAllowed) 
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Concatenates each token's Value in order, so the result is whatever text the tokenizer
        /// kept in its tokens.
        /// </summary>
        private string BuildString()
        {
            StringBuilder S = new StringBuilder();
            foreach (TimeToken T in Tokenizer.TokenizedData)
            {
                S.Append(T.Value);
            }
            return S.ToString();
        }

        /// <summary>
        /// Index of the parser's current token; it is reset to 0 before every parse.
        /// </summary>
        int CurrentPos { get; set; }
        TimeToken CurrentToken
        {
            get
            {
                return Tokenizer.TokenizedData[CurrentPos];
            }
        }
        TimeToken NextToken
        {
            get
            {
                if (Tokenizer.TokenizedData[CurrentPos].Kind != TimeTokenKind.EOF)
                {
                    int TokenPos = CurrentPos + 1;
                    while (Tokenizer.TokenizedData[TokenPos].Kind != TimeTokenKind.EOF)
                    {
                        TokenPos++;
                    }
                    return Tokenizer.TokenizedData[TokenPos];
                }
                else
                {
                    return Tokenizer.TokenizedData[CurrentPos];
                }
            }
        }

        /// <summary>
        /// Once the current token is EOF the position stays put, so later reads keep returning EOF.
        /// </summary>
        private void AdvanceToken()
        {
            if (Tokenizer.TokenizedData[CurrentPos].Kind != TimeTokenKind.EOF)
            {
                CurrentPos++;
            }
        }

        /// <summary>
        /// Every syntax error surfaces as a plain Exception with the message Illegal syntax.
        /// </summary>
        private void AssertToken(TimeTokenKind kind)
        {
            if (CurrentToken.Kind != kind)
            {
                throw new Exception("Illegal syntax");
            }
        }

        /// <summary>
        /// Parses one term: a time-unit token, optionally followed by '-' and a second time-unit
        /// token that forms a range. Each value is converted at once, so a value that cannot be
        /// parsed throws from the specification constructor.
        /// </summary>
        private void TP()
        {
            AssertToken(TimeTokenKind.TimeUnit);
            TimeSpecification TS = AssertValidTime(CurrentToken.Value);
            AdvanceToken();
            if (CurrentToken.Kind == TimeTokenKind.Symbol && CurrentToken.Value == "-")
            {
                AdvanceToken();
                AssertToken(TimeTokenKind.TimeUnit);
                TimeSpecification TS2 = AssertValidTime(CurrentToken.Value);
                AdvanceToken();
                // The start must be strictly earlier than the end. Equal or reversed bounds throw
                // Illegal time interval, so a one-day range must be written as a single term.
                if (!TS.IsLessThan(TS2))
                {
                    throw new Exception("Illegal time interval");
                }
                TimePeriodList.Add(new DualTimePeriodNode(TS, TS2));
            }
            else
            {
                TimePeriodList.Add(new SingleTimePeriodNode(TS));
            }
            TPRest();
        }

        /// <summary>
        /// A comma continues the list with another TP; any other token ends the list. A trailing
        /// comma throws, because TP then requires a time-unit token.
        /// </summary>
        private void TPRest()
        {
            if (CurrentToken.Kind == TimeTokenKind.Symbol && CurrentToken.Value == ",")
            {
                AdvanceToken();
                TP();
            }
        }

        /// <summary>
        /// A unit other than day, week or month throws ArgumentException.
        /// </summary>
        private TimeSpecification AssertValidTime(string p)
        {
            if (TimeUnit == DatabaseCache.TimeUnits.Day)
            {
                return new TimeDaySpecification(p);
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Week)
            {
                return new TimeWeekSpecification(p);
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Month)
            {
                return new TimeMonthSpecification(p);
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Makes an independent copy by re-parsing this period's text into a new tokenizer and a
        /// new node list.
        /// </summary>
        public override TimePeriod Clone()
        {
            AbsoluteTimePeriod Clone = new AbsoluteTimePeriod();
            Clone.CopyFields(this);
            return Clone;
        }

        /// <summary>
        /// base.CopyFields must run first so TimeUnit is set before TP consults it. The parse
        /// appends to the list that the private constructor left empty.
        /// </summary>
        protected override void CopyFields(TimePeriod template)
        {
            base.CopyFields(template);
            AbsoluteTimePeriod typedTemplate = template as AbsoluteTimePeriod;

            Tokenizer = new TimeTokenizer(typedTemplate.ToAbsoluteTimePeriod());
            CurrentPos = 0;
            TP();
            AssertToken(TimeTokenKind.EOF);
        }

        /// <summary>
        /// Equal only when the unit and the rebuilt text match, so the same days written in a
        /// different order or form compare unequal. A non-AbsoluteTimePeriod argument becomes null,
        /// and base.SameContent returns false before it is dereferenced.
        /// </summary>
        public override bool SameContent(object obj)
        {
            AbsoluteTimePeriod that = obj as AbsoluteTimePeriod;

            if (!base.SameContent(that))
            {
                return false;
            }
            if (ToAbsoluteTimePeriod() != that.ToAbsoluteTimePeriod())
            {
                return false;
            }
            return true;
        }
    }
}
