/*
 * Reads delimited text (tab by default) one logical line at a time and splits it into fields, with
 * double-quoted sections that may hold the separator, line breaks and doubled quotes. Load or init
 * stores the whole text; init also reads past the first four lines. Each parseLine call has
 * _getLine copy the next logical line from the current offset into mLine, then _parseLine splits
 * mLine into mRecords. mRecords, mLine and mCurOffset are shared state that each call overwrites
 * or advances, so the list from getRecords holds only the latest parsed line.
 */
using UnityEngine;
using System.Collections.Generic;

public class CsvParser
{
	/// <summary>
	/// One list reused for every line: _parseLine clears it before adding fields, so callers must
	/// copy what they keep.
	/// </summary>
	private List<string> mRecords = new List<string>();
	private string  mBuffer;
	/// <summary>
	/// Reads and discards four lines, returning false if the text ends before all four are read.
	/// </summary>
	public bool init(string pBuffer,char sep = '\t')
	{
		mBuffer = pBuffer;
		mFieldSep = sep;
		if(! _getLine())
		{
			return false;
		}
		if(! _getLine())
		{
			return false;
		}
		if(! _getLine())
		{
			return false;
		}
		if(! _getLine())
		{
			return false;
		}
		return true;
	}
	
	public void Load(string pBuffer, char sep = '\t')
	{
		mBuffer = pBuffer;
		mFieldSep = sep;
	}
	
	public bool parseLine()
	{
		if(! _getLine())
		{
			return false;
		}
		
		_parseLine();
		return true;
	}
	
	/// <summary>
	/// Returns mLine even when nothing was left to read, in which case it is the empty string.
	/// </summary>
	public string getLine()
	{
		_getLine();
		return mLine;
	}
	
	public List<string> getRecords()
	{
		return mRecords;
	}
	
	/// <summary>
	/// Copies characters from mCurOffset into mLine up to an unquoted line end and moves past it,
	/// so a quoted field may span lines. For "a\t\"x\ny\"\nb" the first line is a, tab, "x,
	/// newline, y" with its quotes kept. Returns false only when the buffer is used up and nothing
	/// was copied; an empty line still returns true.
	/// </summary>
	bool _getLine()
	{
		mLine = "";
		while(mCurOffset < mBuffer.Length)
		{
			if(mBuffer[mCurOffset] == '\"')  
			{
		        mLine += mBuffer[mCurOffset].ToString();
				mCurOffset++;
				while(mCurOffset < mBuffer.Length)  
				{
			       	if(mBuffer[mCurOffset] == '\"')  
			        {
			            // A doubled quote is copied as both characters and stays inside the
			            // quotes; a single quote closes the section and is then copied by the
			            // check below.
			            if(mCurOffset + 1 >= mBuffer.Length || mBuffer[mCurOffset + 1] != '\"')
			            {
			                break;
			            }
						else
						{
			                mLine += mBuffer[mCurOffset].ToString();
							mCurOffset++;
						}
					}
                    
					mLine += mBuffer[mCurOffset].ToString();
					mCurOffset++;
				}	
				// A quote that never closes runs to the end of the buffer, which ends the line.
				if(mCurOffset >= mBuffer.Length)
				{
					break;
				}
			}
			
			if(!_isEndOfLine(mBuffer[mCurOffset]))
			{
		        mLine += mBuffer[mCurOffset].ToString();
				mCurOffset++;
			}
			else
			{
				mCurOffset++;
				return true;
			}
		}
		
		return mLine==""?false:true;
	}

    /// <summary>
    /// A lone '\r' is not a line end. For "\r\n" the offset moves onto the '\n' so the caller's
    /// increment skips both.
    /// </summary>
    private bool _isEndOfLine(char c)
    {
        if (c == '\n')
        {
            return true;
        }
        else if (c == '\r' && mCurOffset < mBuffer.Length - 1 && mBuffer[mCurOffset + 1] == '\n')
        {
            mCurOffset++;
            return true;
        }

        return false;
    }

    private int mCurOffset;
    private char mFieldSep;
    private string mLine;
    void _parseLine()
	{
        // An empty line returns here before the clear, so mRecords keeps the previous line's
        // fields.
        if (mLine.Length == 0)
        {
            return;
        }

        int pos = 0;
        bool inQuotes = false;
        char c;
        int length = mLine.Length;
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        mRecords.Clear();
        // Scanning stops at a NUL character as well as at the end of the line.
        while (pos < length && mLine[pos] != 0)
        {
            c = mLine[pos];
            // A quote opens a quoted section only at the start of a field. For a\t"b""c"\t the
            // fields are a, b"c and an empty last field.
            if (!inQuotes && stringBuilder.Length == 0 && c == '"')
            {
                inQuotes = true;
            }
            else
            {
                if (inQuotes && c == '"')
                {
                    // 双引号转义
                    if (pos + 1 < length && mLine[pos + 1] == '"')
                    {
                        stringBuilder.Append(c);
                        pos++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    if (!inQuotes && c == mFieldSep)
                    {
                        mRecords.Add(stringBuilder.ToString());
                        stringBuilder = new System.Text.StringBuilder();
                    }
                    else
                    {
                        // 读完1行就直接返回
                        if (!inQuotes && (c == '\r' || c == '\n'))
                        {
                            mRecords.Add(stringBuilder.ToString());
                            return;
                        }

                        stringBuilder.Append(c);
                    }
                }
            }

            ++pos;
        }
        // The last field has no separator after it and is added here, so a line of n separators
        // gives n+1 fields.
        mRecords.Add(stringBuilder.ToString());
    }
}
