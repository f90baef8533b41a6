using System;

namespace SmtpComponent_WordTagsCleaner
{

	/// <summary>
	/// Simplifies HTML produced by Word with plain string search and regular expressions, not a
	/// parser. The patterns expect Word's single-quoted style attributes.
	/// </summary>
	public static class WordTagsCleaner
	{

		/// <summary>
		/// Turns each &lt;span style='color:X'&gt;text&lt;/span&gt; into &lt;font
		/// color=X&gt;text&lt;/font&gt;. Each pass searches from the start again, and Replace swaps
		/// every copy of the same segment at once. One nested span is allowed: in "&lt;span
		/// style='color:red'&gt;a&lt;span&gt;b&lt;/span&gt;c&lt;/span&gt;" the inner close tag is
		/// skipped and the outer one ends the segment.
		/// </summary>
		private static string UpdateColorTags(string html)
		{
			int nIndex, nIndex_2, nIndex_3, nIndex_4, nIndex_5, nIndex_6;
			string sOldTag = "";
			string sNewTag = "";
			string s_MSO_Part = "";
			string sNewHTML = html;

			sNewHTML = sNewHTML.Replace("<span\r\nstyle='color:", "<span style='color:");

			//	Loop each <span style="color: and convert to <font color=
			nIndex = 0;
			while (nIndex >= 0)
			{
				//	Find <span style="color:
				nIndex = sNewHTML.IndexOf("<span style='color:");
				if (nIndex >= 0)
				{
					//	Find matching close tag ('</span>')
					nIndex_2 = sNewHTML.IndexOf("</span>", nIndex);

					//	Find a new open <span ... after the found index
					nIndex_3 = sNewHTML.IndexOf("<span", nIndex + 1);

					//	If found, find matching close tag ('</span>'), and skip one.....
					if ((nIndex_3 > nIndex) && (nIndex_3 < nIndex_2))
					{
						//	Skip one....
						nIndex_2 = sNewHTML.IndexOf("</span>", nIndex_3 + 1);
						//Skip one more...
						nIndex_2 = sNewHTML.IndexOf("</span>", nIndex_2 + 1);
					}

					//	No matching close tag, so leave this and the following spans as they are....
					if (nIndex_2 < 0)
					{
						// An unclosed span stops all work, so later color spans stay as they are.
						return sNewHTML;
					}

					//	Get the old tag and its 7 trailing characters: '</span>'...
					sOldTag = sNewHTML.Substring(nIndex, nIndex_2 - nIndex + 7);

					//	Convert '<span style="color:" => '<font color='
					sNewTag = sOldTag;
					sNewTag = sNewTag.Replace("<span style='color:", "<font color=");
					// This affects every "'>" in the segment, nested tags included.
					sNewTag = sNewTag.Replace("'>", ">");
					//  And replace the ending /spantag with a /fonttag
					sNewTag = sNewTag.Substring(0, sNewTag.Length - 7) + "</font>";

					//	Check if new font tag contain a ';mso', which indicate that a MSO attribute was included in the 
					//	font tag i.e. it shall be removed before working with the converted tag..
					nIndex_6 = sNewTag.IndexOf(";mso");
					// Cuts from ";mso" up to the first '>', e.g. "<font
					// color=red;mso-themecolor:text1>" becomes "<font color=red>".
					if (nIndex_6 > 0)
					{
						//	Yes, so get the actual part
						nIndex_5 = sNewTag.IndexOf(">");
						if (nIndex_5 > nIndex_6)
						{
							nIndex_4 = nIndex_5 - nIndex_6;
							if (nIndex_4 > 0)
							{
								s_MSO_Part = sNewTag.Substring(nIndex_6, nIndex_4);
								sNewTag = sNewTag.Replace(s_MSO_Part, "");
							}
						}
					}
					// Needed when the color was the last declaration coming from the size or
					// family pass: "red''>" becomes "red'>" above and "red>" here.
					sNewTag = sNewTag.Replace("'>", ">");
					// Strips the nested spans and style attributes inside the segment; the new
					// font tag is kept.
					sNewTag = DoSomeCleaning(sNewTag);
					//	Replace the old tag with the new one...
					sNewHTML = sNewHTML.Replace(sOldTag, sNewTag);
					}
					else
				{
					//	No more spans tags found, so update sbHtml with new values and exit the loop....
					return sNewHTML;
				}
			}
			return sNewHTML;
		}

