using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A level's map file: each tile prefab by name with the places it stands.
/// </summary>
[Serializable]
public class MapData
{
    public List<ObjectData> tiles = new List<ObjectData>();
}

[Serializable]
public class ObjectData
{
    public string name;
    public List<PosObject> posObject = new List<PosObject>();
}
