/*
 * Shared static helpers and settings for the report GUI. It holds common brushes, opacity levels,
 * tool-window show and hide callbacks, and the enums the windows use. It also has byte-by-byte
 * character tests for input fields, builders for tooltip and label text from filters, time units,
 * media and perspectives, and helpers to enable controls, scroll a list box and ask yes/no
 * questions. SetContentState and GetContentState share RequiredColor as a marker, so a control's
 * state is written and later read back only through its Background brush.
 */
using BriraTor.CGCommon;
using BriraTor.ReportLib;
using BriraTor.ReportGui.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Globalization;
using System.Windows.Threading;

namespace BriraTor.ReportGui
{
    public static class GuiTools
    {
        public static Brush  DisabledColor = Brushes.DarkGray;
        /// <summary>
        /// Background that marks a field as needing input. GetContentState recognises the Missing
        /// state by comparing Background against this brush object, so reassigning it after
        /// controls are marked changes how those controls are read.
        /// </summary>
        public static Brush  RequiredColor = System.Windows.Media.Brushes.Khaki;

        public static string newline = System.Environment.NewLine;

        /// <summary>
        /// Full and dimmed opacity pairs, kept as shared values for windows and dialogs.
        /// </summary>
        public static double WindowOpacityOn = 1.0; 
        public static double WindowOpacityOff = 0.7;
        
        public static double DialogOpacityOn = 1.0; 
        public static double DialogOpacityOff = 0.7;

        /// <summary>
        /// The no-op defaults let any caller invoke these callbacks before other code assigns the
        /// real show and hide actions.
        /// </summary>
        public static ShowOrHideToolWindowFunction ShowToolWindow1 = (() => { });
        public static ShowOrHideToolWindowFunction HideToolWindow1 = (() => { });
        public static ShowOrHideToolWindowFunction ShowToolWindow2 = (() => { });
        public static ShowOrHideToolWindowFunction HideToolWindow2 = (() => { });

        public enum Operation { None, Show, Schedule, Modify };
        public enum ReportType { report, standardReport, tailoredPersonalReport, tailoredGlobalReport, statCollection }
        public enum TimePeriodType { now, previous, absolute }
        public enum ContentState { Missing,  Error,  Complete };

        public enum ReportShortCut {standard, favorites, latest};

        /// <summary>
        /// Tests one byte for the characters allowed in names: ASCII letters and digits, space,
        /// underscore, minus, and bytes 161 to 255. For example 95 ('_') and 200 pass, while 46
        /// ('.') and 160 fail.
        /// </summary>
        public static bool IsGuiChar(byte b)
        {            
           switch(b) {    
           case 95: // inderscore
           case 32: // space
           case 45: // Minus
                      return true;
           }

           if ((48 <= b && b <= 57)  // numbers
              || (65 <= b && b <= 90)  // upper case     
              || (97 <= b && b <= 122)  // lower case                          
              || (161 <= b && b <= 255) // latin-1 letters
             )
               return true;
           else
               return false;

        }

        /// <summary>
        /// Uses the same ranges as IsGuiChar plus the listed operators and punctuation, so '#',
        /// '(', '*', '/' and '%' pass while '.' (46) and '=' (61) do not.
        /// </summary>
        public static bool IsFormulaChar(byte b)
        {           
           switch(b) {    
           case 35: // hashmark #
           case 38: // ampersand 
           case 40: // (parenthesis
           case 41: // )parenthesis
           case 42: // *
           case 43: // +
           case 44: // comma
           case 45: // minus
           case 47: // slash 
           case 95: // underscore
           case 32: // space
           case 37: // procent %
                      return true;
           }

           if ((48 <= b && b <= 57)   // numbers
              || (65 <= b && b <= 90)  // upper case     
              || (97 <= b && b <= 122) // lower case              
              || (161 <= b && b <= 255)) // latin-1 letters
               return true;
           else
               return false;
           
        }
        
