using System.IO;
using System.Text;

/// <summary>
/// Represents a row of a CSV file per RFC 4180. The header row in a spreadsheet is represented, and requires calling CsvFileReader.ReadRow(CsvRow) once to initialize.
/// </summary>
public class CsvRow : System.Collections.Generic.List<string>
{
	/// <summary>
	/// Contains the raw text from the last row read, including all commas and quotations per RFC 4180.
	/// </summary>
	public string LineText { get; set; }
}


/// <summary>
/// Reads one row at a time from a CSV file in compliance with RFC 4180
/// </summary>
public class CsvFileReader : StreamReader
{
	public CsvFileReader(string filename)
		: base(filename)
	{
	}

	/// <summary>
	/// Read a single CSV file row into <paramref name="row"/>
	/// </summary>
	public bool ReadRow(CsvRow row)
	{
		// A blank line counts as end of input, so reading also stops at the first empty line in
		// the file.
		row.LineText = ReadLine();
		if (string.IsNullOrEmpty(row.LineText))
			return false;

		int pos = 0;
		// This counts fields, not rows. The row object is reused, so existing slots are
		// overwritten and any extra ones are trimmed afterwards.
		int rows = 0;

		while (pos < row.LineText.Length)
		{
			string value;

			// Special handling for quoted field
			if (row.LineText[pos] == '"')
			{
				// Skip initial quote
				pos++;

				// Parse quoted value
				int start = pos;
				while (pos < row.LineText.Length)
				{
					// Test for quote character
					if (row.LineText[pos] == '"')
					{
						// Found one
						pos++;

						// If two quotes together, keep one
						// Otherwise, indicates end of value
						if (pos >= row.LineText.Length || row.LineText[pos] != '"')
						{
							// Stepping back keeps pos on the closing quote so the substring
							// excludes it. The comma-skipping loop below then moves past it.
							pos--;
							break;
						}
					}
					pos++;
				}
				// An unterminated quote takes the field to the end of the line, because quoted
				// fields never span lines here.
				value = row.LineText.Substring(start, pos - start);
				// Doubled quotes inside a quoted field collapse to one, so the text "a""b" is read
				// as a"b.
				value = value.Replace("\"\"", "\"");
			}
			else
			{
				// Parse unquoted value
				int start = pos;
				while (pos < row.LineText.Length && row.LineText[pos] != ',')
					pos++;
				value = row.LineText.Substring(start, pos - start);
			}

			// Add field to list
			if (rows < row.Count)
				row[rows] = value;
			else
				row.Add(value);
			rows++;

			// Eat up to and including next comma
			while (pos < row.LineText.Length && row.LineText[pos] != ',')
				pos++;
			// A trailing comma ends the loop without adding a final empty field, so "a," reads as
			// one column.
			if (pos < row.LineText.Length && row.LineText[pos] == ',')
				pos++;
		}

		// Delete any unused items
		while (row.Count > rows)
			row.RemoveAt(rows);

		// Return true if any columns read
		return (row.Count > 0);
	}
}


/// <summary>
/// Writes rows to a CSV file in compliance with RFC 4180
/// </summary>
public class CsvFileWriter : StreamWriter
{
	public CsvFileWriter(string filename)
		: base(filename)
	{
	}

	/// <summary>
	/// Writes a single CSV file row comprised of <paramref name="row"/>
	/// </summary>
	public void WriteRow(CsvRow row)
	{
		StringBuilder builder = new StringBuilder();
		bool firstColumn = true;
		foreach (string value in row)
		{
			// Add separator if this isn't the first value
			if (!firstColumn)
				builder.Append(',');
			// Implement special handling for values that contain comma or quote
			// Enclose in quotes and double up any double quotes
			if (value.IndexOfAny(new char[] { '"', ',' }) != -1)
				builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
			else
				builder.Append(value);
			firstColumn = false;
		}
		// LineText is updated so the row reflects exactly what was written.
		row.LineText = builder.ToString();
		WriteLine(row.LineText);
	}
}