		/// <summary>
		/// Shrinks an opening span whose style starts with font-size to its color declaration only,
		/// so UpdateColorTags can find it. For example, "&lt;span
		/// style='font-size:10pt;color:red;mso-x:y'&gt;" becomes "&lt;span style='color:red'&gt;".
		/// Spans without ";color:" are kept.
		/// </summary>
		private static string ConvertFontSizeTagToColorTag(string html)
		{
			int nColorStart = 0;
            int nRangeIndex;
            int nIndex;
			int nIndex_EndTag;
			int nColorLength;

			string sOldTag;
			string sColorTag;
			string sFinalColorTag;

			string sNewHTML = html;
			
			sNewHTML = sNewHTML.Replace("<span\r\nstyle='font-size:", "<span style='font-size:");

			//	Loop each <span style="font-size..." and find any ';color:' tags
			nIndex = 0;
			while (nIndex >= 0)
			{
				//	Find <span style='font-size:
				nIndex = sNewHTML.IndexOf("<span style='font-size:", nIndex);
				if (nIndex >= 0)
				{
					nIndex_EndTag = sNewHTML.IndexOf(">", nIndex);

					//	Get the tag size  ("<span style='font-size:" )
					sOldTag = sNewHTML.Substring(nIndex, nIndex_EndTag - nIndex + 1);

					//	Find index for color:
					nColorStart = sOldTag.IndexOf(";color:");
					// The tag starts with "<span", so a match is never at 0.
					if (nColorStart > 0)
					{
						nColorStart = nColorStart + 1;

						// The +1 above skips the ';' and the +6 here skips "color:". The scan
						// stops at the next ';' or at the closing '>', which is the last character
						// of the tag.
						nRangeIndex = nColorStart + 6;
						for (; nRangeIndex <= nIndex_EndTag; nRangeIndex++)
						{
							//	Break when end of color...
							if (sOldTag[nRangeIndex] == ';' || sOldTag[nRangeIndex] == '>')
							{
								break;
							}							
						}
						nColorLength = nRangeIndex - nColorStart;

						//	Get our sub Color tag...
						sColorTag = sOldTag.Substring(nColorStart, nColorLength);

						//	Build new String tag...
						sFinalColorTag = "<span style='" + sColorTag + "'>";

						//	Replace them...
						sNewHTML = sNewHTML.Replace(sOldTag, sFinalColorTag);
					}

					// Moves past this tag so a span without a color is not found again.
					nIndex++;
				}
				else
				{
					//	No more spans tags found, so update sbHtml with new values and exit the loop....
					return sNewHTML;
				}
			}

			return sNewHTML;
		}


        /// <summary>
        /// Same conversion for spans whose style starts with font-family.
        /// </summary>
        private static string ConvertFontFamilyTagToColorTag(string html)
        {
            int nColorStart = 0;
            int nRangeIndex;
            int nIndex;
            int nIndex_EndTag;
            int nColorLength;

            string sOldTag;
            string sColorTag;
            string sFinalColorTag;

            string sNewHTML = html;

            sNewHTML = sNewHTML.Replace("<span\r\nstyle='font-family:", "<span style='font-family:");

            //	Loop each <span style="font-family..." and find any ';color:' tags
            nIndex = 0;
            while (nIndex >= 0)
            {
                //	Find <span style="family:
                nIndex = sNewHTML.IndexOf("<span style='font-family:", nIndex);
                if (nIndex >= 0)
                {
                    nIndex_EndTag = sNewHTML.IndexOf(">", nIndex);

                    //	Get the tag string  ("<span style='font-family:" )
                    sOldTag = sNewHTML.Substring(nIndex, nIndex_EndTag - nIndex + 1);

                    //	Find index for color:
                    nColorStart = sOldTag.IndexOf(";color:");
                    if (nColorStart > 0)
                    {
                        nColorStart = nColorStart + 1;

                        nRangeIndex = nColorStart + 6;
                        for (; nRangeIndex <= nIndex_EndTag; nRangeIndex++)
                        {
                            //	Break when end of color...
                            if (sOldTag[nRangeIndex] == ';' || sOldTag[nRangeIndex] == '>')
                            {
                                break;
                            }
                        }
                        nColorLength = nRangeIndex - nColorStart;

                        //	Get our sub Color tag...
                        sColorTag = sOldTag.Substring(nColorStart, nColorLength);

                        //	Build new String tag...
                        sFinalColorTag = "<span style='" + sColorTag + "'>";

                        //	Replace them...
                        sNewHTML = sNewHTML.Replace(sOldTag, sFinalColorTag);
                    }

                    nIndex++;
                }
                else
                {
                    //	No more spans tags found, so update sbHtml with new values and exit the loop....
                    return sNewHTML;
                }
            }

            return sNewHTML;
        }




