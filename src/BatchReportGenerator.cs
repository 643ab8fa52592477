/*
 * Builds one combined XtraReport for several entities. It asks the session's report manager for a
 * report per id and appends each report's pages to the first one produced. Informational
 * generation failures are collected into ErrorMessage and skipped, while any other failure aborts
 * the whole batch.
 */
using System;
using System.Collections.Generic;
using Rallatro.Data;

namespace Rallatro.Web
{
    /// <summary>
    /// Формирует общий отчет по нескольким объектам.
    /// </summary>
    public class BatchReportGenerator
    {
        /// <summary>
        /// Описание ошибок, которые возникли при выполнении запроса на все точки учеты.
        /// </summary>
        public string ErrorMessage = "";

        /// <summary>
        /// Returns null when entityIds is empty or every id failed with only informational errors.
        /// ErrorMessage is appended to and never cleared, so reusing one instance accumulates
        /// messages across calls.
        /// </summary>
        public DevExpress.XtraReports.UI.XtraReport GenerateReport(Int32[] entityIds, 
            Rallatro.Reports.ReportEntity reportEntity, Int32 reportId, DeviceDataType dataType,
            DateTime startDate, DateTime endDate)
        {
            if (entityIds == null)
                throw new ArgumentNullException("entityIds");

            DevExpress.XtraReports.UI.XtraReport completeReport = null;
            DevExpress.XtraReports.UI.XtraReport singleReport = null;

            foreach (Int32 id in entityIds)
            {
                try
                {
                    singleReport = SessionContext.Reports.GenerateReport(id, reportEntity, reportId, dataType,
                        startDate, endDate);
                    if (completeReport == null)
                        completeReport = singleReport;
                    else
                        completeReport.Pages.AddRange(singleReport.Pages);
                }
                catch (Rallatro.Reports.GenerateReportException ex)
                {
                    // A non-informational error is rethrown, discarding the pages already
                    // gathered.
                    if (ex.Data.Contains("IsInfoMessage") && (bool)ex.Data["IsInfoMessage"])
                        ErrorMessage += ex.Message + "\r\n\r\n";
                    else
                        throw;
                }
            }

            if (completeReport != null)
                completeReport.PrintingSystem.ContinuousPageNumbering = true;

            return completeReport;
        }
    }
}
