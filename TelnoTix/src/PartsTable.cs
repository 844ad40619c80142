/*
 * Loads a CSV text asset into rows of four strings (ID, type ID, name, color) and searches them
 * linearly. Load or LoadCopy clears the shared list, refills it from CsvParser2 output and sets
 * the loaded flag. GetAt, NumRows and every Find method then read that list. Values stay strings,
 * so a type ID of "01" does not match a key of "1".
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class PartsTable
{
    public class Row
    {
        public string ID;
        public string TypeID;
        public string Name;
        public string Color;
    }

    private bool _isLoaded = false;
    /// <summary>
    /// Every loader and lookup works on this one list, and GetRowList returns it directly rather
    /// than a copy.
    /// </summary>
    private List<Row> _rowList = new List<Row>();

    // ロード済みかを返却します
    public bool IsLoaded()
    {
        return _isLoaded;
    }

    // 行のリストを返却します
    public List<Row> GetRowList()
    {
        return _rowList;
    }

    // CSVファイルをロードします。
    public void Load(TextAsset a_csv)
    {
        _rowList.Clear();

        // CSVを行列データに変換
        string[][] cells = CsvParser2.Parse(a_csv.text);

        // 一行目（ヘッダ行）を無視してインポート(for文の初期値がｉ＝１となっているところがポイントです。)
        for (int i = 1; i < cells.Length; i++)
        {
            Row rowData = new Row();

            // 0列目のデータ
            rowData.ID = cells[i][0];          // ID

            // 1列目のデータ
            rowData.TypeID = cells[i][1];  // 属性ID

            // 2列目のデータ
            rowData.Name = cells[i][2];  // 名称

            // 3列目のデータ
            rowData.Color = cells[i][3];  // 颜色

            _rowList.Add(rowData);
        }
        _isLoaded = true;
    }

    // 行数を返却します
    public int NumRows()
    {
        return _rowList.Count;
    }

    // 行を指定して返却します
    public Row GetAt(int a_index)
    {
        // Returns null once the index reaches the row count: with 5 rows, GetAt(4) is the last row
        // and GetAt(5) is null.
        if (_rowList.Count <= a_index)
            return null;
        return _rowList[a_index];
    }


    // key = 値 の行を検索します
    public Row Find_ID(string a_key)
    {
        return _rowList.Find(row => row.ID == a_key);
    }

    // key = 値 の行を検索します
    public List<Row> FindAll_ID(string a_key)
    {
        return _rowList.FindAll(row => row.ID == a_key);
    }


    // key = 値 の行を検索します
    public Row Find_TypeID(string a_key)
    {
        // Several parts can share a type ID, so this returns only the first in file order.
        // FindAll_TypeID returns all of them, or an empty list when none match.
        return _rowList.Find(row => row.TypeID == a_key);
    }

    // key = 値 の行を検索します
    public List<Row> FindAll_TypeID(string a_key)
    {
        return _rowList.FindAll(row => row.TypeID == a_key);
    }


    // key = 値 の行を検索します
    public Row Find_Name(string a_key)
    {
        return _rowList.Find(row => row.Name == a_key);
    }

    // key = 値 の行を検索します
    public List<Row> FindAll_Name(string a_key)
    {
        return _rowList.FindAll(row => row.Name == a_key);
    }


    // key = 値 の行を検索します
    public Row Find_Color(string a_key)
    {
        return _rowList.Find(row => row.Color == a_key);
    }

    // key = 値 の行を検索します
    public List<Row> FindAll_Color(string a_key)
    {
        return _rowList.FindAll(row => row.Color == a_key);
    }

    // CSVファイルをロードします。
    public void LoadCopy(TextAsset a_csv)
    {
        _rowList.Clear();

        // CSVを行列データに変換
        string[][] cells = CsvParser2.Parse(a_csv.text);

        // Unlike Load, this starts at row 0 with no header skip and visits every ninth row (0, 9,
        // 18, ...). ID comes from column 4, Name from column 6, and TypeID and Color both from
        // column 2, so each visited row needs at least seven cells.
        for (int i = 0; i < cells.Length; i += 9)
        {
            Row rowData = new Row();

            rowData.ID = cells[i][4];          // ID

            rowData.TypeID = cells[i][2];  // 属性ID

            rowData.Name = cells[i][6];  // 名称

            rowData.Color = cells[i][2];  // 颜色

            _rowList.Add(rowData);
        }
        _isLoaded = true;
    }

    // 行を指定して返却します
    public Row GetAtCopy(int a_index)
    {
        if (_rowList.Count <= a_index)
            return null;
        return _rowList[a_index];
    }

    // key = 値 の行を検索します
    public Row Find_IDCopy(string a_key)
    {
        return _rowList.Find(row => row.ID == a_key);
    }

    // key = 値 の行を検索します
    public List<Row> FindAll_IDCopy(string a_key)
    {
        return _rowList.FindAll(row => row.ID == a_key);
    }


    // key = 値 の行を検索します
    public Row Find_TypeIDCopy(string a_key)
    {
        return _rowList.Find(row => row.TypeID == a_key);
    }

    // key = 値 の行を検索します
    public List<Row> FindAll_TypeIDCopy(string a_key)
    {
        return _rowList.FindAll(row => row.TypeID == a_key);
    }


    // key = 値 の行を検索します
    public Row Find_NameCopy(string a_key)
    {
        return _rowList.Find(row => row.Name == a_key);
    }

    // key = 値 の行を検索します
    public List<Row> FindAll_NameCopy(string a_key)
    {
        return _rowList.FindAll(row => row.Name == a_key);
    }


    // key = 値 の行を検索します
    public Row Find_ColorCopy(string a_key)
    {
        return _rowList.Find(row => row.Color == a_key);
    }

    // key = 値 の行を検索します
    public List<Row> FindAll_ColorCopy(string a_key)
    {
        return _rowList.FindAll(row => row.Color == a_key);
    }
}
