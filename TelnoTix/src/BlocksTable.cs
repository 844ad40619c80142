using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the rows of one CSV table in file order, so every "first match" lookup returns the
/// earliest matching row.
/// </summary>
public class BlocksTable
{

	// Loaded flag
	private bool mLoaded = false;

	// Get loaded flag
	public bool IsLoaded()
	{
		// Set only after a Load finishes its loop. A later Load that throws partway does not reset
		// it, even though the rows were already cleared.
		return mLoaded;
	}

	// Table row class
	public class Row
	{
		/// <summary>
		/// Every column is kept as raw text, and numeric columns such as Angle, Weight and Order
		/// are never parsed. Lookups compare exact strings, so "10" and "10.0" do not match.
		/// </summary>
		public string ID;
		public string Name;
		public string LegoID;
		public string Key;
		public string Type;
		public string Angle;
		public string Weight;
		public string Order;
		public string Assemble;
		public string Hide;
	}

	// Row list (the data)
	private List<Row> mRows = new List<Row>();

	// Get list for manual iteration
	public List<Row> GetRowList()
	{
		// Returns the live list, not a copy. Edits by the caller change what the lookups see, and
		// the next Load clears it.
		return mRows;
	}

	// Load table
	public void Load(TextAsset csv_file)
	{
		// Clear table
		mRows.Clear();

		// Parse data
		string[][] grid = CsvParser2.Parse(csv_file.text);
		// Starts at 1 to skip the header row. Every data row needs at least 10 cells, or indexing
		// throws and leaves only the rows read before it. A file with only a header gives an empty
		// table that still counts as loaded.
		for (int i = 1; i < grid.Length; i++)
		{
			// Read row
			Row row = new Row();
			row.ID = grid[i][0];
			row.Name = grid[i][1];
			row.LegoID = grid[i][2];
			row.Key = grid[i][3];
			row.Type = grid[i][4];
			row.Angle = grid[i][5];
			row.Weight = grid[i][6];
			row.Order = grid[i][7];
			row.Assemble = grid[i][8];
			row.Hide = grid[i][9];
			mRows.Add(row);
		}

		// Loaded
		mLoaded = true;
	}

	// Get number of rows
	public int NumRows()
	{
		// Counts data rows only; the header is not included.
		return mRows.Count;
	}

	// Get a row
	public Row GetAt(int i)
	{
		// Only the upper bound is checked. An index at or past Count gives null, but a negative
		// index makes the list indexer throw.
		if (mRows.Count <= i)
			return null;
		return mRows[i];
	}

	// Search ID
	public Row Find_ID(string value)
	{
		// String == is ordinal and case-sensitive. Find gives null when nothing matches, while the
		// FindAll variants give an empty list.
		return mRows.Find(x => x.ID == value);
	}

	// Search all ID
	public List<Row> FindAll_ID(string value)
	{
		return mRows.FindAll(x => x.ID == value);
	}

	// Search Name
	public Row Find_Name(string value)
	{
		return mRows.Find(x => x.Name == value);
	}

	// Search all Name
	public List<Row> FindAll_Name(string value)
	{
		return mRows.FindAll(x => x.Name == value);
	}

	// Search LegoID
	public Row Find_LegoID(string value)
	{
		return mRows.Find(x => x.LegoID == value);
	}

	// Search all LegoID
	public List<Row> FindAll_LegoID(string value)
	{
		return mRows.FindAll(x => x.LegoID == value);
	}

	// Search Key
	public Row Find_Key(string value)
	{
		return mRows.Find(x => x.Key == value);
	}

	// Search all Key
	public List<Row> FindAll_Key(string value)
	{
		return mRows.FindAll(x => x.Key == value);
	}

	// Search Type
	public Row Find_Type(string value)
	{
		return mRows.Find(x => x.Type == value);
	}

	// Search all Type
	public List<Row> FindAll_Type(string value)
	{
		return mRows.FindAll(x => x.Type == value);
	}

	// Search Angle
	public Row Find_Angle(string value)
	{
		return mRows.Find(x => x.Angle == value);
	}

	// Search all Angle
	public List<Row> FindAll_Angle(string value)
	{
		return mRows.FindAll(x => x.Angle == value);
	}

	// Search Weight
	public Row Find_Weight(string value)
	{
		return mRows.Find(x => x.Weight == value);
	}

	// Search all Weight
	public List<Row> FindAll_Weight(string value)
	{
		return mRows.FindAll(x => x.Weight == value);
	}

	// Search Order
	public Row Find_Order(string value)
	{
		return mRows.Find(x => x.Order == value);
	}

	// Search all Order
	public List<Row> FindAll_Order(string value)
	{
		return mRows.FindAll(x => x.Order == value);
	}

	// Search Assemble
	public Row Find_Assemble(string value)
	{
		return mRows.Find(x => x.Assemble == value);
	}

