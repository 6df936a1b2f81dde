using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BriraTor.CGCommon;
using BriraTor.ReportLib;

namespace BriraTor.ReportGui.GuiControls
{
    /// <summary>
    /// Parses lists such as "1-5,10" into days 1-31. Any syntax or range error makes the
    /// constructor throw.
    /// </summary>
    public class NumberedDays
    {
        private List<TimePeriodNode> TimePeriodList;
        TimeTokenizer Tokenizer;

        public NumberedDays(string data)
        {
            TimePeriodList = new List<TimePeriodNode>();
            Tokenizer = new TimeTokenizer(data);
            CurrentPos = 0;

            TP();            
            // After the grammar is done the whole input must be consumed, so trailing text such as
            // "5 x" is rejected.
            AssertToken(TimeTokenKind.EOF);
            
        }
        public override string ToString()
        {
            return BuildString();
        }

        /// <summary>
        /// Ranges are expanded, then sorted with duplicates removed. "1-3,2,10" gives 1,2,3,10.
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

        /// <summary>
        /// Joins the token values without whitespace, so " 1 - 5 " becomes "1-5".
        /// </summary>
        private string BuildString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (TimeToken t in Tokenizer.TokenizedData)
            {
                builder.Append(t.Value);
            }

            return builder.ToString();
        }

        int CurrentPos { get; set; }

        TimeToken CurrentToken
        {
            get { return Tokenizer.TokenizedData[CurrentPos]; }
        }

        /// <summary>
        /// Scans forward to the EOF token, so it returns EOF rather than the token that follows.
        /// </summary>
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
        /// Never moves past EOF, so reading CurrentToken stays in bounds.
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
        /// Grammar: TP := day ['-' day] [',' TP]. It recurses once per comma.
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

                // A range must strictly increase, so "5-5" and "5-3" are rejected.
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

        void TPRest()
        {             
            if (CurrentToken.Kind == TimeTokenKind.Symbol && CurrentToken.Value == ",")
            {
                AdvanceToken();
                TP();
            }            
        }

        /// <summary>
        /// Int32.TryParse guards overflow; over-long digit runs throw ArgumentException, as do days
        /// outside 1-31.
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
    abstract class TimePeriodNode
    {
        protected TimePeriodNode() { }        
    }

    class SingleTimePeriodNode : TimePeriodNode
    {
        public TimeSpecification TimeSpec { get; set; }
        public SingleTimePeriodNode(TimeSpecification spec)
        {
            TimeSpec = spec;
        }
    }

    class DualTimePeriodNode : TimePeriodNode
    {
        public TimeSpecification TimeSpecFrom { get; set; }
        public TimeSpecification TimeSpecTo { get; set; }

        public DualTimePeriodNode(TimeSpecification from, TimeSpecification to)
        {
            TimeSpecFrom = from;
            TimeSpecTo = to;
        }
    }

    abstract class TimeSpecification
    {        
        protected TimeSpecification() {}        
        public abstract bool IsLessThan(TimeSpecification ts);
    }

    class TimeDaySpecification : TimeSpecification
    {
        public int Day { get; private set; }
        public TimeDaySpecification(string sDay)
        {
            Day = Int32.Parse(sDay);
        }

        public override bool IsLessThan(TimeSpecification ts)
        {
            TimeDaySpecification td = ts as TimeDaySpecification;
            // Assumes ts is also a day specification. Any other type gives a null reference.
            return Day < td.Day;
        }
    }

    class TimeTokenizer
    {
        // ********************
        //  Tokenizer-class
        //      Gets a list on numbered days
        // ********************
        private const char EOF = '\0';
        private int pos = 0;
        private int savePos = 0;

        public List<TimeToken> TokenizedData { get; private set; }

        private char[] symbolChars = { '-', ',' };
        /// <summary>
        /// Tokenizes eagerly. The list always ends with exactly one EOF token, which the parser
        /// relies on.
        /// </summary>
        public TimeTokenizer(string data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            Data = data;

            Reset();

            TokenizedData = new List<TimeToken>();
            TimeToken last;
            do
            {
                last = Next();
                TokenizedData.Add(last);
            } while (last.Kind != TimeTokenKind.EOF);

        }
        private string Data { get; set; }
        private void Reset()
        {
            pos = 0;
            savePos = 0;
        }

        char LA(int count)
        {
            // Past the end it returns the '\0' sentinel, so an embedded '\0' in the data also ends
            // tokenizing.
            if (pos + count >= Data.Length)
                return EOF;
            return Data[pos + count];
        }

        char Consume()
        {
            char ret = Data[pos];
            pos++;
            return ret;
        }

        TimeToken CreateToken(TimeTokenKind kind, string value)
        {
            return new TimeToken(kind, value);
        }

        TimeToken CreateToken(TimeTokenKind kind)
        {
            string tokenValue = Data.Substring(savePos, pos - savePos);
            return new TimeToken(kind, tokenValue);
        }

        void StartRead()
        {
            savePos = pos;
        }

        bool IsSymbol(char c)
        {
            for (int i = 0; i < symbolChars.Length; i++)
            {
                if (symbolChars[i] == c)
                    return true;
            }
            return false;
        }

        private TimeToken Next()
        {
            char lookAhead;
            while (true)
            {
                lookAhead = LA(0);
                switch (lookAhead)
                {
                    case '0': case '1': case '2': case '3': case '4': case '5': case '6': case '7': case '8': case '9':
                        return ReadTimeUnit();

                    case EOF:
                        return CreateToken(TimeTokenKind.EOF, string.Empty);

                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        Consume();
                        break;

                    default:
                        if (IsSymbol(lookAhead))
                        {
                            StartRead();
                            Consume();
                            return CreateToken(TimeTokenKind.Symbol);
                        }
                        else
                        {
                            StartRead();
                            Consume();
                            // An unrecognised character becomes a single Unknown token, which the
                            // parser rejects.
                            return CreateToken(TimeTokenKind.Unknown);
                        }
                }
            }
        }

        #region Read
        /// <summary>
        /// Reads a maximal digit run, so "123" is one token and is later rejected as out of range.
        /// </summary>
        private TimeToken ReadTimeUnit()
        {
            StartRead();
            Consume();
            while (true)
            {
                char lookAhead = LA(0);
                // Char.IsDigit also accepts non-ASCII digits once the first ASCII digit has been
                // read.
                if (!Char.IsDigit(lookAhead))
                    break;
                Consume();
            }
            return CreateToken(TimeTokenKind.TimeUnit);

        }
        #endregion


    }

    class TimeToken
    {
        string value;
        TimeTokenKind kind;

        public TimeToken(TimeTokenKind kind, string value)
        {
            this.kind = kind;
            this.value = value;
        }

        public TimeTokenKind Kind { get { return kind; } }
        public string Value { get { return value; } }
    }
}