        /// <summary>
        /// Patterns run in this order, ignoring case. Comments go first, so tags inside them vanish
        /// with them. Every style attribute and every span tag is removed, so colors survive only
        /// as &lt;font color=...&gt;.
        /// </summary>
        private static string DoSomeCleaning(string html)
		{
			System.Collections.Specialized.StringCollection tags = new System.Collections.Specialized.StringCollection();

			tags.Add("<!--(\\w|\\W)+?-->");
			tags.Add("<title>(\\w|\\W)+?</title>");
			tags.Add("\\s?class=\\w+");
			tags.Add("\\s+style='[^']+'");
			tags.Add("<(meta|link|/?o:|/?style|/?div|/?st\\d|/?head|/?html|body|/?body|/?span|!\\[)[^>]*?>");
			// Drops tags wrapped around a lone &nbsp;, e.g. "<p><b>&nbsp;</b></p>".
			tags.Add("(<[^>]+>)+&nbsp;(</\\w+>)+");
			tags.Add("\\s+v:\\w+=\"[^\"]+\"");
			tags.Add("(\\n\\r){2,}");

			foreach(string tag in tags)
			{
				html = System.Text.RegularExpressions.Regex.Replace(html, tag, "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}

			return html;
		}


		public static string CleanHtml(string sHTML)
		{
			string htmlResult;

			// Line breaks become spaces first, so tags Word split over lines, such as
			// "<span\r\nstyle=", match the single-line patterns below.
			htmlResult = sHTML.Replace("\r\n", " ").Replace("\r"," ").Replace("\n", " ");

			//	But update first with different styles, note that the order is changed somewhat...)
			htmlResult = htmlResult.Replace("<bstyle='mso-bidi-font-weight:normal'>", "<b>");
			htmlResult = htmlResult.Replace("<b style='mso-bidi-font-weight:normal'>", "<b>");
			htmlResult = htmlResult.Replace("<bstyle='mso-bidi-font-weight: normal'>", "<b>");
			htmlResult = htmlResult.Replace("<b style='mso-bidi-font-weight: normal'>", "<b>");
			htmlResult = htmlResult.Replace("<istyle='mso-bidi-font-weight:normal'>", "<i>");
			htmlResult = htmlResult.Replace("<i style='mso-bidi-font-weight:normal'>", "<i>");
			htmlResult = htmlResult.Replace("<istyle='mso-bidi-font-weight: normal'>", "<i>");
			htmlResult = htmlResult.Replace("<i style='mso-bidi-font-weight: normal'>", "<i>");

			htmlResult = htmlResult.Replace("<bstyle='mso-bidi-font-style:normal'>", "<b>");
			htmlResult = htmlResult.Replace("<b style='mso-bidi-font-style:normal'>", "<b>");
			htmlResult = htmlResult.Replace("<bstyle='mso-bidi-font-style: normal'>", "<b>");
			htmlResult = htmlResult.Replace("<b style='mso-bidi-font-style: normal'>", "<b>");
			htmlResult = htmlResult.Replace("<istyle='mso-bidi-font-style:normal'>", "<i>");
			htmlResult = htmlResult.Replace("<i style='mso-bidi-font-style:normal'>", "<i>");
			htmlResult = htmlResult.Replace("<istyle='mso-bidi-font-style: normal'>", "<i>");
			htmlResult = htmlResult.Replace("<i style='mso-bidi-font-style: normal'>", "<i>");

			//	Line breaks...
			htmlResult = htmlResult.Replace("<brmso-special-character:line-break>", "");
			htmlResult = htmlResult.Replace("<br mso-special-character:line-break>", "");
			htmlResult = htmlResult.Replace("</brmso-special-character:line-break>", "");
			htmlResult = htmlResult.Replace("</br mso-special-character:line-break>", "");			
			
			// Family and size spans are reduced before the color pass, which only sees spans
			// starting with color. Style attributes are removed last.
			return DoSomeCleaning(UpdateColorTags(ConvertFontSizeTagToColorTag(ConvertFontFamilyTagToColorTag(htmlResult)))).Replace("<brmso-special-character:line-break>", "").Replace("<br mso-special-character:line-break>", "").Replace("</brmso-special-character:line-break>", "").Replace("</br mso-special-character:line-break>", "");
		}

		/// <summary>
		/// Returns -1 when a Word marker is found and 0 otherwise. The search is case-sensitive,
		/// and a null string throws.
		/// </summary>
		public static int HtmlContainsWordTags(string sHTML)
		{
			//	Check for different Word Tags in text body
			if (sHTML.IndexOf("class=MsoNormal") >= 0)
			{
				return -1;
			}

			if (sHTML.IndexOf("style='mso-bidi") >= 0)
			{
				return -1;
			}

			if (sHTML.IndexOf("style='mso-special-character") >= 0)
			{
				return -1;
			}

			return 0;
		}

	}	// End class WordTagsCleaner

}
