/*
 * Splits a full name into first and last parts at single spaces, and checks whether a row's
 * first-name and last-name columns hold the same text. PickFirstAndLastName returns its results
 * through ref strings, while MustSplitName reads column positions from an index array into a row
 * of cells.
 */
using System;

using m = System.String;       // MultiMailer-variable type

namespace CylaVel
{
    public static class NameHandling
    {
        public static void
            PickFirstAndLastName(
                string sName,
                ref m sFirstName,
                ref m sLastName)
        {
            // Both outputs start empty, so a name of five or more space-separated parts yields two
            // empty strings.
            sFirstName = "";
            sLastName = "";

            char[] delimiterChars = { ' ' };

            // Repeated spaces produce empty items that still count toward iNameItems.
            string[] sarrCellArray = sName.Split(delimiterChars);
            int iNameItems = sarrCellArray.Length;

            if (iNameItems == 1)
            {
                sFirstName = sName;
            }

            if (iNameItems == 2)
            {
                sFirstName = sarrCellArray[0];
                sLastName = sarrCellArray[1];
            }

            if (iNameItems == 3)
            {
                // A lowercase particle in the middle goes to the surname, so "X von Y" gives "X"
                // and "von Y"; otherwise the middle word joins the first name.
                if (sarrCellArray[1] == "von"
                || sarrCellArray[1] == "af"
                || sarrCellArray[1] == "bin"
                || sarrCellArray[1] == "van"
                || sarrCellArray[1] == "la"
                || sarrCellArray[1] == "le"
                || sarrCellArray[1] == "du"
                || sarrCellArray[1] == "da"
                || sarrCellArray[1] == "de"
                )
                {
                    sFirstName = sarrCellArray[0];
                    sLastName = sarrCellArray[1] + " " + sarrCellArray[2];
                }
                else
                {
                    sFirstName = sarrCellArray[0] + " " + sarrCellArray[1];
                    sLastName = sarrCellArray[2];
                }
            }

            if (iNameItems == 4)
            {
                sFirstName = sarrCellArray[0] + " " + sarrCellArray[1];
                sLastName = sarrCellArray[2] + " " + sarrCellArray[3];
            }
        }


     
        public static Boolean
            MustSplitName(
                ref int[] cIndex_ExcelSheet,
                    ref m[] sCellArray)
        {
            // Slots 2 and 3 hold 1-based column positions, and zero or less means the column is
            // absent.
            int ixFirstName = cIndex_ExcelSheet[2];
            m sFirstName = "";

            if (ixFirstName > 0)
                sFirstName = sCellArray[ixFirstName - 1];

            int ixLastName = cIndex_ExcelSheet[3];
            m sLastName = "";

            if (ixLastName > 0)
                sLastName = sCellArray[ixLastName - 1];

            // True only when both columns exist and hold identical non-empty text.
            if (ixFirstName > 0
            &&  ixLastName > 0
            &&  sFirstName.Length > 0
            &&  sLastName.Length > 0
            &&  sFirstName == sLastName)
            {
                return (true);
            }
            return (false);
        }
    }
}
