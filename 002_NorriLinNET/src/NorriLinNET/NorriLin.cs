/*
 * Exposes a COM-callable class that moves tabular data between semicolon-delimited text, .xlsx
 * workbooks handled with the Open XML SDK, and a line-oriented data file. The three conversion
 * methods return -1 on success and 0 otherwise. Before returning, each writes a status code, a
 * message and a stage number to the current user's registry, where a caller can read the outcome.
 * Workbooks are read and written as streams of elements through OpenXmlReader and OpenXmlWriter.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using CylaVel;
using IxdeDor;
using Microsoft.Win32; // used for Registry

using System.IO;
using System.Security.Cryptography;


namespace NorriLin
{
	// ========================================================

	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	[ComVisible(true), Guid("81498D8F-4279-43d3-98DF-40BB5CAE253E")]
	public class NorriLin
	{
		/// <summary>
		/// Makes sure the fixed HKEY_CURRENT_USER key exists, then reopens it writable so both
		/// branches reach the same SetValue calls. Callers pass 0, "OK", 0 on success, and 2 with
		/// "File not found!" when a File.Exists check fails. When an exception is caught they pass
		/// 0 with its message.
		/// </summary>
		private void
			WriteStatusToRegistry(
				int nStatusCode,
				string sStatusMsg,
				int nErrPoint)
		{
			string subKey = "Software\\ZenveDex\\MultiMailer\\VerX\\ExcelOpNET";
			RegistryKey? key;

			key = Registry.CurrentUser.OpenSubKey(subKey, true);
			if (key == null)
			{
				RegistryKey? RegKey = Registry.CurrentUser.CreateSubKey(subKey);
				RegKey.Close();
			}
			else
			{
				key.Close();
			}

			key = Registry.CurrentUser.OpenSubKey(subKey, true);
			if (key != null)
			{
				key.SetValue("Status_Code", nStatusCode, RegistryValueKind.DWord);
				key.SetValue("Status_Message", sStatusMsg, RegistryValueKind.String);
				key.SetValue("Error_Point", nErrPoint, RegistryValueKind.DWord);
				key.Close();
			}
		}

		/// <summary>
		/// Builds a minimal workbook with one worksheet part, empty SheetData and one Sheet entry
		/// (SheetId 1, the given name) that is linked to that part by relationship id. The document
		/// is saved and closed here so ConvertToExcelFile can reopen the same path for editing.
		/// </summary>
		private void
			CreateEmptyExcelFile(
				string  sFileName,
				string  sSheetName)
		{
			// Create the file. 
			SpreadsheetDocument my_document = SpreadsheetDocument.Create(
				sFileName, SpreadsheetDocumentType.Workbook);

			// Add a WorkbookPart to the document. 
			var wbp = my_document.AddWorkbookPart();
			wbp.Workbook = new Workbook();

			// Add a worksheet with the given name to the workbook. 
			var wsp = wbp.AddNewPart<WorksheetPart>();
			wsp.Worksheet = new Worksheet(new SheetData());

			var sheets = my_document.WorkbookPart.Workbook.AppendChild(new Sheets());
			Sheet sheet = new Sheet() { Id = my_document.WorkbookPart.GetIdOfPart(wsp), SheetId = 1, Name = sSheetName };
			sheets.Append(sheet);

			wbp.Workbook.Save();

			// Close the document.
			my_document.Close();
		}

		/// <summary>
		/// Reads sSrcTextFile as ISO-8859-1 and splits each line on ';' into string-typed cells of
		/// one row. For example, "a;;b" gives the cells "a", "" and "b", and an empty line gives
		/// one empty cell. nErrPoint advances from 1 to 5 so a caught exception reports how far the
		/// work got.
		/// </summary>
		[ComVisible(true)]
		public int
			ConvertToExcelFile(
				string  sSrcTextFile,
				string  sDestExcelFile,
				string  sExcelSheetName,
				int     nMaxRows)
		{
			UInt32 NumberOfColumns;
			string? ls;
			string[] csv;
			char[] delimiterChars = { ';' };
			int nRow, nCol;
			int nErrPoint = 0;

			try
			{
				nErrPoint = 1;
				CreateEmptyExcelFile(sDestExcelFile, sExcelSheetName);

				if (File.Exists(sDestExcelFile))
				{
					nErrPoint = 2;
					// Open the document for editing.
					using (SpreadsheetDocument ExcelFile = SpreadsheetDocument.Open(sDestExcelFile, true))
					{
						nErrPoint = 3;
						// Get the main document part.
						WorkbookPart? workbookPart = ExcelFile.WorkbookPart;
						// The new workbook has only the one worksheet part, so First() picks it.
						// Its relationship id is kept to find the matching Sheet element later.
						WorksheetPart originalVisibleSheet = workbookPart.WorksheetParts.First();
						String originalSheetId = workbookPart.GetIdOfPart(originalVisibleSheet);

						// 4. Create a new work sheet part and get its ID
						WorksheetPart replacementPart = workbookPart.AddNewPart<WorksheetPart>();
						string replacementPartId = workbookPart.GetIdOfPart(replacementPart);

						// 5 & 6. Create a reader for the original sheet and a writer for the new one
						OpenXmlReader reader = OpenXmlReader.Create(originalVisibleSheet);
						OpenXmlWriter writer = OpenXmlWriter.Create(replacementPart);

						StreamReader Data = new StreamReader(sSrcTextFile, System.Text.Encoding.GetEncoding("iso-8859-1"));

						nErrPoint = 4;

						while (reader.Read())
						{
							// A SheetData start element triggers writing the whole replacement
							// SheetData at once. Its end element is skipped because the writer has
							// already closed SheetData. Every other start and end element is
							// copied, so the remaining worksheet markup carries over.
							if (reader.ElementType == typeof(SheetData))
							{
								if (!reader.IsEndElement)
								{
									// Reading SheetData - start writing new worksheet part
									writer.WriteStartElement(new SheetData());

									// Writing stops at nMaxRows, at the end of the input, or once
									// nRow exceeds 500000, so at most 500001 rows are written.
									// With nMaxRows of 0 or less the SheetData stays empty.
									for (nRow = 0; nRow < nMaxRows; nRow++)
									{
										if (nRow > 500000)
										{
											break;
										}

										ls = Data.ReadLine();
										if (ls == null)
										{
											break;
										}

										csv = ls.Split(delimiterChars);
										NumberOfColumns = (UInt32)csv.Length;

										// start row
										Row newRow = new Row();
										writer.WriteStartElement(newRow);

										for (nCol = 0; nCol < NumberOfColumns; nCol++)
										{
											Cell cell = new Cell();
											cell.DataType = CellValues.String;
											cell.CellValue = new CellValue(csv[nCol]);

											// Write cell
											writer.WriteElement(cell);
										}

										// End row
										writer.WriteEndElement();
									}

									// End SheetData - stop writing new worksheet part
									writer.WriteEndElement();
								}
							}
							else if (reader.IsStartElement)
							{
								// Re-write all other nodes in the worksheet part
								writer.WriteStartElement(reader);
							}
							else if (reader.IsEndElement)
							{
								// Re-write all other node end elements in the worksheet part
								writer.WriteEndElement();
							}
						}

						nErrPoint = 5;

						Data.Close();

						// Close readers and writers
						reader.Close();
						writer.Close();

						// 8. Change the element associated with the originalVisibleSheet to the one that contains the new work sheet
						Sheet sheet = workbookPart.Workbook.Descendants<Sheet>().Where(s => s.Id.Value.Equals(originalSheetId)).First();
						// The Sheet entry is repointed to the new part before the old part is
						// deleted, so the sheet keeps its name and never refers to a removed part.
						sheet.Id.Value = replacementPartId;

						// 9. Remove the originalSheet from the package
						workbookPart.DeletePart(originalVisibleSheet);

						WriteStatusToRegistry(0, "OK", 0);
						return -1;
					}
				}
				// Reached only when the file created at stage 1 is not found afterwards, so
				// nErrPoint is still 1.
				WriteStatusToRegistry(2, "File not found!", nErrPoint);
				return (0);

			}

			catch (Exception ex)
			{
				WriteStatusToRegistry(0, ex.Message, nErrPoint);
			}
			return (0);
		}



		/// <summary>
		/// Returns the values of the first Row found, in document order, up to nMaxColumns of them.
		/// Cell references are ignored, so cells in columns A and C become titles 0 and 1.
		/// sColumnTitles must already have room for nNumberOfColumns entries, because values are
		/// copied in by index.
		/// </summary>
		[ComVisible(true)]
		public int
			GetHeaderRowOfExcelFile(
				string   sExcelFile,
				int      nMaxColumns,
				ref int  nNumberOfColumns,
				ref string [] sColumnTitles)
		{
			int nI = 0;
			string[] CellArray = new string[nMaxColumns + 10];

			try
			{
				if (File.Exists(sExcelFile))
				{
					// Open the document (true for editable).
					using (SpreadsheetDocument ExcelFile = SpreadsheetDocument.Open(sExcelFile, false))
					{
						var workbookPart = ExcelFile.WorkbookPart;
						foreach (WorksheetPart worksheetPart in workbookPart.WorksheetParts)
						{
							OpenXmlReader reader = OpenXmlReader.Create(worksheetPart);

							while (reader.Read())
							{
								if (reader.ElementType == typeof(Row))
								{
									reader.ReadFirstChild();

									do
									{
										if (reader.ElementType == typeof(Cell))
										{

											Cell c = (Cell)reader.LoadCurrentElement()!;

											string cellValue;
											if (c.DataType != null
													&& c.DataType == CellValues.SharedString)
											{
												// A shared-string cell holds a zero-based index into
												// the shared string table, so a CellValue of 3 reads
												// the fourth SharedStringItem. Other cells use their
												// CellValue text, or "" when they have none.
												cellValue = workbookPart.SharedStringTablePart!.SharedStringTable.Elements<SharedStringItem>().ElementAt(
													int.Parse(c.CellValue!.InnerText)).Text.Text;
											}
											else
											{
												cellValue = c.CellValue?.InnerText ?? "";
											}

											if (nI < nMaxColumns)
											{
												CellArray[nI] = cellValue;
												nI++;
												nNumberOfColumns = nI;
											}
										}
									}
									while (reader.ReadNextSibling());				// Next cell in the row

									for (int nIdx = 0; nIdx < nNumberOfColumns; nIdx++)
									{
										sColumnTitles[nIdx] = CellArray[nIdx];
									}

									WriteStatusToRegistry(0, "OK", 0);
									return (-1);
								}
							}
						}
					}
				}
				// Reached when the file is missing, and also when no worksheet part contains a
				// Row.
				WriteStatusToRegistry(2, "File not found!", 0);
				return (0);
			}
			catch (Exception ex)
			{
				WriteStatusToRegistry(0, ex.Message, 0);
			}
			return (0);
		}



		/***********************************************************************************/
		/** Konvertera en Excelfil med godtyckligt utseende (men med "bra" kolumninnehållrader) **/
		/** till en semi-standardiserad datafil i MultiMailers standarformat.				   **/
		/***********************************************************************************/

		[ComVisible(true)]
		public int
			ConvertExcelFileToDataFile(
				string  sExcelFile,
				string  sDataFile,
				ref int[]  cIndex_ExcelSheet,
				int     nNumberOfColumns,
				int		nMaxColumns,
				int		ibSkipRecWithNoEMail)
		{
			// cIndex_ExcelSheet maps output fields 1 to 45 to one-based sheet columns, where 0
			// means unmapped. Field 1 is checked as the e-mail address, and fields 2 and 3 supply
			// the first and last name.
			bool bValidEMailAddress = false;
			// nRowCount counts every Row read, including skipped ones, while nRecCount numbers
			// only the records that are written.
			int nRowCount = 1;
			int nRecCount = 1;
			int nIdx = 0;

			string[] CellArray = new string[nMaxColumns + 10];

			string sFirstName = "";
			string sLastName = "";
			string sEMailAddress = "";
			int nErrPoint = 0;

			try
			{
				nErrPoint = 1;
				if (File.Exists(sExcelFile))
				{
					nErrPoint = 2;
					// The output has a fixed first line, then for each record a "#n" line followed
					// by 45 lines that each begin with "!", and finally a "###" line.
					using (StreamWriter Data = new StreamWriter(sDataFile, false, System.Text.Encoding.GetEncoding("iso-8859-1")))
					{
						nErrPoint = 3;
						Data.WriteLine("NrItems = <Unknown>");

						// Open the document (true for editable).
						using (SpreadsheetDocument ExcelFile = SpreadsheetDocument.Open(sExcelFile, false))
						{
							nErrPoint = 4;
							var workbookPart = ExcelFile.WorkbookPart;
							foreach (WorksheetPart worksheetPart in workbookPart!.WorksheetParts)
							{
								OpenXmlReader reader = OpenXmlReader.Create(worksheetPart);

								while (reader.Read())
								{
									nErrPoint = 5;
									if (reader.ElementType == typeof(Row))
									{
										// Clearing slots 0 to nNumberOfColumns stops cells absent
										// from this row from keeping the previous row's values.
										// nNumberOfColumns must stay below nMaxColumns + 10.
										for (UInt32 n = 0; n <= nNumberOfColumns; n++)
											CellArray[n] = "";

										reader.ReadFirstChild();

										do
										{
											if (reader.ElementType == typeof(Cell))
											{

												Cell c = (Cell)reader.LoadCurrentElement()!;

												string cellValue;
												if (c.DataType != null
														&& c.DataType == CellValues.SharedString)
												{
													cellValue = workbookPart.SharedStringTablePart!.SharedStringTable.Elements<SharedStringItem>().ElementAt(
														int.Parse(c.CellValue!.InnerText)).Text.Text;
												}
												else
												{
													if (c.CellValue != null)
													{
														cellValue = c.CellValue.InnerText;
													}
													else
													{
														cellValue = "";
													}
												}

												// nIdx counts the cells seen in the row and is used
												// as the column only when a cell has no reference.
												// Sparse rows omit empty cells, so a present
												// reference overrides it.
												if (nIdx < nMaxColumns)
												{
													int iRealIdx = nIdx;

													if (c.CellReference != null)
													{
														string sCellRef = c.CellReference.ToString()!;

														if (sCellRef.Length > 0)
														{
															// The column from all the reference's letters: A = 0, Z = 25, AA = 26, ...
															iRealIdx = -1;
															// Example: for "AB12", A gives (-1+1)*26+0 = 0, B
															// gives (0+1)*26+1 = 27, and the loop stops at the
															// digit. Columns at or beyond nNumberOfColumns are
															// then dropped.
															for (int nPos = 0; nPos < sCellRef.Length && Char.IsLetter(sCellRef[nPos]); nPos++)
																iRealIdx = (iRealIdx + 1) * 26 + (sCellRef[nPos] - 'A');
														}
													}

													if (iRealIdx < nNumberOfColumns)
													{
														CellArray[iRealIdx] = cellValue.Trim();
													}

													nIdx++;
												}

											}

										}
										while (reader.ReadNextSibling());       // Next cell in the row
										nIdx = 0;

										// When ibSkipRecWithNoEMail is nonzero, a row with an
										// empty field-1 column is not written, although nRowCount
										// still advances.
										bValidEMailAddress = true;
										if (ibSkipRecWithNoEMail != 0)
										{
											if (CellArray[(cIndex_ExcelSheet[1] - 1)].Length == 0)
											{
												bValidEMailAddress = false;
											}
										}

										// Only the first row gets this check: it is not written
										// when its field-1 value is non-empty and has no "@", and
										// numbering then starts with the next written row.
										if (nRowCount == 1)
										{
											sEMailAddress = "";
											if (cIndex_ExcelSheet[1] > 0)
												sEMailAddress = CellArray[cIndex_ExcelSheet[1] - 1];

											if (sEMailAddress.Length > 0 && sEMailAddress.IndexOf("@") < 0)
											{
												bValidEMailAddress = false;
											}
										}

										if (bValidEMailAddress == true)
										{
											Data.WriteLine("#" + nRecCount);

											sFirstName = "";
											sLastName = "";
											if (NameHandling.MustSplitName(ref cIndex_ExcelSheet, ref CellArray) == true)
											{
												NameHandling.PickFirstAndLastName(CellArray[cIndex_ExcelSheet[2] - 1], ref sFirstName, ref sLastName);
											}
											else
											{
												if (cIndex_ExcelSheet[2] > 0)
													sFirstName = CellArray[cIndex_ExcelSheet[2] - 1];

												if (cIndex_ExcelSheet[3] > 0)
													sLastName = CellArray[cIndex_ExcelSheet[3] - 1];
											}

											// Each record gets exactly 45 value lines in field
											// order, and an unmapped field still gets a bare "!"
											// line so that positions stay fixed. Fields 2 and 3
											// use the names derived above, and tabs are stripped
											// from every value.
											for (int nCIndex = 1; nCIndex <= 45; nCIndex++)
											{
												if (cIndex_ExcelSheet[nCIndex] > 0)
												{
													if (nCIndex == 2 || nCIndex == 3)
													{
														if (nCIndex == 2)
															Data.WriteLine("!" + sFirstName.Trim().Replace("\t", ""));

														if (nCIndex == 3)
															Data.WriteLine("!" + sLastName.Trim().Replace("\t", ""));
													}
													else
													{
														if (cIndex_ExcelSheet[nCIndex] > 0)
														{
															Data.WriteLine("!" + CellArray[cIndex_ExcelSheet[nCIndex] - 1].Trim().Replace("\t", ""));
														}
														else
														{
															Data.WriteLine("!");
														}
													}
												}
												else
												{
													Data.WriteLine("!");
												}
											}

											nRecCount++;
										}

										nRowCount++;
									}
								}
							}

							Data.WriteLine("###");
						}
					}
					WriteStatusToRegistry(0, "OK", 0);
					return (-1);
				}
				// nErrPoint is 1 here, because the input check is the only step reached.
				WriteStatusToRegistry(2, "File not found!", nErrPoint);
				return (0);
			}
			catch (Exception ex)
			{
				WriteStatusToRegistry(0, ex.Message, nErrPoint);
			}
			return (0);
		}



		/// <summary>
		/// Passes the path to Process.Start without a try block, so no status is written and
		/// exceptions reach the caller.
		/// </summary>
		[ComVisible(true)]
		public void
			OpenExcelFile(
				string  sExcelFile)
		{
			System.Diagnostics.Process.Start(sExcelFile);
		}



		[ComVisible(true)]
		public int
			CreateSummaryReport(
				string  sDataFile,
				string  sExcelFile,
				string  sExcelSheetName,
				string  sLanguage)
		{
			// Returns SummaryReport.MakeSummaryReport's result unchanged.
			int iRetVal = SummaryReport.MakeSummaryReport(
					sDataFile,
					sExcelFile,
					sExcelSheetName,
					sLanguage);

			return (iRetVal);
		}
	}
}
