using System;
using Microsoft.Win32;


namespace SmtpComponent_StatusMessages
{

	/// <summary>
	/// Writes the outcome of a send as a fixed set of Status* values under the current user's key.
	/// Every writer sets all seven values, so nothing from an earlier result is left behind.
	/// </summary>
	public static class StatusMessage
	{
		public const int FILETYPE_BODY = 1;
		public const int FILETYPE_IMAGE = 2;
		public const int FILETYPE_ATTACHMENT = 3;

		/// <summary>
		/// True only for at least four characters made of three digits followed by a space, as in
		/// "550 mailbox unavailable". A multi-line reply such as "250-..." gives false.
		/// </summary>
		private static bool StartsWith3DigitResponseCode(string sMessage)
		{
			bool bDigit1, bDigit2, bDigit3, bDelim1;

			if (sMessage == null || sMessage.Length < 4)
			{
				return false;
			}

			bDigit1 = Char.IsDigit(sMessage, 0);
			bDigit2 = Char.IsDigit(sMessage, 1);
			bDigit3 = Char.IsDigit(sMessage, 2);
			bDelim1 = (sMessage[3] == ' ');

			return (bDigit1 & bDigit2 & bDigit3 & bDelim1);
		}


		/// <summary>
		/// Expects at least three characters, which callers ensure by checking
		/// StartsWith3DigitResponseCode first. Returns 0 when the three characters do not parse.
		/// </summary>
		private static int GetResponseCodeFromMessage(string sMessage)
		{
			string sResponseCode;
			Int32 nResponseCode = 0;

			sResponseCode = sMessage.Substring(0, 3);

			if (Int32.TryParse(sResponseCode, out nResponseCode))
			{
				return nResponseCode;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// A thread number above 0 is appended to every value name, e.g. 3 gives "Status3" and
		/// "Status_Code3". A thread number of 0 or less uses the bare names.
		/// </summary>
		public static void WriteSendStatusToRegistry_OK(Int32 nThreadNr)
		{
			string sThreadPart = "";
			if (nThreadNr > 0)
			{
				sThreadPart = nThreadNr.ToString();
			}

			// OpenSubKey does not create the key. If the key is absent, nothing is written and the
			// call returns quietly.
			RegistryKey generalkey = Registry.CurrentUser.OpenSubKey(@"Software\ZenveDex\MultiMailer\VerX\SendMailNET", true);
			if (generalkey != null)
			{
				generalkey.SetValue("Status" + sThreadPart, "COMPLETED!", RegistryValueKind.String);
				generalkey.SetValue("Status_Type" + sThreadPart, "", RegistryValueKind.String);
				generalkey.SetValue("Status_Message" + sThreadPart, "OK", RegistryValueKind.String);
				generalkey.SetValue("Status_Error_Details" + sThreadPart, "", RegistryValueKind.String);
				generalkey.SetValue("Status_Code" + sThreadPart, 0, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ServerResponseCode" + sThreadPart, 0, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ExtraInfo" + sThreadPart, "", RegistryValueKind.String);
				generalkey.Close();
			}
		}


		public static void WriteSendStatusToRegistry_Cancel(Int32 nThreadNr)
		{
			string sThreadPart = "";
			if (nThreadNr > 0)
			{
				sThreadPart = nThreadNr.ToString();
			}

			RegistryKey generalkey = Registry.CurrentUser.OpenSubKey(@"Software\ZenveDex\MultiMailer\VerX\SendMailNET", true);
			if (generalkey != null)
			{
				generalkey.SetValue("Status" + sThreadPart, "CANCELLED!", RegistryValueKind.String);
				generalkey.SetValue("Status_Type" + sThreadPart, "", RegistryValueKind.String);
				generalkey.SetValue("Status_Message" + sThreadPart, "Cancel", RegistryValueKind.String);
				generalkey.SetValue("Status_Error_Details" + sThreadPart, "", RegistryValueKind.String);
				generalkey.SetValue("Status_Code" + sThreadPart, 0, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ServerResponseCode" + sThreadPart, 0, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ExtraInfo" + sThreadPart, "", RegistryValueKind.String);
				generalkey.Close();
			}
		}


		/// <summary>
		/// sErrorMessage must not be null, since its Length is read. A non-empty message is stored
		/// unchanged. An empty one is replaced by a default text ending in " [20001]".
		/// </summary>
		public static void WriteSendStatusToRegistry_Error_SendMessageFailed(string sLanguage, string sErrorMessage, Int32 nThreadNr)
		{
			string sThreadPart = "";
			if (nThreadNr > 0)
			{
				sThreadPart = nThreadNr.ToString();
			}

			RegistryKey generalkey = Registry.CurrentUser.OpenSubKey(@"Software\ZenveDex\MultiMailer\VerX\SendMailNET", true);
			if (generalkey != null)
			{
				//  SendMessageFailed
				Int32 nErrorCode = 20001;
				string sMessage = "";
				if (sErrorMessage.Length > 0)
				{
					sMessage = sErrorMessage;
				}
				else
				{
					sMessage = "An error occurred when the delivery of the e-mail message started. Can not send!";
					// Only "SWE" selects Swedish. Every other language value, null included, gets
					// English.
					if (sLanguage == "SWE")
					{
						sMessage = "Ett fel inträffade när e-postmeddelandet skulle skickas. Kan inte skicka!";
					}
					sMessage = sMessage + " [" + nErrorCode.ToString() + "]";

				}

				generalkey.SetValue("Status" + sThreadPart, "FAILED!", RegistryValueKind.String);
				generalkey.SetValue("Status_Type" + sThreadPart, "SendMessageFailed", RegistryValueKind.String);
				generalkey.SetValue("Status_Message" + sThreadPart, sMessage, RegistryValueKind.String);
				generalkey.SetValue("Status_Error_Details" + sThreadPart, sErrorMessage, RegistryValueKind.String);
				generalkey.SetValue("Status_Code" + sThreadPart, nErrorCode, RegistryValueKind.DWord);
				// Reset to 0 first and overwritten only by a parsed code, so a code from an
				// earlier failure never remains.
				generalkey.SetValue("Status_ServerResponseCode" + sThreadPart, 0, RegistryValueKind.DWord);
				if (StartsWith3DigitResponseCode(sErrorMessage))
				{
					Int32 nResponseCode = GetResponseCodeFromMessage(sErrorMessage);

					// Keeps only 100 to 999. This drops the 0 from a failed parse and codes with a
					// leading zero such as "099".
					if (nResponseCode > 99 && nResponseCode < 1000)
					{
						generalkey.SetValue("Status_ServerResponseCode" + sThreadPart, nResponseCode, RegistryValueKind.DWord);
					}
				}

				generalkey.SetValue("Status_ExtraInfo" + sThreadPart, "", RegistryValueKind.String);
				generalkey.Close();
			}
		}

		/// <summary>
		/// The message is always the fixed text with " [20002]". The caller's text goes only to
		/// Status_Error_Details, so it may be empty but not null.
		/// </summary>
		public static void WriteSendStatusToRegistry_Error_BadMailAddress(string sLanguage, string sErrorMessage, Int32 nThreadNr)
		{
			string sThreadPart = "";
			if (nThreadNr > 0)
			{
				sThreadPart = nThreadNr.ToString();
			}

			RegistryKey generalkey = Registry.CurrentUser.OpenSubKey(@"Software\ZenveDex\MultiMailer\VerX\SendMailNET", true);
			if (generalkey != null)
			{
				Int32 nErrorCode = 20002;
				string sMessage = "Format error! The format of the e-mail address is bad. Can not send!";
				if (sLanguage == "SWE")
				{
					sMessage = "Formatfel! Formatet på e-postadressen är fel. Kan inte skicka!";
				}
				sMessage = sMessage + " [" + nErrorCode.ToString() + "]";

				generalkey.SetValue("Status" + sThreadPart, "FAILED!", RegistryValueKind.String);
				generalkey.SetValue("Status_Type" + sThreadPart, "FormatError", RegistryValueKind.String);
				generalkey.SetValue("Status_Message" + sThreadPart, sMessage, RegistryValueKind.String);
				generalkey.SetValue("Status_Error_Details" + sThreadPart, sErrorMessage, RegistryValueKind.String);
				generalkey.SetValue("Status_Code" + sThreadPart, nErrorCode, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ServerResponseCode" + sThreadPart, 0, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ExtraInfo" + sThreadPart, "BAD_MAIL_ADRESS", RegistryValueKind.String);
				generalkey.Close();
			}
		}

		public static void WriteSendStatusToRegistry_Error_ResponseException(string sLanguage, string sErrorMessage, Int32 nThreadNr)
		{
			string sThreadPart = "";
			if (nThreadNr > 0)
			{
				sThreadPart = nThreadNr.ToString();
			}

			RegistryKey generalkey = Registry.CurrentUser.OpenSubKey(@"Software\ZenveDex\MultiMailer\VerX\SendMailNET", true);
			if (generalkey != null)
			{
				Int32 nErrorCode = 20003;
				string sMessage = "";
				if (sErrorMessage.Length > 0)
				{
					sMessage = sErrorMessage;
				}
				else
				{
					sMessage = "An error occurred during the delivery of the e-mail message!";
					if (sLanguage == "SWE")
					{
						sMessage = "Ett fel inträffade när e-postmeddelandet skickades!";
					}
					sMessage = sMessage + " [" + nErrorCode.ToString() + "]";
				}


				generalkey.SetValue("Status" + sThreadPart, "FAILED!", RegistryValueKind.String);
				generalkey.SetValue("Status_Type" + sThreadPart, "ResponseException", RegistryValueKind.String);
				generalkey.SetValue("Status_Message" + sThreadPart, sMessage, RegistryValueKind.String);
				generalkey.SetValue("Status_Error_Details" + sThreadPart, sErrorMessage, RegistryValueKind.String);
				generalkey.SetValue("Status_Code" + sThreadPart, nErrorCode, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ServerResponseCode" + sThreadPart, 0, RegistryValueKind.DWord);

				if (StartsWith3DigitResponseCode(sErrorMessage))
				{
					Int32 nResponseCode = GetResponseCodeFromMessage(sErrorMessage);

					if (nResponseCode > 99 && nResponseCode < 1000)
					{
						generalkey.SetValue("Status_ServerResponseCode" + sThreadPart, nResponseCode, RegistryValueKind.DWord);
					}
				}


				generalkey.SetValue("Status_ExtraInfo" + sThreadPart, "", RegistryValueKind.String);
				generalkey.Close();
			}
		}

		//	Use a "-" instead of the "[nError]" to be able to show which functioon that had the issue...
		public static void WriteSendStatusToRegistry_Error_GeneralException(string sLanguage, string sErrorMessage, Int32 nErrorPoint, Int32 nThreadNr)
		{
			// The error point follows the code after a dash, and a non-empty error is quoted after
			// that. Point 7 with "timeout" gives "... [20004-7] ['timeout']".
			string sThreadPart = "";
			if (nThreadNr > 0)
			{
				sThreadPart = nThreadNr.ToString();
			}

			RegistryKey generalkey = Registry.CurrentUser.OpenSubKey(@"Software\ZenveDex\MultiMailer\VerX\SendMailNET", true);
			if (generalkey != null)
			{
				Int32 nErrorCode = 20004;
				string sMessage = "";

				sMessage = "An error occurred during the delivery of the e-mail message!";
				if (sLanguage == "SWE")
				{
					sMessage = "Ett fel inträffade när e-postmeddelandet skickades!";
				}

				sMessage = sMessage + " [" + nErrorCode.ToString() + "-" + nErrorPoint.ToString() + "]";
				if (sErrorMessage.Length > 0)
				{
					sMessage = sMessage + " ['" + sErrorMessage + "']";
				}


				generalkey.SetValue("Status" + sThreadPart, "FAILED!", RegistryValueKind.String);
				generalkey.SetValue("Status_Type" + sThreadPart, "GeneralException", RegistryValueKind.String);
				generalkey.SetValue("Status_Message" + sThreadPart, sMessage, RegistryValueKind.String);
				generalkey.SetValue("Status_Error_Details" + sThreadPart, sErrorMessage, RegistryValueKind.String);
				generalkey.SetValue("Status_Code" + sThreadPart, nErrorCode, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ServerResponseCode" + sThreadPart, 0, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ExtraInfo" + sThreadPart, "", RegistryValueKind.String);
				generalkey.Close();
			}
		}

		/// <summary>
		/// Status_Type is "FormatError" here, as for a bad address; only Status_Code 20005 tells
		/// them apart. No code is appended to the message.
		/// </summary>
		public static void WriteSendStatusToRegistry_FileError(string sLanguage, Int32 nTypeOfFile, Int32 nThreadNr)
		{
			string sThreadPart = "";
			if (nThreadNr > 0)
			{
				sThreadPart = nThreadNr.ToString();
			}

			RegistryKey generalkey = Registry.CurrentUser.OpenSubKey(@"Software\ZenveDex\MultiMailer\VerX\SendMailNET", true);
			if (generalkey != null)
			{
				Int32 nErrorCode = 20005;
				string sMessage = "File error! An error occurred when a file was handled. Type of file: ";
				if (sLanguage == "SWE")
				{
					sMessage = "Filfel! Ett fel inträffade när en fil hanterades. Typ av fil: ";
				}

				// The file type name is added only for "ENG" or "SWE". Any other language leaves
				// the English text ending in "Type of file: ". Values other than the three
				// FILETYPE constants give "unknown".
				if (nTypeOfFile == StatusMessage.FILETYPE_BODY)
				{
					if (sLanguage == "ENG")
					{
						sMessage = sMessage + "body text file";
					}
					if (sLanguage == "SWE")
					{
						sMessage = sMessage + "body text-fil";
					}
				}
				else if (nTypeOfFile == StatusMessage.FILETYPE_IMAGE)
				{
					if (sLanguage == "ENG")
					{
						sMessage = sMessage + "image file";
					}
					if (sLanguage == "SWE")
					{
						sMessage = sMessage + "bildfil";
					}
				}
				else if (nTypeOfFile == StatusMessage.FILETYPE_ATTACHMENT)
				{
					if (sLanguage == "ENG")
					{
						sMessage = sMessage + "attachment";
					}
					if (sLanguage == "SWE")
					{
						sMessage = sMessage + "bifogad fil";
					}
				}
				else
				{
					if (sLanguage == "ENG")
					{
						sMessage = sMessage + "unknown";
					}
					if (sLanguage == "SWE")
					{
						sMessage = sMessage + "okänd";
					}
				}


				generalkey.SetValue("Status" + sThreadPart, "FAILED!", RegistryValueKind.String);
				generalkey.SetValue("Status_Type" + sThreadPart, "FormatError", RegistryValueKind.String);
				generalkey.SetValue("Status_Message" + sThreadPart, sMessage, RegistryValueKind.String);
				generalkey.SetValue("Status_Error_Details" + sThreadPart, "", RegistryValueKind.String);
				generalkey.SetValue("Status_Code" + sThreadPart, nErrorCode, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ServerResponseCode" + sThreadPart, 0, RegistryValueKind.DWord);
				generalkey.SetValue("Status_ExtraInfo" + sThreadPart, "", RegistryValueKind.String);
				generalkey.Close();
			}
		}
	}
}
