/*
 * Runs one scheduled report job from the command-line values and delivers the result as a file or
 * as an email. RunJob first connects and logs in, using the connection named on the command line
 * or else the default connection. It then looks up the job in DbCache and decides between file and
 * email export. A column layout is rendered through a CrystalWindow and any other layout through
 * ReportExcel, both into Folder\name_jobId.extension. For email, it builds a message with the file
 * attached through MailJob.CreateAttachment, sends it over SMTP, and deletes the file. Email
 * failures are logged and turned into ReportEngineException codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using BriraTor.CGCommon;
using BriraTor.Registry;
using BriraTor.ReportEngine;
using BriraTor.ReportLib;
using static BriraTor.ReportLib.DbPort;

public static class JobExecution
{
    public static void RunJob()
    {
        // Declared outside the try so the finally block can close it. It stays null on the Excel
        // path, and also when the job fails before the Crystal branch is reached.
        CrystalWindow reportCrystalWindow = null;
        try
        {
            int iJobId = ReportCommandLine.JobId;
            string strFolder = ReportCommandLine.Folder;
            string strUserName = ReportCommandLine.UserName;
            string strPassword = ReportCommandLine.Password;
            // Taken from the current user before login and passed to Login as the session
            // language.
            string language = ReportUser.CurrentUser.LangName; // as resolved by App_Startup (-lang or UI culture)

            //Login, including error handling                
            try
            {
                ReportUser reportUser = ReportUser.CurrentUser;
                Connection conn;
                if (!string.IsNullOrWhiteSpace(ReportCommandLine.ConnectionAddress))
                {
                    // The name match is exact and case-sensitive. A name that matches nothing
                    // falls back to the default connection without any log entry.
                    conn = CGRegistry.Connections.AllConnections.Find(c => c.Name == ReportCommandLine.ConnectionAddress);
                    if (conn == null)
                    {
                        conn = CGRegistry.Connections.DefaultConnection;
                    }
                }
                else
                {
                    conn = CGRegistry.Connections.DefaultConnection;
                }
                // The server connection has to exist before Login is called on the same
                // ReportUser.
                reportUser.ConnectSrv(conn, "reportSrv", "BriraTor Report (scheduled)");
                reportUser.Login(strUserName, strPassword, language);  
            }
            catch (LoginException loginE)
            {
                // Both login handlers log and rethrow, so a failed login ends RunJob before the
                // job lookup runs.
                LogHandler.Log("JobExecution", "RunJob", "Login error [message, exception]", LogLevel.Error, new List<object>() { loginE.Message, loginE });
                throw;
            }
            catch (Exception e)
            {
                LogHandler.Log("JobExecution", "RunJob", "Unexpected login error [message, exception]", LogLevel.Error, new List<object>() { e.Message, e });
                throw;
            }            
            
            try
            {
                //Preparations: get job, export type, email parameters etc 
                ReportJob job = DbCache.AllJobs.Find(j => j.Id == iJobId);
                // An unknown job id stops the run before any report is generated or any file is
                // written.
                if (job == null)
                {
                    throw new ReportException("JobExecution", "RunJob", "Unknown job id"); 
                }
                
                // Used as the output name unless file export supplies a non-blank FileName. Email
                // export always keeps the report's GuiName.
                string fileName = job.Report.GuiName;

                ReportExportType exportType;
                string emailTo, emailBodyText;
                // Any export parameters that are not FileExportParameters take the email path.
                if (job.ExportParameters is FileExportParameters)
                {
                    exportType = ReportExportType.file;
                    FileExportParameters fileExportParameters = job.ExportParameters as FileExportParameters;
                    if (!string.IsNullOrWhiteSpace(fileExportParameters.FileName)) fileName = fileExportParameters.FileName;
                    emailTo = "";
                    emailBodyText = "";
                }
                else
                {
                    // The sender and SMTP server settings are checked before the report is
                    // generated, so a misconfigured system fails without rendering anything.
                    if ((string.IsNullOrWhiteSpace(DbCache.GlobalParams["reportEmailFromAddress"])) ||
                        (string.IsNullOrWhiteSpace(DbCache.GlobalParams["reportEmailSMTPServer"])))
                    {
                        throw new ReportEngineException("JobExecution", "RunJob", ReportEngineException.ERROR_NUM_SendMailSysParamsUndefined);
                    }
                    exportType = ReportExportType.email;
                    EmailExportParameters emailExportParameters = job.ExportParameters as EmailExportParameters;
                    emailTo = emailExportParameters.EmailToList;
                    emailBodyText = emailExportParameters.EmailBodyText;
                    // A blank recipient list fails here, also before generation.
                    if (string.IsNullOrWhiteSpace(emailTo))
                    {
                        throw new ReportEngineException("JobExecution", "RunJob", ReportEngineException.ERROR_NUM_SendMailIncorrectRecipients);
                    }
                }
                fileName = fileName.Replace("/", ""); //crystal report's custom style name has '/' in the style name
                
                
                //Generate the report               
                string fullFileName;
                if (job.Report.GetLayoutType() == LayoutType.columns)
                {
                    //Generate the CR report
                    reportCrystalWindow = new CrystalWindow();
                    reportCrystalWindow.Report = job.Report;
                    reportCrystalWindow.ReportParameters.FilterSettings = job.Filter;
                    reportCrystalWindow.ReportParameters.TimeUnit = job.TimeUnit;
                    reportCrystalWindow.ReportParameters.TimePeriod = job.TimePeriod;
                    reportCrystalWindow.ReportParameters.Comment = job.Comment;
                    reportCrystalWindow.ReportFormat = job.ExportParameters.Format;
                    reportCrystalWindow.ReportExportDir = strFolder + @"\";
                    // The job id suffix keeps jobs on the same report apart. Example: name
                    // "Sales", job 12, extension "pdf" gives "Sales_12.pdf" in Folder.
                    reportCrystalWindow.ReportExportFile = fileName + "_" + job.Id + "." + job.ExportParameters.FormatExtension;
                    // The path is computed here so the email step can find the exported file
                    // afterwards.
                    fullFileName = reportCrystalWindow.ReportExportDir + reportCrystalWindow.ReportExportFile;
                    try
                    {
                        reportCrystalWindow.ExportReport();
                    }
                    catch (ReportEngineException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                else
                {
                    //Generate the XL report
                    ReportParameters reportParameters = new ReportParameters();
                    reportParameters.FilterSettings = job.Filter;
                    reportParameters.TimeUnit = job.TimeUnit;
                    reportParameters.TimePeriod = job.TimePeriod;
                    reportParameters.Comment = job.Comment;

                    StandardReport report = job.Report as StandardReport;
                    // Uses the same Folder\name_id.extension scheme as the Crystal branch, so the
                    // email step treats both outputs alike.
                    fullFileName = strFolder + @"\" + fileName + "_" + job.Id + "." + job.ExportParameters.FormatExtension;
                    try
                    {
                        ReportExcel.CreateExcelReport(report, reportParameters, fullFileName);
                    }
                    catch (ReportExcelException)
                    {
                        throw;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                
                // For file export the generated file stays in Folder. Nothing is sent or deleted.
                if (exportType == ReportExportType.file)
                {
                    // Application shutdown is requested here only for graph layouts; other layouts
                    // return without calling Shutdown.
                    if (job.Report.GetLayoutType() == LayoutType.graph)
                    {
                        LogHandler.Log("JobExecution", "RunJob", "Job execution finished. Shutting down", LogLevel.Debug, new List<object>() { "" });
                        Application.Current.Shutdown();
                    }
                }
                else
                {                    
                    MailMessage mail = new MailMessage();
                    // The sender address was checked above to be non-blank. A malformed address
                    // throws here and reaches the outer catch as an unexpected error.
                    mail.From = new MailAddress(DbCache.GlobalParams["reportEmailFromAddress"]);
                    // Addresses are separated by ';'. Empty entries, such as from a trailing or a
                    // doubled ';', are skipped; any other address that To.Add refuses fails the
                    // whole job with 24014.
                    String[] addresses = emailTo.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (String address in addresses)
                    {
                        try
                        {
                            mail.To.Add(address);
                        }
                        catch (Exception addE)
                        {
                            LogHandler.Log("JobExecution", "RunJob", "Send mail error [message, exception]", LogLevel.Error, new List<object>() { addE.Message, addE });
                            throw new ReportEngineException("JobExecution", "RunJob", ReportEngineException.ERROR_NUM_SendMailIncorrectRecipients);
                        }
                    }

                    // The subject and the first body line are the same text. The additional info
                    // is appended to the body at the end.
                    string sMailSubject = "Report generated by BriraTor Report: " + job.GuiName;
                    string sMailBody = "Report generated by BriraTor Report: " + job.GuiName;
                    string sMailBodyAdditionalInfo = "User: " + job.CreatorAgentName + Environment.NewLine + "Unit: " + job.TimeUnit.ToString() + Environment.NewLine + "Name: " + job.Report.GuiName + Environment.NewLine;
                    // The Interval line is added only when the job's time unit is not Current,
                    // with the period converted to absolute times.
                    if (job.TimeUnit != DatabaseCache.TimeUnits.Current)
                    {
                        sMailBodyAdditionalInfo += "Interval: " + job.TimePeriod.ToAbsoluteTimePeriod();
                    }
                    // Custom body text goes first, separated from the standard line by a blank
                    // line.
                    if (emailBodyText != "")
                    {
                        sMailBody = emailBodyText + Environment.NewLine + Environment.NewLine + sMailBody;
                    }

                    if (File.Exists(fullFileName))
                    {
                        // Only the attachment's display name is cut to 72 characters; the file on
                        // disk keeps its full name. Example: an 80-character name becomes its
                        // first 72 characters plus ".pdf". The display name carries no "_jobId"
                        // suffix.
                        if (fileName.Length > 72)
                        {
                            fileName = fileName.Substring(0, 72);
                        }
                        Attachment attachment = MailJob.CreateAttachment(fullFileName, fileName + "." + job.ExportParameters.FormatExtension);
                        mail.Attachments.Add(attachment);
                    }
                    else
                    {
                        // A missing export file fails the job with the generic send error instead
                        // of sending a mail without its report.
                        throw new ReportEngineException("JobExecution", "RunJob", ReportEngineException.ERROR_NUM_SendMailOtherError, "File to send is missing!");
                    }
                    mail.Subject = sMailSubject;                    
                    mail.Body = sMailBody + Environment.NewLine + sMailBodyAdditionalInfo;
                    // The server comes from the global parameters and the port is fixed at 25.
                    SmtpClient client = new SmtpClient(DbCache.GlobalParams["reportEmailSMTPServer"]);
                    client.Port = 25;

                    //Send Email, including error handling
                    try
                    {
                        client.Timeout = 180000; //3 minutes
                        client.Send(mail);
                    }
                    catch (SmtpFailedRecipientsException mailFRException)
                    {
                        LogHandler.Log("JobExecution", "RunJob", "Send mail error [message, exception]", LogLevel.Error, new List<object>() { mailFRException.Message, mailFRException });
                        throw new ReportEngineException("JobExecution", "RunJob", ReportEngineException.ERROR_NUM_SendMailToAllFailed);
                    }
                    catch (SmtpException mailException)
                    {
                        LogHandler.Log("JobExecution", "RunJob", "Send mail error [message, exception]", LogLevel.Error, new List<object>() { mailException.Message, mailException });
                        // A storage-allocation refusal is reported as a file that is too large;
                        // every other SMTP status maps to the general send failure.
                        if (mailException.StatusCode == SmtpStatusCode.ExceededStorageAllocation)
                        {
                            throw new ReportEngineException("JobExecution", "RunJob", ReportEngineException.ERROR_NUM_SendMailFileTooLarge);
                        }
                        else
                        {
                            throw new ReportEngineException("JobExecution", "RunJob", ReportEngineException.ERROR_NUM_SendMailFailed);
                        }
                    }
                    catch (Exception e)
                    {
                        LogHandler.Log("JobExecution", "RunJob", "Send mail error [message, exception]", LogLevel.Error, new List<object>() { e.Message, e });
                        throw new ReportEngineException("JobExecution", "RunJob", ReportEngineException.ERROR_NUM_SendMailOtherError);
                    }
                    finally
                    {
                        // Releases the attachment's file stream, whether or not the send worked.
                        mail.Dispose();
                    }
                    // Reached only after a successful send, because every failure above throws.
                    // After a failed send the file stays in Folder.
                    File.Delete(fullFileName);
                    if (job.Report.GetLayoutType() == LayoutType.graph)
                    {
                        LogHandler.Log("JobExecution", "RunJob", "Job execution finished. Shutting down", LogLevel.Debug, new List<object>() { "" });
                        Application.Current.Shutdown();
                    }                    
                }
            }
            catch (ReportEngineException)
            {
                throw;
            }
            catch (Exception unknownE)
            {                
                LogHandler.Log("JobExecution", "RunJob", "Unexpected error [message, exception]", LogLevel.Error, new List<object>() { unknownE.Message, unknownE });
                throw;
            }
        }
        finally
        {
            // Runs on success and on failure alike. Errors from Close are swallowed so they cannot
            // replace the exception already propagating.
            if (reportCrystalWindow != null)
            {
                try
                {
                    LogHandler.Log("JobExecution", "RunJob", "Job execution finished. Shutting down", LogLevel.Debug, new List<object>() { "" });
                    reportCrystalWindow.Close();
                }
                catch
                {
                    //Ignore errors
                }
            }
        }
    }
    
    public class MailJob
    {
        /// <summary>
        /// Builds the attachment from the file on disk and replaces its name with UTF-8 Base64
        /// encoded words split into short pieces.
        /// </summary>
        public static Attachment CreateAttachment(string attachmentFile, string displayName)
        {
            // These are the opening and closing markers of a MIME encoded word, as in
            // "=?UTF-8?B?...?=".
            const string encodingToken = "=?UTF-8?B?";
            const string softBreak = "?=";

            Attachment att = new Attachment(attachmentFile);
            att.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
            att.NameEncoding = System.Text.Encoding.GetEncoding("UTF-8");
            // The display name is turned into UTF-8 bytes, then Base64, then split so that each
            // encoded word is at most 30 characters long.
            att.Name = SplitEncodedAttachmentName(encodingToken, softBreak, 30,
                Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(displayName)));
            return att;
        }
        
        private static string SplitEncodedAttachmentName(string encodingtoken, string softbreak, int maxChunkLength, string encoded)
        {
            // This gives 30 - 10 - 2*2 = 16 Base64 characters per piece. Sixteen is a multiple of
            // four, so each piece decodes on its own.
            int length = maxChunkLength - encodingtoken.Length - softbreak.Length * 2;
            // Example: a 20-byte name becomes 28 Base64 characters, which splits into pieces of 16
            // and 12 and yields two encoded words.
            IEnumerable<string> splitted = SplitByLength(encoded, length);
            string result = encodingtoken; // this token is for the first in the chain, because it is breaked over multiple strings and it does not start with the NameEncoding
            foreach (string chunk in splitted)
            {
                // Each piece is closed with "?=" and followed by the opening token for the next
                // piece.
                result += chunk + softbreak + encodingtoken;
            }
            // An empty encoded string yields no pieces, so removing the lone token leaves an empty
            // name.
            result = result.Remove(result.Length - encodingtoken.Length, encodingtoken.Length); //last one is a trailing, unnecessary ending token
            return result;
        }
        
        /// <summary>
        /// Yields pieces lazily, in order. An empty input yields nothing. The length must be
        /// positive, because with zero the loop never shortens the string.
        /// </summary>
        private static IEnumerable<string> SplitByLength(string stringToSplit, int length)
        {
            while (stringToSplit.Length > length)
            {
                yield return stringToSplit.Substring(0, length);
                stringToSplit = stringToSplit.Substring(length);
            }

            if (stringToSplit.Length > 0)
            {
                yield return stringToSplit;
            }
        }
    }
}