	// Search all Assemble
	public List<Row> FindAll_Assemble(string value)
	{
		return mRows.FindAll(x => x.Assemble == value);
	}

	// Search Hide
	public Row Find_Hide(string value)
	{
		return mRows.Find(x => x.Hide == value);
	}

	// Search all Hide
	public List<Row> FindAll_Hide(string value)
	{
		return mRows.FindAll(x => x.Hide == value);
	}

	public void LoadCopy(TextAsset csv_file)
	{
		// Clear table
		mRows.Clear();

		// Parse data
		string[][] grid = CsvParser2.Parse(csv_file.text);
		for (int i = 6; i < grid.Length; i++)
		{
			// Read row
			Row row = new Row();
			row.ID = grid[i][6];
			row.Name = grid[i][1];
			row.LegoID = grid[i][0];
			row.Key = grid[i][1];
			row.Type = grid[i][6];
			row.Angle = grid[i][9];
			row.Weight = grid[i][1];
			row.Order = grid[i][4];
			row.Assemble = grid[i][8];
			row.Hide = grid[i][9];
			mRows.Add(row);
		}

		// Loaded
		mLoaded = true;
	}

	// Returns null if row is not found
	public Row GetAtCopy(int i)
	{
		// Same bounds rule as GetAt: too large gives null, negative throws.
		if (mRows.Count <= i)
			return null;
		return mRows[i];
	}

	// Returns the first one found, null if not found
	public Row Find_IDCopy(string value)
	{
		return mRows.Find(x => x.ID == value);
	}

	// Returns all found, an empty list if none
	public List<Row> FindAll_IDCopy(string value)
	{
		return mRows.FindAll(x => x.ID == value);
	}

	// Returns the first one found, null if not found
	public Row Find_NameCopy(string value)
	{
		return mRows.Find(x => x.Name == value);
	}

	// Returns all found, an empty list if none
	public List<Row> FindAll_NameCopy(string value)
	{
		return mRows.FindAll(x => x.Name == value);
	}

	// Returns the first one found, null if not found
	public Row Find_LegoIDCopy(string value)
	{
		return mRows.Find(x => x.LegoID == value);
	}

	// Returns all found, an empty list if none
	public List<Row> FindAll_LegoIDCopy(string value)
	{
		return mRows.FindAll(x => x.LegoID == value);
	}

	// Returns the first one found, null if not found
	public Row Find_KeyCopy(string value)
	{
		return mRows.Find(x => x.Key == value);
	}

	// Returns all found, an empty list if none
	public List<Row> FindAll_KeyCopy(string value)
	{
		return mRows.FindAll(x => x.Key == value);
	}

	// Returns the first one found, null if not found
	public Row Find_TypeCopy(string value)
	{
		return mRows.Find(x => x.Type == value);
	}

	// Returns all found, an empty list if none
	public List<Row> FindAll_TypeCopy(string value)
	{
		return mRows.FindAll(x => x.Type == value);
	}

	// Returns the first one found, null if not found
	public Row Find_AngleCopy(string value)
	{
		return mRows.Find(x => x.Angle == value);
	}

	// Returns all found, an empty list if none
	public List<Row> FindAll_AngleCopy(string value)
	{
		return mRows.FindAll(x => x.Angle == value);
	}

	// Returns the first one found, null if not found
	public Row Find_WeightCopy(string value)
	{
		return mRows.Find(x => x.Weight == value);
	}

	// Returns all found, an empty list if none
	public List<Row> FindAll_WeightCopy(string value)
	{
		return mRows.FindAll(x => x.Weight == value);
	}

	// Returns the first one found, null if not found
	public Row Find_OrderCopy(string value)
	{
		return mRows.Find(x => x.Order == value);
	}

	// Returns all found, an empty list if none
	public List<Row> FindAll_OrderCopy(string value)
	{
		return mRows.FindAll(x => x.Order == value);
	}

	// Returns the first one found, null if not found
	public Row Find_AssembleCopy(string value)
	{
		return mRows.Find(x => x.Assemble == value);
	}

	// Returns all found, an empty list if none
	public List<Row> FindAll_AssembleCopy(string value)
	{
		return mRows.FindAll(x => x.Assemble == value);
	}

	// Returns the first one found, null if not found
	public Row Find_HideCopy(string value)
	{
		return mRows.Find(x => x.Hide == value);
	}

	// Returns all found, an empty list if none
	public List<Row> FindAll_HideCopy(string value)
	{
		return mRows.FindAll(x => x.Hide == value);
	}

	/////////////////////////////////////////////////////////////////////
	/////////////////////////////////////////////////////////////////////
	///                                                               ///
	/// This class provides a way to create a CSV-formatted lookup    ///
	/// table, which can be loaded at run-time.                       ///
	///                                                               ///
	/////////////////////////////////////////////////////////////////////
}
