/// <summary>
/// 选择方式，顺序即 SingleSelectionTool 的切换顺序
/// </summary>
public enum SelectMode
{
    Normal,
    Single,
    Connectivity,
    Color,
    Shape,
    ColorAndShape,
}

/// <summary>
/// 包围盒高亮样式
/// </summary>
public enum BoundingState
{
    Selected,
    Connected,
}
