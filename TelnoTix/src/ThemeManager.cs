/*
 * Holds the selected theme index, saves it under the myTheme PlayerPrefs key and reapplies it to
 * every Theme component whenever it changes.
 */
using UnityEngine;

public static class ThemeManager
{
    public static int CurrentTheme {
        get => _currentTheme;
        set
        {
            _currentTheme = value;
            PlayerPrefs.SetInt("myTheme",value);
            PlayerPrefs.Save();
            SetThemeAll();
        } 
    }

    //启动时调用
    public static void SelectStartupTheme()
    {
        Debug.Log("选择主题");
        // Defaults to theme 0 when nothing is saved.
        int _count = PlayerPrefs.GetInt("myTheme",0);
        CurrentTheme = _count;
        Debug.Log("主题为 " + _count);
    }


    public static void SetThemeAll()
    {
        // FindObjectsOfTypeAll also returns inactive objects, so hidden UI is themed too.
        Theme[] _themes = (Theme[]) Resources.FindObjectsOfTypeAll(typeof(Theme));

        for (int i = 0; i < _themes.Length; i++)
        {
            Theme _the = _themes[i];
            _the.SetTheme();
        }
    }

    private static int _currentTheme;
}
