/*
 * Stores rows as column-name-to-value maps; AddRow pairs each value with the column at the same
 * position, so Columns must be set before rows are added.
 */
using System;
using System.Collections.Generic;

public class DataTable
{
    public DataTable()
    {
        Columns = new List<string>();
        Rows = new List<DataRow>();
    }
    public List<string> Columns { get; set; }

    public List<DataRow> Rows { get; set; }

    // Add a row to the grid given its values
    public void AddRow(object[] values)
    {

        // A count mismatch throws before any row is built, so Rows never receives a partial row.
        if (values.Length != Columns.Count)
        {
            throw new IndexOutOfRangeException("The number of values in the row must match the number of column");
        }

        DataRow row = new DataRow();

        for (int i = 0; i < values.Length; i++)
        {
            row[Columns[i]] = values[i];
        }

        Rows.Add(row);
    }

    public DataRow this[int row]
    {
        get { return Rows[row]; }
    }

}
