/*
 * Applies the current theme to one UI element. UiDatas is indexed by ThemeManager.CurrentTheme,
 * and that entry's ThemeType chooses what is set: the Image color, the Image sprite, the Text
 * color or the Button's normal color. It runs on Awake when SetOnAwake is on, on every OnEnable,
 * and whenever ThemeManager changes the theme.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Theme/Theme Script")]
public class Theme : MonoBehaviour
{
    public bool SetOnAwake = true;
    public System.Collections.Generic.List<UIdata> UiDatas = new System.Collections.Generic.List<UIdata>();

    void Awake()
    {
        if (SetOnAwake)
        {
            SetTheme();
        }
    }

    void OnEnable()
    {
        SetTheme();
    }

    public void SetTheme()
    {
        int _index = ThemeManager.CurrentTheme;

        // A theme index past the end of UiDatas leaves the element as it is; with two entries,
        // theme 2 changes nothing.
        if (_index >= UiDatas.Count)
        {
            return;
        }

        // Each ThemeType needs its matching component on this object.
        if (UiDatas[_index].ThemeType == ThemeType.Color)
        {
            Image _img = GetComponent<Image>();
            _img.color = UiDatas[_index].Color;
        }

        if (UiDatas[_index].ThemeType == ThemeType.Material)
        {
            Image _img = GetComponent<Image>();
            _img.sprite = UiDatas[_index].Sprite;
        }

        if (UiDatas[_index].ThemeType == ThemeType.TextColor)
        {
            Text _text = GetComponent<Text>();
            _text.color = UiDatas[_index].Color;
        }

        if (UiDatas[_index].ThemeType == ThemeType.ButtonColor)
        {
            var _btn = GetComponent<Button>();
            // ColorBlock is a struct, so it is copied out, changed and assigned back; assigning to
            // _btn.colors.normalColor directly would not compile.
            var _colors = _btn.colors;
            _colors.normalColor = UiDatas[_index].Color;
            _btn.colors = _colors;
        }


    }
    
    public void SetThemeCopy()
    {
        // Same steps and index check as SetTheme.
        int _index = ThemeManager.CurrentTheme;

        if (_index >= UiDatas.Count)
        {
            return;
        }

        if (UiDatas[_index].ThemeType == ThemeType.Color)
        {
            Image _img = GetComponent<Image>();
            _img.color = UiDatas[_index].Color;
        }

        if (UiDatas[_index].ThemeType == ThemeType.Material)
        {
            Image _img = GetComponent<Image>();
            _img.sprite = UiDatas[_index].Sprite;
        }

        if (UiDatas[_index].ThemeType == ThemeType.TextColor)
        {
            Text _text = GetComponent<Text>();
            _text.color = UiDatas[_index].Color;
        }

        if (UiDatas[_index].ThemeType == ThemeType.ButtonColor)
        {
            var _btn = GetComponent<Button>();
            var _colors = _btn.colors;
            _colors.normalColor = UiDatas[_index].Color;
            _btn.colors = _colors;
        }
    }
}

/// <summary>
/// One theme's look for an element; SetTheme uses only the field that matches ThemeType.
/// </summary>
[System.Serializable]
public class UIdata
{
    public string UI = string.Empty;
    public ThemeType ThemeType = ThemeType.Color;
    public Color Color = new Color(1, 1, 1, 1);
    public Sprite Sprite = null;
}
