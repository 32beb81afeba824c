/*
 * Plain record classes with public fields and no behaviour, one per kind of table row: avatars,
 * boosters, chest gifts, hole sizes, levels, progress, quests, hole skins and themes. Nothing here
 * parses or checks values, so any field left unset keeps its C# default, such as null for strings
 * or zero for numbers.
 */
using UnityEngine;

public class CSVAvatarData
{
    public string ID;
    public string IMG_URL;
    public int PRICE;
}

public class CSVBoosterData
{
    public string ID;
    public string URLSprite;
    public string URLPrefab;
}

public class CSVGift
{
    public int StarChest;   
    public int LevelChest;
}

public class CSVHoleData
{
    public int Size;
    public float Scale;
    public float Speed;
    public int ExpToUpSize;
}

public class CSVLevelData
{
    public int Level;
    public string URLMap;
    public string URLLevel;
    public int Coin;
    public float Time;
    public int Difficulty;
    public string Theme;
}
public class CSVProgress
{
    public int Level;
    public int Amount;
}

public class CSVQuestData
{
    public int ID;
    public string NameTypeQuest;
    public string TextQuest;
    public int Amount;   
}

public class CSVSkinHole
{
    public string ID;
    public string Name;
    public int Price;
    public string URL_Prefab;
    public string URL_SpritePreview;
}

public class CSVThemeData
{
    public string ID;
    public string Name;
    public string URLPreview;
}
