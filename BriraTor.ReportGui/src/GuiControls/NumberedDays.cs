/*
 * Parses a comma-separated list of days of the month, each a single day or a from-to range, and
 * expands it into sorted day numbers. The constructor tokenizes the text with TimeTokenizer and
 * runs a small recursive-descent parser. TP reads one day or range and TPRest continues after each
 * comma, each adding a node to TimePeriodList. The parse must then stand on the EOF token or an
 * exception is thrown. DayList later walks those nodes, and ToString rebuilds the text from the
 * tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BriraTor.CGCommon;
using BriraTor.ReportLib;

namespace BriraTor.ReportGui.GuiControls
{
    public class NumberedDays
    {
        private List<TimePeriodNode> TimePeriodList;
        TimeTokenizer Tokenizer;

        public NumberedDays(string data)
        {
            TimePeriodList = new List<TimePeriodNode>();
            Tokenizer = new TimeTokenizer(data);
            CurrentPos = 0;

            // All parsing happens here, so a constructed object always holds a list that matched
            // the grammar; anything left after the last item fails the EOF check with "Illegal
            // syntax".
            TP();            
            AssertToken(TimeTokenKind.EOF);
            
        }
        public override string ToString()
        {
            return BuildString();
        }

        /// <summary>
        /// Range nodes expand to every day from start to end inclusive, and only nodes holding
        /// TimeDaySpecification are used. Sorting before Distinct gives ascending unique days:
        /// "5,1-3,2" yields 5,1,2,3,2, then 1,2,2,3,5, then 1,2,3,5.
        /// </summary>
        public List<int> DayList()
        {
            List<int> lst = new List<int>();
            foreach (TimePeriodNode node in TimePeriodList)
            {
                if (node is SingleTimePeriodNode) 
                {
                    SingleTimePeriodNode single = (SingleTimePeriodNode) node;
                    if (single.TimeSpec is TimeDaySpecification)
                    {
                        TimeDaySpecification td = (TimeDaySpecification) single.TimeSpec;
                        lst.Add(td.Day);
                    }
                }
                else 
                {
                    DualTimePeriodNode dual = (DualTimePeriodNode) node;                    
                    if (dual.TimeSpecFrom is TimeDaySpecification)
                    {
                        TimeDaySpecification dayFrom = (TimeDaySpecification) dual.TimeSpecFrom;
                        TimeDaySpecification dayTo = (TimeDaySpecification) dual.TimeSpecTo;

                        for (int day = dayFrom.Day; day <= dayTo.Day; day++)
                            lst.Add(day);                        
                    }
                }
            }
            lst.Sort();                   
            return lst.Distinct().ToList();
        }

        private string BuildString()
        {
            StringBuilder builder = new StringBuilder();
            // Joins each token's Value in order, so the result is whatever text the tokenizer kept
            // of the input.
            foreach (TimeToken t in Tokenizer.TokenizedData)
            {
                builder.Append(t.Value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Index into Tokenizer.TokenizedData of the token being parsed; the parser only moves it
        /// forward, through AdvanceToken.
        /// </summary>
        int CurrentPos { get; set; }

        TimeToken CurrentToken
        {
            get { return Tokenizer.TokenizedData[CurrentPos]; }
        }

        TimeToken NextToken
        {
            get
            {
                TimeToken saveToken = Tokenizer.TokenizedData[CurrentPos];
                if (saveToken.Kind != TimeTokenKind.EOF)
                {
                    int i = CurrentPos + 1;
                    
                    while (Tokenizer.TokenizedData[i].Kind != TimeTokenKind.EOF)
                        i++;
                   
                    return Tokenizer.TokenizedData[i];
                }
                else
                    return Tokenizer.TokenizedData[CurrentPos];
            }
        }

        /// <summary>
        /// Stops on EOF, so once the end is reached CurrentToken keeps returning the EOF token and
        /// the parser cannot index past the list.
        /// </summary>
        void AdvanceToken()
        {
            if (Tokenizer.TokenizedData[CurrentPos].Kind != TimeTokenKind.EOF)
                CurrentPos++;
        }

        void AssertToken(TimeTokenKind kind)
        {
            if (CurrentToken.Kind != kind)
                throw new System.Exception("Illegal syntax");
        }

        #region TP

        /// <summary>
        /// Grammar: TP is a day, optionally followed by "-" and a second day, then TPRest. A range
        /// needs its first day strictly lower than its second, so "3-1" and "3-3" both throw
        /// "Illegal time interval".
        /// </summary>
        void TP()
        {
            AssertToken(TimeTokenKind.TimeUnit);
            TimeSpecification tspec = AssertValidTime(CurrentToken.Value);           
            AdvanceToken();
            if (CurrentToken.Kind == TimeTokenKind.Symbol && CurrentToken.Value == "-")
            {
                AdvanceToken();
                AssertToken(TimeTokenKind.TimeUnit);                
                TimeSpecification tspec2 = AssertValidTime(CurrentToken.Value);
                AdvanceToken();

                if(!tspec.IsLessThan(tspec2))
                    throw new Exception("Illegal time interval");
                TimePeriodList.Add(new DualTimePeriodNode(tspec, tspec2));
            }
            else
            {
                TimePeriodList.Add(new SingleTimePeriodNode(tspec));                               
            }
            TPRest();
        }

        /// <summary>
        /// TPRest is a comma followed by another TP, or nothing. Each comma-separated item adds one
        /// level of recursion; without a comma it returns and the constructor checks for EOF.
        /// </summary>
        void TPRest()
        {             
            if (CurrentToken.Kind == TimeTokenKind.Symbol && CurrentToken.Value == ",")
            {
                AdvanceToken();
                TP();
            }            
        }

        /// <summary>
        /// Accepts only text that Int32.TryParse reads as 1 to 31; "0", "32" and non-numeric text
        /// throw ArgumentException.
        /// </summary>
        private TimeSpecification AssertValidTime(string p)
        {
            int num;
            if (Int32.TryParse(p, out num))
            {
                if (num >= 1 && num <= 31)
                    return new TimeDaySpecification(p);
                else
                    throw new ArgumentException();
            }
            else
                throw new ArgumentException();
        }

        #endregion

    }
    /// <summary>
    /// Day value built by the parser; IsLessThan compares the day numbers, so 2 against 5 gives
    /// true and 5 against 5 gives false.
    /// </summary>
    class TimeDaySpecification : TimeSpecification
    {
        public int Day { get; private set; }
        public TimeDaySpecification(string sDay)
        {
            // Parses the same text again; when created through AssertValidTime it is already known
            // to lie in 1 to 31.
            Day = Int32.Parse(sDay);
        }

        public override bool IsLessThan(TimeSpecification ts)
        {
            TimeDaySpecification td = ts as TimeDaySpecification;
            return Day < td.Day;
        }
    }

}
