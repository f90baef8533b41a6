/*
 * Reads newsletter statistics from an INI-style data file and writes them to a single-sheet Excel
 * workbook through the Open XML SDK, returning a status code. MakeSummaryReport builds every row
 * itself. It writes a fixed block of labels and values in rows 1 to 21, then a clicked-links table
 * sorted by click count, a total, and for each link the contacts who clicked it. CellA, CellB and
 * CellC make text cells for columns A, B and C, and CreateColumnData sets fixed column widths.
 * From row 22 on, rows are numbered by nRow, and each cell reference must use the same number as
 * its row's RowIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxdeDor
{
    /// <summary>
    /// DalreTix SummaryReport for WELDATEC-Nyhetsbrev 
    /// 
    /// Skapar en rapport av DalreTix avancerad statistik över klickade länkar
    /// 
    /// Indata: 
    ///        Statistikfilen som skapas av nyhetsbrevet.
    ///        ExcelFile - namnet på excelfilen som skall skapas
    ///        SheetName - Namnet på Excelfilens spreadsheet
    ///        Sprack  - Språk som används: ENG eller SWE
    /// </summary>
    public static class SummaryReport
    {
        /// <summary>
        /// Any exception while reading, building or saving is caught and becomes
        /// SNETAPI_ERR_INTERNAL, so the caller sees only the status code. Only an exact "SWE" gives
        /// Swedish texts; any other value, including "swe", gives English.
        /// </summary>
        public static int MakeSummaryReport(string sDataFile, string sExcelFile, string sExcelSheetName, string sLanguage)
        {
            // Next worksheet row number. The fixed part uses literal indexes 1 to 21, and nRow
            // takes over at 22.
            uint nRow = 0;
            string sReportTitle, sDelivery, sCreatedDate, sStatTitle, sClickedLinks, sWho;
            int nRetVal, nClicked;
            // Each entry is a '¤'-joined record whose first field lets a plain string sort order
            // the links by click count.
            List<string> lClickedLinks = new List<string>();
            string[] sRow;
            char[] cDelimiters = new char[] { '¤' };

            string sData = "";

            bool bSwedish = (sLanguage == "SWE");

            try
            {
                if (bSwedish)
                {
                    sReportTitle = "Översiktsrapport";
                    sDelivery = "Utskick av nyhetsbrev";
                    // The Swedish date uses a fixed year-month-day pattern, while the English one
                    // uses the current culture's short date, so English output depends on machine
                    // settings.
                    sCreatedDate = "Skapad: " + DateTime.Now.ToString("yyyy-MM-dd");
                    sStatTitle = "Statistik - Nyhetsbrev";
                    sClickedLinks = "Klickade länkar";
                    sWho = "Vilka kontakter har klickat på länkarna?";
                }
                else
                {
                    sReportTitle = "Summary Report";
                    sDelivery = "E-mail Delivery";
                    sCreatedDate = "Created: " + DateTime.Now.ToShortDateString();
                    sStatTitle = "Statistics - Newsletter";
                    sClickedLinks = "Clicked links";
                    sWho = "Who have clicked the links?";
                }

                FenneNix.IniFile iniRead = new FenneNix.IniFile(sDataFile);
                DocumentFormat.OpenXml.Packaging.SpreadsheetDocument document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Create(sExcelFile, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);

                // One workbook part and one worksheet part; the worksheet part's relationship id
                // is later linked through sheet.Id.
                DocumentFormat.OpenXml.Packaging.WorkbookPart workBookPart = document.AddWorkbookPart();
                DocumentFormat.OpenXml.Packaging.WorksheetPart workSheetPart = workBookPart.AddNewPart<DocumentFormat.OpenXml.Packaging.WorksheetPart>();

                DocumentFormat.OpenXml.Spreadsheet.Workbook workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();

                DocumentFormat.OpenXml.Spreadsheet.FileVersion fileVersion = new DocumentFormat.OpenXml.Spreadsheet.FileVersion();
                fileVersion.ApplicationName = "Microsoft Office Excel";

                DocumentFormat.OpenXml.Spreadsheet.Worksheet worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();
                DocumentFormat.OpenXml.Spreadsheet.SheetData sheetData = new DocumentFormat.OpenXml.Spreadsheet.SheetData();

                DocumentFormat.OpenXml.Spreadsheet.SheetViews sheetViews1 = new DocumentFormat.OpenXml.Spreadsheet.SheetViews();
                // Gridlines are hidden; WorkbookViewId 0 points to the first workbook view.
                DocumentFormat.OpenXml.Spreadsheet.SheetView sheetView1 = new DocumentFormat.OpenXml.Spreadsheet.SheetView() { ShowGridLines = false, WorkbookViewId = 0U };
                sheetViews1.Append(sheetView1);
                // Children are appended in the order sheetViews, cols, sheetData, which the
                // spreadsheet schema requires, so new worksheet elements must go in at the
                // matching place.
                worksheet.Append(sheetViews1);

                DocumentFormat.OpenXml.Spreadsheet.Columns columns = new DocumentFormat.OpenXml.Spreadsheet.Columns();
                // Widths are in character units: a narrower label column A and wide columns B and
                // C for link texts and URLs.
                columns.Append(CreateColumnData(1, 29));
                columns.Append(CreateColumnData(2, 58));
                columns.Append(CreateColumnData(3, 58));
                worksheet.Append(columns);

                // Header row: report title and delivery caption in upper case, plus the creation
                // date, across A to C.
                DocumentFormat.OpenXml.Spreadsheet.Row row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 1U };
                row.Append(CellA(sReportTitle.ToUpper(), 1));
                row.Append(CellB(sDelivery.ToUpper(), 1));
                row.Append(CellC(sCreatedDate, 1));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 2U };
                // Spacer rows still get an empty cell in column A.
                row.Append(CellA("", 2));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 3U };
                row.Append(CellA((bSwedish) ? "Utskicksdatum:" : "Delivery date:", 3));
                // Each value row pairs a label in A with a string read by section and key from the
                // data file, written as text even when it holds a number.
                sData = iniRead.IniGetStr("StatisticsData", "Date");
                row.Append(CellB(sData, 3));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 4U };
                row.Append(CellA((bSwedish) ? "Utskicksnummer:" : "Mailing number:", 4));
                sData = iniRead.IniGetStr("MailingNumber", "MailingNumber");
                row.Append(CellB(sData, 4));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 5U };
                row.Append(CellA((bSwedish) ? "Kampanj:" : "Campaign:", 5));
                sData = iniRead.IniGetStr("TextData", "CampaignName");
                row.Append(CellB(sData, 5));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 6U };
                row.Append(CellA((bSwedish) ? "Kategori:" : "Category:", 6));
                sData = iniRead.IniGetStr("TextData", "Category");
                row.Append(CellB(sData, 6));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 7U };
                row.Append(CellA((bSwedish) ? "Ämne:" : "Subject:", 7));
                sData = iniRead.IniGetStr("TextData", "NewsletterSubject");
                row.Append(CellB(sData, 7));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 8U };
                row.Append(CellA("", 8));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 9U };
                row.Append(CellA((bSwedish) ? "Filnamn - nyhetsbrev:" : "Filename - newsletter:", 9));
                sData = iniRead.IniGetStr("TextData", "NewsletterFilename");
                row.Append(CellB(sData, 9));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 10U };
                row.Append(CellA((bSwedish) ? "Filnamn - mailinglista:" : "Filename - mailing list:", 10));
                sData = iniRead.IniGetStr("TextData", "MailingList");
                row.Append(CellB(sData, 10));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 11U };
                row.Append(CellA("", 11));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 12U };
                row.Append(CellA(sStatTitle.ToUpper(), 12));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 13U };
                row.Append(CellA((bSwedish) ? "Totalt skickade:" : "Total sent:", 13));
                sData = iniRead.IniGetStr("StatisticsData", "TotalSent");
                row.Append(CellB(sData, 13));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 14U };
                row.Append(CellA((bSwedish) ? "Öppnade:" : "Opened:", 14));
                sData = iniRead.IniGetStr("StatisticsData", "Opened");
                row.Append(CellB(sData, 14));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 15U };
                row.Append(CellA((bSwedish) ? "Öppnade (%):" : "Opened (%):", 15));
                sData = iniRead.IniGetStr("StatisticsData", "OpenedP");
                row.Append(CellB(sData, 15));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 16U };
                row.Append(CellA((bSwedish) ? "Klickade:" : "Clicked:", 16));
                sData = iniRead.IniGetStr("StatisticsData", "Clicked");
                row.Append(CellB(sData, 16));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 17U };
                row.Append(CellA((bSwedish) ? "Klickade (%):" : "Clicked (%):", 17));
                sData = iniRead.IniGetStr("StatisticsData", "ClickedP");
                row.Append(CellB(sData, 17));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 18U };
                row.Append(CellA((bSwedish) ? "Studsar (%):" : "Bounces (%):", 18));
                sData = iniRead.IniGetStr("StatisticsData", "BouncesP");
                row.Append(CellB(sData, 18));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 19U };
                row.Append(CellA("", 19));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 20U };
                row.Append(CellA(sClickedLinks.ToUpper(), 20));
                sheetData.Append(row);

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = 21U };
                // Column headings for the clicked-links table; its data rows start at row 22.
                row.Append(CellA((bSwedish) ? "Klickar" : "Clicks", 21));
                row.Append(CellB((bSwedish) ? "Länktext" : "Link text", 21));
                row.Append(CellC((bSwedish) ? "Länk" : "Link", 21));
                sheetData.Append(row);

                nRow = 22;

                // Sort on clicked links - highest number of clicked link first
                for (uint nInx = 1; nInx < 100; nInx++)
                {
                    string name = "URL" + nInx.ToString();
                    string url = iniRead.IniGetStr("ClickedLinks", name);
                    if (url.Length > 0)
                    {
                        url = url.Replace("http://", "");
                        url = url.Replace("https://", "");
                        url = url.Replace("%2f", "/");
                        url = url.Replace("%2F", "/");
                        string cntName = "URLCount" + nInx.ToString();
                        nClicked = iniRead.IniGetInt("ClickedLinksCounters", cntName);
                        string cntStr = nClicked.ToString();
                        string txtName = "Text" + nInx.ToString();
                        string linkText = iniRead.IniGetStr("ClickedLinkTexts", txtName);
                        // Quotes go only around non-empty text, so a missing text leaves cell B
                        // blank.
                        if (linkText.Length > 0)
                            linkText = "\"" + linkText + "\"";
                        // Record fields: [0] the count padded to four digits, [1] the raw count,
                        // [2] the link text, [3] the URL, [4] the link index. The padding makes
                        // string order match numeric order for counts up to 9999: counts 7 and 12
                        // become "0007" and "0012".
                        sData = nClicked.ToString("D4") + '¤' + cntStr + '¤' + linkText + '¤' + url + '¤' + nInx.ToString();
                        lClickedLinks.Add(sData);
                    }
                }

                // An ascending sort followed by Reverse puts the highest count first, so "0012…"
                // comes before "0007…". When counts tie, the later fields decide the order, which
                // also ends up reversed.
                lClickedLinks.Sort();
                lClickedLinks.Reverse();

                for (int i = 0; i < lClickedLinks.Count(); i++)
                {
                    row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = nRow };
                    sRow = lClickedLinks[i].Split(cDelimiters, StringSplitOptions.None);
                    // Fields 1 to 3 fill A, B and C; the padded field 0 is used only for sorting.
                    row.Append(CellA(sRow[1], nRow));
                    row.Append(CellB(sRow[2], nRow));
                    row.Append(CellC(sRow[3], nRow));
                    sheetData.Append(row);
                    nRow++;
                }

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = nRow };
                row.Append(CellA((bSwedish) ? "Totalt" : "Total", nRow));
                sheetData.Append(row);
                nRow++;

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = nRow };
                // The total is taken as stored in the data file, not summed from the rows above.
                sData = iniRead.IniGetStr("ClickedLinksTotalCount", "NumberOfClickedLinks");
                row.Append(CellA(sData, nRow));
                sheetData.Append(row);
                nRow++;

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = nRow };
                row.Append(CellA("", nRow));
                sheetData.Append(row);
                nRow++;

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = nRow };
                row.Append(CellA(sWho.ToUpper(), nRow));
                sheetData.Append(row);
                nRow++;

                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = nRow };
                row.Append(CellA("", nRow));
                sheetData.Append(row);
                nRow++;

                // Sorted by number of clicked links
                for (int i = 0; i < lClickedLinks.Count(); i++)
                {
                    sRow = lClickedLinks[i].Split(cDelimiters, StringSplitOptions.None);
                    sData = (bSwedish) ? "Länken " : "Link ";
                    // The heading uses the URL after the scheme was stripped.
                    sData += sRow[3];

                    row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = nRow };
                    // Built inline the same way CellA builds a column-A text cell.
                    DocumentFormat.OpenXml.Spreadsheet.Cell cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
                    cell.DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.String;
                    cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(sData);
                    cell.CellReference = "A" + nRow.ToString();
                    row.Append(cell);
                    sheetData.Append(row);
                    nRow++;

                    // The raw click count decides how many contact keys are read. With count 3 and
                    // index 5, it reads E1, E2 and E3 from section WhoClickedLinkNumber5, one row
                    // each. The parse takes a field that was written by int.ToString.
                    int nNumberInLink = int.Parse(sRow[1]);
                    string key = "WhoClickedLinkNumber" + sRow[4];
                    for (int j = 0; j < nNumberInLink; j++)
                    {
                        string cNameKey = "E" + (j + 1).ToString();
                        sData = iniRead.IniGetStr(key, cNameKey);
                        row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = nRow };
                        cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
                        cell.DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.String;
                        cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(sData);
                        cell.CellReference = "A" + nRow.ToString();
                        row.Append(cell);
                        sheetData.Append(row);
                        nRow++;
                    }

                    // Blank separator row after each link's contact list.
                    row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = nRow };
                    row.Append(CellA("", nRow));
                    sheetData.Append(row);
                    nRow++;
                }

                // sheetData is appended last, after the views and columns, and then the worksheet
                // is saved into its part.
                worksheet.Append(sheetData);
                workSheetPart.Worksheet = worksheet;
                workSheetPart.Worksheet.Save();

                DocumentFormat.OpenXml.Spreadsheet.Sheets sheets = new DocumentFormat.OpenXml.Spreadsheet.Sheets();
                DocumentFormat.OpenXml.Spreadsheet.Sheet sheet = new DocumentFormat.OpenXml.Spreadsheet.Sheet();
                sheet.Name = sExcelSheetName;
                sheet.SheetId = 1U;
                // Ties the sheet entry to the worksheet part by its relationship id; SheetId is 1
                // because the workbook has one sheet.
                sheet.Id = workBookPart.GetIdOfPart(workSheetPart);

                sheets.Append(sheet);
                // fileVersion goes before sheets, in the order the workbook schema expects.
                workbook.Append(fileVersion);
                workbook.Append(sheets);
                document.WorkbookPart.Workbook = workbook;
                document.WorkbookPart.Workbook.Save();
                // Close writes the package to the file. The OK status is set only after this, so a
                // failure while saving returns the error code.
                document.Close();

                nRetVal = SNETAPIERROR.SNETAPI_OK;
            }
            catch (Exception)
            {
                nRetVal = SNETAPIERROR.SNETAPI_ERR_INTERNAL;
            }
            return nRetVal;
        }

        /// <summary>
        /// Setting Min and Max to the same index makes the range cover one column, and CustomWidth
        /// marks the width as set by hand rather than by default.
        /// </summary>
        private static DocumentFormat.OpenXml.Spreadsheet.Column CreateColumnData(UInt32 ColumnIndex, double ColumnWidth)
        {
            DocumentFormat.OpenXml.Spreadsheet.Column column = new DocumentFormat.OpenXml.Spreadsheet.Column();
            column.Min = ColumnIndex;
            column.Max = ColumnIndex;
            column.Width = ColumnWidth;
            column.CustomWidth = true;
            return column;
        }

        /// <summary>
        /// Builds a text cell whose reference joins the column letter and row number:
        /// CellA("Total", 30) gives "A30". The number must match the RowIndex of the row the cell
        /// is appended to.
        /// </summary>
        private static DocumentFormat.OpenXml.Spreadsheet.Cell CellA(string sValue, uint nRowNumber)
        {
            DocumentFormat.OpenXml.Spreadsheet.Cell cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
            cell.DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.String;
            cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(sValue);
            cell.CellReference = "A" + nRowNumber.ToString();
            return cell;
        }

        /// <summary>
        /// Same as CellA but for column B: CellB(x, 13) gives reference "B13".
        /// </summary>
        private static DocumentFormat.OpenXml.Spreadsheet.Cell CellB(string sValue, uint nRowNumber)
        {
            DocumentFormat.OpenXml.Spreadsheet.Cell cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
            cell.DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.String;
            cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(sValue);
            cell.CellReference = "B" + nRowNumber.ToString();
            return cell;
        }

        /// <summary>
        /// Same as CellA but for column C, used for the creation date, the link header and URLs.
        /// </summary>
        private static DocumentFormat.OpenXml.Spreadsheet.Cell CellC(string sValue, uint nRowNumber)
        {
            DocumentFormat.OpenXml.Spreadsheet.Cell cell = new DocumentFormat.OpenXml.Spreadsheet.Cell();
            cell.DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.String;
            cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(sValue);
            cell.CellReference = "C" + nRowNumber.ToString();
            return cell;
        }
    }
}
