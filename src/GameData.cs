using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Game tables read from StreamingAssets: level rows keyed by level, hole rows in size order.
/// </summary>
public class GameData : MonoBehaviour
{
    public int m_currentLevel = 1;
    public Dictionary<int, CSVLevelData> cSVLevelData = new Dictionary<int, CSVLevelData>();
    public List<CSVHoleData> cSVHoleDatas = new List<CSVHoleData>();

    private void Awake()
    {
        cSVLevelData = ReadCSV<CSVLevelData>("LevelData.csv").ToDictionary(row => row.Level);
        cSVHoleDatas = ReadCSV<CSVHoleData>("HoleData.csv");
    }

    /// <summary>
    /// The first line names the columns; each other line is one row, its values set on the fields
    /// of the same names.
    /// </summary>
    private static List<T> ReadCSV<T>(string fileName) where T : new()
    {
        string[] lines = File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, fileName))
            .Where(line => line.Trim().Length > 0).ToArray();
        FieldInfo[] columns = lines[0].Split(',').Select(name => typeof(T).GetField(name.Trim())).ToArray();
        List<T> rows = new List<T>();
        foreach (string line in lines.Skip(1))
        {
            T row = new T();
            string[] values = line.Split(',');
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i]?.SetValue(row, Convert.ChangeType(values[i].Trim(), columns[i].FieldType, CultureInfo.InvariantCulture));
            }
            rows.Add(row);
        }
        return rows;
    }
}
