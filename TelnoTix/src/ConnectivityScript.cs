/*
 * Base for every connection point. SetupCollider gives each subclass its type, layer and box
 * collider in one step, and SetLayer moves the object between its own layer and layer 30.
 * ShowDebug and HideDebug add and remove text labels. The layers of a matching pair differ only in
 * the lowest bit, so subclasses find the opposite layer with XOR 1.
 */
using UnityEngine;

// 连接类型，名字同 LDD 的连接元素
public enum ConnectivityType
{
    Field,
    /// <summary>
    /// An alias with the same value as Field.
    /// </summary>
    Custom2DField = Field,
    Axel,
    Hinge,
    Ball,
    Fixed,
}

// 积木上的一个连接点（子物体，带 BoxCollider，按类型和凹凸放在各自的层）
public abstract class ConnectivityScript : MonoBehaviour
{
    public ConnectivityType Type { get; set; }
    public BlockInstance Block;
    // 自身的层：凸面在偶数层，对面的凹面在下一层
    public int Layer;
    // 没有被其它积木占用
    public bool IsOpen = true;

    // 位姿搜索中，当前候选位置已啮合的点数
    public float Comfortable { get; set; }

    public bool IsComfortable()
    {
        return Comfortable > 0;
    }

    public void Active()
    {
        SetLayer();
    }

    public virtual void SetLayer(bool a = false)
    {
        // true：放到 30 层，连接检测不再命中
        gameObject.layer = a ? 30 : Layer;
    }

    public virtual void ShowDebug()
    {
        HideDebug();
        GameObject label = (GameObject)Instantiate(Resources.Load("PrefabText_Clone_text"));
        // The label is the first letter of the type plus the layer, for example A12 for an axle on
        // layer 12.
        label.GetComponent<TextMesh>().text = Type.ToString().Substring(0, 1) + Layer;
        label.transform.parent = transform;
        label.transform.localPosition = Vector3.zero;
        label.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
    }

    public virtual void HideDebug()
    {
        foreach (var label in GetComponentsInChildren<TextMesh>())
        {
            Destroy(label.gameObject);
        }
    }

    // 子类 Setup 的公共部分：类型、层、碰撞体
    protected void SetupCollider(ConnectivityType type, int layer, Vector3 center, Vector3 size, bool debug = true)
    {
        Type = type;
        Layer = layer;
        // Reuses an existing collider, so calling Setup again does not add a second box.
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null)
        {
            box = gameObject.AddComponent<BoxCollider>();
        }
        box.center = center;
        box.size = size;
        SetLayer();

        // The probe copy passes false, so it never gets labels.
        if (debug && Global.ShowConnectiveData)
        {
            ShowDebug();
        }
    }
}
