/*
 * Reports report engine errors through ReportLib's ReportException, adding numeric codes for mail
 * sending, a day-range limit and report server job failures. Each of the three constructors passes
 * the module, the method and an optional code or message straight to the base.
 */
using System.Windows;
using System.Windows.Controls;

using BriraTor.ReportLib;

using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace BriraTor.ReportEngine
{
  public class ReportEngineException : BriraTor.ReportLib.ReportException {

    /// <summary>
    /// The codes run consecutively from 24013 to 24021. A new code should take a value outside this
    /// range so it does not collide with an existing one.
    /// </summary>
    public const int ERROR_NUM_SendMailSysParamsUndefined = 24013;
    public const int ERROR_NUM_SendMailIncorrectRecipients = 24014;
    public const int ERROR_NUM_SendMailFailed = 24015;
    public const int ERROR_NUM_SendMailToAllFailed = 24016;
    public const int ERROR_NUM_SendMailOtherError = 24017;
    public const int ERROR_NUM_ExceedsMaxDaysAllowed = 24018;
    public const int ERROR_NUM_SendMailFileTooLarge = 24019;
    public const int ERROR_NUM_ReportServerJobPrematureEnd = 24020;
    public const int ERROR_NUM_ReportServerReportApplicationNotFound = 24021;

    public ReportEngineException(string module, string method, int code, string msg)
      : base(module, method, code, msg) {}
    public ReportEngineException(string module, string method, string msg)
     : base(module, method, msg) {}
    public ReportEngineException(string module, string method, int code) 
      : base(module,method,code) {}
  }
}
