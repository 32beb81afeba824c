using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A level's item file: each item prefab by name with the places it stands and the exp it gives.
/// </summary>
[Serializable]
public class LevelData
{
    public List<ObjectData> objects = new List<ObjectData>();
}

[Serializable]
public class PosObject
{
    public Vector3 position;
    public Vector3 scale = Vector3.one;
    public Vector3 rotation;
    public int exp;
}