        /// <summary>
        /// Allows every byte except the double quote and the backslash.
        /// </summary>
        public static bool IsCommentChar(byte b)
        {
             switch(b) {   
           case 34: // quation mark     
           case 92: // backslash 
                      return false;
           }
            return true;            
        }

        /// <summary>
        /// Digits only; a minus sign (45) is rejected, so a leading sign does not pass this test.
        /// </summary>
        public static bool IsIntegerChar(byte b)
        {
            if((48 <= b) &&(b<=57))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Accepts digits and '.', one byte at a time, so it cannot tell "1.2" from "1..2".
        /// </summary>
        public static bool IsFloatChar(byte b)
        {
            if ((48 <= b && b <= 57)	// numbers
	            || b == 46)	    // dot
	            return true;
            else
	            return false;
        }

        /// <summary>
        /// Doubles every underscore, and ContentUnquoteUnderscore turns each pair back into one:
        /// "a_b" becomes "a__b" and then "a_b" again.
        /// </summary>
        public static string ContentQuoteUnderscore(string s)
        {
            return s.Replace("_", "__");
        }

        public static string ContentUnquoteUnderscore(string s)
        {                        
            return s.Replace("__", "_");
        }

        /// <summary>
        /// Throws on a null list box or one that is not yet initialized, does nothing when it has
        /// no items, and otherwise scrolls the last item into view.
        /// </summary>
        public static void ScrollToListBoxBottom(this ListBox listbox)
        {
            if (listbox == null)
            {
                throw new ArgumentNullException("listbox", "Argument listbox cannot be null");
            }

            if (!listbox.IsInitialized)
            {
                throw new System.InvalidOperationException("ListBox is in an invalid state: IsInitialized == false");
            }
            if (listbox.Items.Count == 0)
            {
                return;
            }

            listbox.ScrollIntoView(listbox.Items[listbox.Items.Count - 1]);
        }
        // ********************************************
        // *********    Misc     **************
        // ********************************************    

        public static string StringListToString(List<string> strList, string delimiter)        
        {
            // For ["a", "b"] and ", " this gives "a, b"; an empty list gives "", because the cut
            // length cannot drop below zero.
            System.Text.StringBuilder sb = new StringBuilder(); 
            foreach (string s in strList)
                sb.Append(s).Append(delimiter);
            // Only the one delimiter after the last item is cut off; the items keep their own
            // trailing characters.
            return sb.ToString(0, Math.Max(0, sb.Length - delimiter.Length));
        }

        /// <summary>
        /// Builds bracketed text for an interval term. With Include set, bounds 10 and 20 give
        /// "[T&gt;=10] and [T&lt;=20]" (inside the interval); without it they give "[T&lt;10] or
        /// [T&gt;20]" (outside). An empty bound is left out, and with both bounds empty the result
        /// is "".
        /// </summary>
        public static string FilterIntervalTermToString(FilterIntervalTerm term)
        {
            string firstOperator = "<";
            string secondOperator = ">";
            string seperator = "or";
            if (term.Include)
            {
                firstOperator = ">=";
                secondOperator = "<=";
                seperator = "and";
            }

            string sConcatenation = "";
            if (term.LowerValue != "")
            {                
                sConcatenation += "[T" + firstOperator + term.LowerValue + "]";
            }
            if (term.UpperValue != "")
            {
                if (sConcatenation != "")
                     sConcatenation += " " + seperator + " ";
                sConcatenation += "[T" + secondOperator + term.UpperValue + "]";
            }

            return sConcatenation;
        }

        /// <summary>
        /// Builds the tooltip in this order: name with a personal or global label, a created-by
        /// line with both times, the description if present, then one block per term with its name
        /// and values indented four spaces.
        /// </summary>
        public static string FilterToTooltipString(NamedFilter filter)
        {
            StringBuilder sb = new StringBuilder();
            // Any filter type other than personal is labelled global.
            string ft = ReportLanguage.FILTER_PERSONAL_TEXT;
            if (filter.FilterType != NamedFilterType.personal)
                ft = ReportLanguage.FILTER_GLOBAL_TEXT;

            sb.Append(filter.GuiName + " (" + ft + ")" + newline);
            sb.Append(string.Format(ReportLanguage.FILTER_CREATED_BY_FMT, CGDateTime.DateTimeToGuiDateTime(filter.CreateTime), filter.CreatorAgentName, CGDateTime.DateTimeToGuiDateTime(filter.LastChangedTime)) + newline + newline);
            if (filter.InfoText != "")
                sb.Append(ReportLanguage.DESCRIPTION_TEXT + newline + "    " + filter.InfoText.Trim() + newline + newline);


            // Print filter terms
            StringBuilder sbFilterTerms = new StringBuilder();
            // Values terms list their values joined by ", ", and interval terms use
            // FilterIntervalTermToString. Any other term type, or a value that is empty after
            // trimming, shows FILTER_TERM_NO_VALUE_HINT instead.
            foreach (FilterTerm ft_term in filter.FilterTerms)
            {
                sbFilterTerms.Append(ft_term.Term.GuiName + ":" + newline + "    ");
                string strValue = "";
                if (ft_term is FilterValuesTerm)
                {
                    FilterValuesTerm fvterm = (FilterValuesTerm)ft_term;
                    strValue = StringListToString(fvterm.FilterValues, ", ");
                } else if (ft_term is FilterIntervalTerm)
                {
                    FilterIntervalTerm fiterm = (FilterIntervalTerm)ft_term;
                    strValue = FilterIntervalTermToString(fiterm);                    
                }
                strValue = strValue.Trim();
                if (strValue == "")
                    strValue = ReportLanguage.FILTER_TERM_NO_VALUE_HINT;
                sbFilterTerms.Append(strValue + newline + newline);
            }
            // Trimming drops the blank lines after the last term; the final Trim also removes
            // trailing line breaks when there are no terms.
            sb.Append(sbFilterTerms.ToString().Trim());

            return sb.ToString().Trim(); 
        }

        /// <summary>
        /// Only the cached Day, Week and Month units get a hint; any other unit gives "".
        /// </summary>
        public static string MakeTimePeriodTooltip(TimeUnit tu)
        {
            string sHint = "";
            if (tu == DatabaseCache.TimeUnits.Day)
            {
                int nMaxReportDays = 0;
                try
                {
                    // Any exception while reading the parameter leaves the count at 0, and the day
                    // hint is still shown, with 0 as the maximum.
                    nMaxReportDays = DbPort.DbCache.GlobalParams.AsInt("reportMaxDaysAllowed");
                }
                catch
                {
                    nMaxReportDays = 0;
                }
                sHint = string.Format(ReportLanguage.TIME_PERIOD_DAY_HINT, nMaxReportDays.ToString());
            }
            else if (tu == DatabaseCache.TimeUnits.Week)
            {
                sHint = ReportLanguage.TIME_PERIOD_WEEK_HINT;
            }
            else if (tu == DatabaseCache.TimeUnits.Month)
            {
                sHint = ReportLanguage.TIME_PERIOD_MONTH_HINT;
            }
            else
                sHint = "";

            return sHint;
        }

        public static bool ShowYesNoDialog(string message)
        {
            return ShowYesNoDialog(message, ReportLanguage.CONFIRM_ACTION_TEXT);
        }

        /// <summary>
        /// Blocks until the user answers and returns true only when the result is Yes.
        /// </summary>
        public static bool ShowYesNoDialog(string message, string caption)
        {
            if (MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Measures the text laid out left to right in the current culture with no width limit; the
        /// black brush is required by the FormattedText constructor but does not change the size.
        /// </summary>
        public static Size MeasureTextSizeInPixels(
        string text,
        System.Windows.Media.FontFamily fontFamily,
        System.Windows.FontStyle fontStyle,
        System.Windows.FontWeight fontWeight,
        System.Windows.FontStretch fontStretch,
        double fontSize
        )
        {
            FormattedText formattedText = new FormattedText(
              text,
              CultureInfo.CurrentCulture,
              System.Windows.FlowDirection.LeftToRight,
              new Typeface(fontFamily, fontStyle, fontWeight, fontStretch),
              fontSize,
              System.Windows.Media.Brushes.Black
            );

            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// The overloads for one to four elements set IsEnabled on each element in argument order;
        /// DisableControl mirrors them.
        /// </summary>
        public static void EnableControl(System.Windows.UIElement obj)
        {
            obj.IsEnabled = true;
        }
        public static void EnableControl(System.Windows.UIElement obj1, System.Windows.UIElement obj2)
        {
            EnableControl(obj1);
            EnableControl(obj2);
        }
        public static void EnableControl(System.Windows.UIElement obj1, System.Windows.UIElement obj2, System.Windows.UIElement obj3)
        {
            EnableControl(obj1);
            EnableControl(obj2);
            EnableControl(obj3);
        }
        public static void EnableControl(System.Windows.UIElement obj1, System.Windows.UIElement obj2, System.Windows.UIElement obj3, System.Windows.UIElement obj4)
        {
            EnableControl(obj1);
            EnableControl(obj2);
            EnableControl(obj3);
            EnableControl(obj4);
        }

        public static void DisableControl(System.Windows.UIElement obj)
        {
            obj.IsEnabled = false;
        }
        public static void DisableControl(System.Windows.UIElement obj1, System.Windows.UIElement obj2)
        {
            DisableControl(obj1);
            DisableControl(obj2);
        }
        public static void DisableControl(System.Windows.UIElement obj1, System.Windows.UIElement obj2, System.Windows.UIElement obj3)
        {
            DisableControl(obj1);
            DisableControl(obj2);
            DisableControl(obj3);
        }
        public static void DisableControl(System.Windows.UIElement obj1, System.Windows.UIElement obj2, System.Windows.UIElement obj3, System.Windows.UIElement obj4)
        {
            DisableControl(obj1);
            DisableControl(obj2);
            DisableControl(obj3);
            DisableControl(obj4);
        }

        /// <summary>
        /// Reads back what SetContentState wrote. A Control or Panel whose Background is the
        /// RequiredColor object counts as Missing and any other background as Complete, so a field
        /// set to Error also reads as Missing. Any other object type throws ArgumentException.
        /// </summary>
        public static ContentState GetContentState(object obj)
        {
            if (obj is Control)
            {
                Control c = obj as Control;                             
                if (c.Background == RequiredColor)
                    return ContentState.Missing;
                else
                    return ContentState.Complete;
            } 
            else if (obj is System.Windows.Controls.Panel)
            {
                System.Windows.Controls.Panel p = obj as System.Windows.Controls.Panel;
                if (p.Background == RequiredColor)
                    return ContentState.Missing;
                else
                    return ContentState.Complete;
            }
            else
                throw new ArgumentException();
        }

        /// <summary>
        /// Missing and Error paint the same RequiredColor. Complete binds Background to the system
        /// window brush as a resource reference, so it follows theme changes instead of holding a
        /// fixed color.
        /// </summary>
        public static void SetContentState(object obj, ContentState contentState)
        {
            if (obj is Control)
            {
                Control c = obj as Control;
                switch (contentState)
                {
                    case ContentState.Missing:
                        c.Background = RequiredColor;
                        break;
                    case ContentState.Error:
                        c.Background = RequiredColor;
                        break;
                    case ContentState.Complete:
                        c.SetResourceReference(Control.BackgroundProperty, SystemColors.WindowBrushKey);
                        break;
                }
            }
            else if (obj is System.Windows.Controls.Panel)
            {
                System.Windows.Controls.Panel p = obj as System.Windows.Controls.Panel;
                switch (contentState)
                {
                    case ContentState.Missing:
                        p.Background = RequiredColor;
                        break;
                    case ContentState.Error:
                        p.Background = RequiredColor;
                        break;
                    case ContentState.Complete:
                        p.SetResourceReference(System.Windows.Controls.Panel.BackgroundProperty, SystemColors.WindowBrushKey);
                        break;
                }
            }
            else 
                throw new ArgumentException();
        }

        public static string TranslateTimeUnit(BriraTor.ReportLib.TimeUnit source)
        {
            return source.GuiName;
        }

        public static string TranslateTimePeriod(TimePeriodType pt, BriraTor.ReportLib.TimeUnit tu)
        {
            // For any other unit the result is the period-type text, a space and the unit's GUI
            // name in lower case; a TimePeriodType outside the enum throws.
            if(tu == BriraTor.ReportLib.DatabaseCache.TimeUnits.Current)
            return ""; // We do not permit selection of any type when using "Current" TimeUnit.
            string sType = TranslateTimeUnit(tu).ToLower();
            switch (pt)
            {
                case TimePeriodType.absolute:
                    return ReportLanguage.TIMEPERIOD_TYPE_ABSOLUTE_TEXT + " " + sType;
                case TimePeriodType.now:
                    return ReportLanguage.TIMEPERIOD_TYPE_CURRENT_TEXT + " " + sType;
                case TimePeriodType.previous:
                    return ReportLanguage.TIMEPERIOD_TYPE_PREVIOUS_TEXT + " " + sType;
                default:
                    throw new ArgumentOutOfRangeException("Invalid value for TimePeriodType");
            }            
        }

        /// <summary>
        /// Chat and email return their label whatever the direction, while calls need incoming,
        /// outgoing or campaign. Any other pairing is logged and returns the text "ERROR" rather
        /// than throwing.
        /// </summary>
        public static string TranslateMediaDirection(Media media, Direction dir)
        {
            if (media == Media.chat)
                return ReportLanguage.MEDIA_DIRECTION_CHAT_INC;
            if (media == Media.email)
                return ReportLanguage.MEDIA_DIRECTION_EMAIL_INC;
            else if (media == Media.call && dir == Direction.incoming)
                return ReportLanguage.MEDIA_DIRECTION_CALL_INC;
            else if (media == Media.call && dir == Direction.outgoing)
                return ReportLanguage.MEDIA_DIRECTION_CALL_OUT;
            else if (media == Media.call && dir == Direction.campaign)
                return ReportLanguage.MEDIA_DIRECTION_CALL_CAMP;

            LogHandler.LogError("GuiTools", "TranslateMediaDirection",
                    "Unexpected media or direction", media, dir);
            return "ERROR";
        }

        /// <summary>
        /// An unknown perspective is logged and returns "ERROR" instead of throwing, unlike
        /// TranslateTimePeriod.
        /// </summary>
        public static string TranslateStatPerspective(StatisticsPerspective sp)
        {
            switch (sp)
            {
                case StatisticsPerspective.agent:
                    return ReportLanguage.PERSPECTIVE_AGENT_TEXT;
                case StatisticsPerspective.campaign:
                    return ReportLanguage.PERSPECTIVE_CAMPAIGN_TEXT;
                case StatisticsPerspective.outcome:
                    return ReportLanguage.PERSPECTIVE_OUTCOME_TEXT;
                case StatisticsPerspective.queue:
                    return ReportLanguage.PERSPECTIVE_QUEUE_TEXT;
                case StatisticsPerspective.system:
                    return ReportLanguage.PERSPECTIVE_SYSTEM_TEXT;
                case StatisticsPerspective.task:
                    return ReportLanguage.PERSPECTIVE_TASK_TEXT;
                default:
                    LogHandler.LogError("GuiTools", "TranslateStatPerspective",
                        "Unexpected StatisticsPerspective!", sp);
                    return "ERROR";
            }
        }
    }
}
