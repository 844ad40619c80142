/// <summary>
/// 主题项的类型：Image 颜色、Image 贴图、Text 颜色、Button 常态颜色
/// </summary>
public enum ThemeType
{
    Color,
    Material,
    TextColor,
    ButtonColor,
}
