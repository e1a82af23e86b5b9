using System.Collections.Generic;

/// <summary>
/// DataRow - A Dictionary of columns and the associated value in a row in a DataTable
/// </summary>
public class DataRow : Dictionary<string, object>
{
    public DataRow()
    {
    }

    /// <summary>
    /// Hides the Dictionary indexer: reading a missing column returns null instead of throwing, and
    /// writing adds or overwrites. Applies only when accessed as a DataRow.
    /// </summary>
    public new object this[string column]
    {
        get
        {
            if (this.ContainsKey(column))
            {
                return base[column];
            }
            return null;
        }
        set
        {
            if (this.ContainsKey(column))
            {
                base[column] = value;
            }
            else
            {
                this.Add(column, value);
            }
        }
    }

}
