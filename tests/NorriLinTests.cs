using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Xunit;

public class NorriLinTests
{
    /// <summary>
    /// Text files are written and read as ISO-8859-1, one byte per Swedish letter.
    /// </summary>
    static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
    readonly string sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "norrilin-" + Path.GetRandomFileName())).FullName;
    readonly NorriLin.NorriLin norriLin = new NorriLin.NorriLin();

    /// <summary>
    /// The converter leaves its status in this key after each call. Within this class, xUnit runs
    /// tests one at a time, so the key holds the status of the last call.
    /// </summary>
    static object Status(string sName)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\ZenveDex\MultiMailer\VerX\ExcelOpNET"))
            return key.GetValue(sName);
    }

    /// <summary>
    /// ReadRows takes CellValue.Text from every cell. The written cells must therefore hold their
    /// text themselves, not an index into a shared-string table, and every written cell needs a
    /// value.
    /// </summary>
    static List<string[]> ReadRows(string sExcelFile)
    {
        using (SpreadsheetDocument doc = SpreadsheetDocument.Open(sExcelFile, false))
            return doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Row>()
                .Select(r => r.Elements<Cell>().Select(c => c.CellValue.Text).ToArray()).ToList();
    }

    string MakeExcelFile(params string[] sLines)
    {
        string sText = Path.Combine(sDir, "list.txt"), sExcel = Path.Combine(sDir, "list.xlsx");
        File.WriteAllLines(sText, sLines, Latin1);
        // The converter reports success with -1 and failure with 0. This helper reuses list.txt
        // and list.xlsx, so it overwrites them.
        Assert.Equal(-1, norriLin.ConvertToExcelFile(sText, sExcel, "Blad1", 100));
        return sExcel;
    }

    // An Excel file as Excel writes it: cells with references, and empty cells left out or styled with no value
    string MakeExcelFile(params Row[] rows)
    {
        string sExcel = Path.Combine(sDir, "cells.xlsx");
        using (SpreadsheetDocument doc = SpreadsheetDocument.Create(sExcel, SpreadsheetDocumentType.Workbook))
        {
            WorkbookPart wbp = doc.AddWorkbookPart();
            WorksheetPart wsp = wbp.AddNewPart<WorksheetPart>();
            // No styles part is written. StyleIndex 1 on a cell therefore refers to nothing, and
            // the reader must cope without styles.
            wsp.Worksheet = new Worksheet(new SheetData(rows));
            wbp.Workbook = new Workbook(new Sheets(new Sheet { Id = wbp.GetIdOfPart(wsp), SheetId = 1, Name = "Blad1" }));
        }
        return sExcel;
    }

    /// <summary>
    /// CellValues.String keeps the text inside the cell, so these sheets need no shared-string
    /// table.
    /// </summary>
    static Cell TextCell(string sReference, string sText) =>
        new Cell { CellReference = sReference, DataType = CellValues.String, CellValue = new CellValue(sText) };

    [Fact]
    public void ConvertToExcelFile_WritesRowsUpToMaxRows()
    {
        string sText = Path.Combine(sDir, "list.txt"), sExcel = Path.Combine(sDir, "list.xlsx");
        File.WriteAllLines(sText, new[] { "Namn;Ort", "Åsa Öberg;Västerås", "Bo;Luleå" }, Latin1);

        // The header counts toward the row limit. With a limit of 2, only the header and the first
        // data line are written.
        Assert.Equal(-1, norriLin.ConvertToExcelFile(sText, sExcel, "Blad1", 2));

        List<string[]> rows = ReadRows(sExcel);
        Assert.Equal(2, rows.Count);
        Assert.Equal(new[] { "Åsa Öberg", "Västerås" }, rows[1]);
        Assert.Equal("OK", Status("Status_Message"));
        Assert.Equal(0, Status("Status_Code"));
    }

    [Fact]
    public void GetHeaderRowOfExcelFile_ReturnsFirstRowTitles()
    {
        // Input lines are split on semicolons.
        string sExcel = MakeExcelFile("E-post;Förnamn;Efternamn", "a@b.se;Anna;Berg");
        int nColumns = 0;
        string[] sTitles = new string[10];

        // nColumns counts the cells of the first row. sTitles keeps its length of 10, and only the
        // first nColumns entries are filled.
        Assert.Equal(-1, norriLin.GetHeaderRowOfExcelFile(sExcel, 10, ref nColumns, ref sTitles));

        Assert.Equal(3, nColumns);
        Assert.Equal(new[] { "E-post", "Förnamn", "Efternamn" }, sTitles.Take(3));

        // A styled header cell with no value is an empty title
        sExcel = MakeExcelFile(new Row(TextCell("A1", "E-post"), new Cell { CellReference = "B1", StyleIndex = 1 }, TextCell("C1", "Namn")));
        nColumns = 0;
        Assert.Equal(-1, norriLin.GetHeaderRowOfExcelFile(sExcel, 10, ref nColumns, ref sTitles));
        Assert.Equal(3, nColumns);
        Assert.Equal(new[] { "E-post", "", "Namn" }, sTitles.Take(3));
    }

    [Fact]
    public void ConvertExcelFileToDataFile_SplitsNamesSkipsHeaderAndRowsWithoutEMail()
    {
        string sExcel = MakeExcelFile("Email;Name;Company", "anna@x.se;Anna von Berg;ACME", ";No Mail;Nobody", "bo@x.se;Bo Ek;Öst AB");
        string sData = Path.Combine(sDir, "data.txt");
        // Slot 0 is not used here. Each other slot holds the 1-based column of one output field,
        // and 0 gives an empty field.
        int[] cIndex = new int[46];
        cIndex[1] = 1;              // e-mail
        // When first and last name share a column, the value is split at its first space: "Anna
        // von Berg" gives "Anna" and "von Berg".
        cIndex[2] = 2;              // first name and last name share a column
        cIndex[3] = 2;
        cIndex[5] = 3;              // company

        Assert.Equal(-1, norriLin.ConvertExcelFileToDataFile(sExcel, sData, ref cIndex, 3, 10, 1));

        string[] sLines = File.ReadAllLines(sData, Latin1);
        // Each record is "#n" plus 45 fields, which is 46 lines. Two records, the NrItems line and
        // "###" make 2 + 92 = 94 lines.
        Assert.Equal(2 + 2 * 46, sLines.Length);
        Assert.Equal("NrItems = <Unknown>", sLines[0]);
        Assert.Equal(new[] { "#1", "!anna@x.se", "!Anna", "!von Berg", "!", "!ACME", "!" }, sLines.Skip(1).Take(7));
        Assert.Equal(new[] { "#2", "!bo@x.se", "!Bo", "!Ek", "!", "!Öst AB" }, sLines.Skip(47).Take(6));
        Assert.Equal("###", sLines.Last());

        // Columns past Z, found by the cells' references
        sExcel = MakeExcelFile(new Row(TextCell("A1", "Email"), TextCell("AA1", "Level")),
            new Row(TextCell("A2", "anna@x.se"), TextCell("B2", "Anna"), TextCell("AB2", "Gold")));
        cIndex = new int[46];
        cIndex[1] = 1;
        cIndex[2] = 2;
        // A to Z are columns 1 to 26, AA is 27 and AB is 28. Cell B2 has no header above it and is
        // still read by its reference.
        cIndex[4] = 28;             // column AB
        Assert.Equal(-1, norriLin.ConvertExcelFileToDataFile(sExcel, sData, ref cIndex, 28, 30, 1));
        // Slot 3 is left at 0 here, so the last name comes out empty.
        Assert.Equal(new[] { "#1", "!anna@x.se", "!Anna", "!", "!Gold", "!" }, File.ReadAllLines(sData, Latin1).Skip(1).Take(6));
    }

    [Theory]
    [InlineData("SWE", "Ämne:", "Länken www.b.se/x")]
    [InlineData("ENG", "Subject:", "Link www.b.se/x")]
    public void CreateSummaryReport_FillsReportFromStatisticsFile(string sLanguage, string sSubjectLabel, string sLinkTitle)
    {
        string sIni = Path.Combine(sDir, "stat.ini"), sExcel = Path.Combine(sDir, "report.xlsx");
        File.WriteAllText(sIni,
            "[StatisticsData]\r\nDate=2026-12-01\r\nTotalSent=120\r\nOpened=60\r\n" +
            "[TextData]\r\nNewsletterSubject=Höstnytt\r\n" +
            "[ClickedLinks]\r\nURL1=http://www.a.se\r\nURL2=https://www.b.se%2fx\r\n" +
            "[ClickedLinksCounters]\r\nURLCount1=1\r\nURLCount2=2\r\n" +
            "[ClickedLinkTexts]\r\nText2=Läs mer\r\n" +
            "[ClickedLinksTotalCount]\r\nNumberOfClickedLinks=3\r\n" +
            "[WhoClickedLinkNumber1]\r\nE1=c@x.se\r\n" +
            "[WhoClickedLinkNumber2]\r\nE1=a@x.se\r\nE2=b@x.se\r\n", Latin1);

        Assert.Equal(0, norriLin.CreateSummaryReport(sIni, sExcel, "Rapport", sLanguage));

        // Indexes count the rows present in the sheet.
        List<string[]> rows = ReadRows(sExcel);
        Assert.Equal("2026-12-01", rows[2][1]);
        Assert.Equal(new[] { sSubjectLabel, "Höstnytt" }, rows[6]);
        Assert.Equal("120", rows[12][1]);
        // Links are listed with the most clicked first, so URL2 (2 clicks) comes before URL1 (1
        // click). A link text is quoted, and a missing text gives an empty cell.
        Assert.Equal(new[] { "2", "\"Läs mer\"", "www.b.se/x" }, rows[21]);
        Assert.Equal(new[] { "1", "", "www.a.se" }, rows[22]);
        Assert.Equal("3", rows[24][0]);
        // Each clicked link gets a title row, its addresses, then an empty row. Link 1's single
        // address follows at row 33.
        Assert.Equal(new[] { sLinkTitle, "a@x.se", "b@x.se", "" }, rows.Skip(28).Take(4).Select(r => r[0]));
        Assert.Equal(new[] { "c@x.se" }, rows[33]);
    }

    [Fact]
    public void MissingFiles_ReportedInRegistry()
    {
        string sMissing = Path.Combine(sDir, "missing.xlsx");
        int[] cIndex = new int[46];
        // A missing input file gives 0, with code 2 and "File not found!" in the registry.
        Assert.Equal(0, norriLin.ConvertExcelFileToDataFile(sMissing, Path.Combine(sDir, "data.txt"), ref cIndex, 3, 10, 0));
        Assert.Equal("File not found!", Status("Status_Message"));
        Assert.Equal(2, Status("Status_Code"));

        Assert.Equal(0, norriLin.ConvertToExcelFile(Path.Combine(sDir, "missing.txt"), Path.Combine(sDir, "x.xlsx"), "Blad1", 10));
        // Only a change from "OK" is checked. The text of the message is not pinned down.
        Assert.NotEqual("OK", Status("Status_Message"));
    }
}
