/*
 * Turns a 1-based Excel column number into its letters; 0 or less gives an empty string.
 */
using System;

namespace Com.Garravik.MES.App
{
    class UtilTools
    {
        //Excel列号转列字母(1->A,27->AA)
        public static string strExlColChr(int col)
        {
            string strRes = "";
            while (col > 0)
            {
                // Decrementing first makes the digits run 1-26 instead of 0-25: 28 gives 'B' with
                // 1 left, then 'A', so the result is "AB".
                col--;
                strRes = Convert.ToChar(65 + col % 26).ToString() + strRes;
                col = col / 26;
            }
            return strRes;
        }
    }
}
