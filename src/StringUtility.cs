/*
 * Holds static string helpers for display. They cover a rough width count that treats characters
 * from U+0391 upward as two units, and truncation to such a width. They also strip UTF-16
 * surrogate pairs, encode numbers in base 62, and lay text out one character per line.
 */
using System;
using System.Text;

public class StringUtility
{
    public static bool IsChinese(char ch)
    {
        // This single range counts Greek, CJK, full-width forms and every other code unit in
        // between, surrogates included, as two units.
        if (ch >= 0x391 && ch <= 0xFFE5)
        {
            return true;
        }
        return false;
    }

    public static int GetByteLength(char ch)
    {
        if(IsChinese(ch))
        {
            return 2;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// 计算字符串的字节数
    /// </summary>
    /// <returns>字节数</returns>
    public static int CalculateStringByteLen(string str)
    {
        int byteLen = 0;
        for (int i = 0; i < str.Length; i++)
        {
            byteLen += GetByteLength(str[i]);
        }
        return byteLen;
    }

    public static string GetStringOfVaildByteLen(string str, int byteLengthLimit)
    {
        if(byteLengthLimit <= 0 || StringUtility.CalculateStringByteLen(str) <= byteLengthLimit)
        {
            return str;
        }
        // Characters are removed from the end one at a time until the width fits. For example,
        // "ab中文" (width 6) with a limit of 4 becomes "ab中".
        string strTemp = str.Substring(0, str.Length - 1);
        while (StringUtility.CalculateStringByteLen(strTemp) > byteLengthLimit)
        {
            strTemp = strTemp.Substring(0, strTemp.Length - 1);
        }
        return strTemp;
    }

    public static bool IsFourByteUtf16(string str, int pos = 0)
    {
        if (string.IsNullOrEmpty(str))
        {
            return false;
        }

        //utf16 前2字节为高位代理，后2字节为低位代理

        var cH = str[pos];
        // A pair needs a high surrogate at pos followed by a low surrogate; a lone surrogate does
        // not count.
        if (0xD800 <= cH && cH <= 0xDBFF && str.Length > pos+1)
        {
            var cL = str[pos + 1];
            if (0xDC00 <= cL && cL <= 0xDFFF)
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsNullOrEmpty(string str)
    {
        if (str == null || str =="")
        {
            return true;
        }

        return false;
    }

    public static string RemoveFourByteUtf16(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return str;
        }

        var build = new StringBuilder();
        for (int i = 0; i < str.Length; ++i)
        {
            if (IsFourByteUtf16(str, i))
            {
                // This also skips the low surrogate, so the whole pair is dropped while unpaired
                // surrogates are kept.
                i++;
                continue;
            }
            build.Append(str[i]);
        }

        return build.ToString();
    }

    /// <summary>
    /// The 62 symbols give digits the values 0-9, a-z the values 10-35 and A-Z the values 36-61.
    /// </summary>
    static string chars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

    public static string ToCodeString(long number)
    {
        string code = "";

        // Zero and negative numbers give an empty string. For example, 125 = 2*62 + 1, which gives
        // "21".
        while(number > 0)
        {
            code = chars[(int)(number % chars.Length)] + code;
            number /= chars.Length;
        }

        return code;
    }

    public static long FromCodeString(string str)
    {
        long number = 0;

        for(int i=0; i<str.Length; ++i)
        {
            // This is the inverse of ToCodeString: "21" gives 2*62 + 1 = 125. A character outside
            // the 62 adds -1.
            number = number * chars.Length + chars.IndexOf(str[i]);
        }

        return number;
    }

    public static string ToVertical(string text)
    {
        string verticalText = "";
        for(int i=0; i<text.Length; ++i)
        {
            verticalText += text[i];
            // No newline follows the last character, so "abc" becomes three lines with no trailing
            // break.
            if(i != text.Length - 1)
            {
                verticalText += "\n";
            }
        }
        return verticalText;
    }
}
