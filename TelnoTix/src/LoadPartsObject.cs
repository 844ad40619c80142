/*
 * Defines serializable part and part-type records, and an asset type, creatable from Unity's
 * Create menu, that stores a list of parts.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
[Serializable]
public class Parts
{
    public int ID;//ID
    public int TypeID;//属性ID
    public string Name;//名称
    public Color Color;

}
[Serializable]
public class PartsTyep
{
    public int ID;//属性ID
    public string Name;//名称
    public List<Parts> PartsList;
}
[CreateAssetMenuAttribute(fileName = "parts.asset", menuName = "生成/零件配置文件")]

public class LoadPartsObject : ScriptableObject
{
    public List<Parts> PartsList;
}
