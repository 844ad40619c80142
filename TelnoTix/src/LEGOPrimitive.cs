/*
 * Maps a primitive's XML definition for XmlSerializer. The root holds physics, bounding and
 * connectivity data. Connectivity lists arrays of axle, hinge, ball, fixed and 2D-field
 * connections, and each attribute maps to the field with the same name. Custom2DField also parses
 * its text grid the first time GetValue is called and reads later lookups from that cached array.
 */
using System;
using System.Xml.Serialization;

// LDD 零件定义文件 Primitives/<ID>.xml 的根节点
[Serializable]
[XmlRoot("LEGOPrimitive")]
public partial class LEGOPrimitive
{
    public LEGOPrimitivePhysicsAttributes PhysicsAttributes;
    public LEGOPrimitiveGeometryBounding GeometryBounding;
    public LEGOPrimitiveConnectivity Connectivity;
}

[Serializable]
[XmlType(AnonymousType = true)]
public partial class LEGOPrimitiveGeometryBounding
{
    public LEGOPrimitiveGeometryBoundingAABB AABB;
}

[Serializable]
[XmlType(AnonymousType = true)]
public partial class LEGOPrimitiveConnectivity
{
    /// <summary>
    /// XmlElement on an array maps repeated child elements directly, with no wrapper element.
    /// </summary>
    [XmlElement("Custom2DField")]
    public LEGOPrimitiveConnectivityCustom2DField[] Custom2DField;

    [XmlElement("Axel")]
    public LEGOPrimitiveConnectivityAxel[] Axel;

    [XmlElement("Hinge")]
    public LEGOPrimitiveConnectivityHinge[] Hinge;

    [XmlElement("Ball")]
    public LEGOPrimitiveConnectivityBall[] Ball;

    [XmlElement("Fixed")]
    public LEGOPrimitiveConnectivityFixed[] Fixed;
}

// 轴 / 轴孔：奇数 type 为轴，偶数为孔；沿局部 +Y 长 length
[Serializable]
[XmlType(AnonymousType = true)]
public partial class LEGOPrimitiveConnectivityAxel
{
    [XmlAttribute] public int type;
    [XmlAttribute] public float length;
    [XmlAttribute] public float ax;
    [XmlAttribute] public float ay;
    [XmlAttribute] public float az;
    [XmlAttribute] public float angle;
    [XmlAttribute] public float tx;
    [XmlAttribute] public float ty;
    [XmlAttribute] public float tz;
}

// 球 / 球窝：奇数 type 为球，偶数为窝，球 n 配窝 n-1
[Serializable]
[XmlType(AnonymousType = true)]
public partial class LEGOPrimitiveConnectivityBall
{
    [XmlAttribute] public int type;
    [XmlAttribute] public float ax;
    [XmlAttribute] public float ay;
    [XmlAttribute] public float az;
    [XmlAttribute] public float angle;
    [XmlAttribute] public float tx;
    [XmlAttribute] public float ty;
    [XmlAttribute] public float tz;
}

// 颗粒面：偶数 type 为颗粒（凸），奇数为底部的管孔（凹）。
// 文本为 (height+1) 行、每行 (width+1) 个点值，逗号或空白分隔，"a:b:c" 只取 a。
[Serializable]
[XmlType(AnonymousType = true)]
public partial class LEGOPrimitiveConnectivityCustom2DField
{
    // 点值：0 空，1 连接点（颗粒 / 承接颗粒的孔），2 堵塞（墙、管，颗粒不能落在这里）
    public const int Empty = 0, Point = 1, Blocked = 2;

    [XmlAttribute] public int type;
    [XmlAttribute] public int width;
    [XmlAttribute] public int height;
    [XmlAttribute] public float ax;
    [XmlAttribute] public float ay;
    [XmlAttribute] public float az;
    [XmlAttribute] public float angle;
    [XmlAttribute] public float tx;
    [XmlAttribute] public float ty;
    [XmlAttribute] public float tz;
    [XmlText] public string Value;

    /// <summary>
    /// Filled once from Value and then cached; changes to Value afterwards are not seen.
    /// </summary>
    FieldValue[] values;

    public FieldValue GetValue(int x, int z)
    {
        if (values == null)
        {
            // Entries are split on commas and whitespace, and only the part before the first ':'
            // is kept. int.Parse throws on any entry that is not numeric.
            string[] items = Value.Split(new[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            values = new FieldValue[items.Length];
            for (int i = 0; i < items.Length; i++)
                values[i] = new FieldValue { V1 = int.Parse(items[i].Split(':')[0]) };
        }
        // The grid is stored by rows, each width + 1 long. With width 4, (x 2, z 1) maps to 1 × 5
        // + 2 = 7.
        return values[z * (width + 1) + x];
    }

    // 颗粒格点（奇数行奇数列）有空缺
    public bool HaveHole
    {
        get
        {
            // Checks only odd rows and columns. Width 4 and height 2 test x 1 and 3 at z 1, which
            // is two points.
            for (int x = 1; x <= width; x += 2)
                for (int z = 1; z <= height; z += 2)
                    if (GetValue(x, z).V1 == Empty) return true;
            return false;
        }
    }
}

public class FieldValue
{
    public int V1 { get; set; }
}
