/*
 * Settings panel that connects toggles, sliders and a theme dropdown to global state and to the
 * persisted BlockINI "setting" section. Start attaches the change handlers. Each handler applies
 * its value at runtime and writes it to BlockINI. OnEnable refreshes the speed sliders and labels
 * from Global each time the panel opens and writes those values back. The colour button and the
 * background-colour editor are updated through SetBtnColor and SetCameraColorUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class Settings : MonoBehaviour {

    /// <summary>
    ///音效开关 
    /// </summary>
    public Toggle SoundBtn;

    /// <summary>
    /// 轮廓开关
    /// </summary>
    public Toggle OutlineBtn;

    /// <summary>
    /// 图形开关
    /// </summary>
    public Slider GraphicsSettings;

    /// <summary>
    /// 滑轮速度
    /// </summary>
    public Slider MouseScrollWheelSpeed;

    /// <summary>
    /// 移动速度
    /// </summary>
    public Slider MouseTranslationSpeed;

    /// <summary>
    /// 滑轮速度数值
    /// </summary>
    public Text WheelSpeedValue;

    /// <summary>
    /// Shows the translation speed with three decimals, for example 1.5 is shown as "1.500".
    /// </summary>
    public Text TranslationSpeedValue;

    public GameObject ColorTable;
    public SelectColorTool SelectColorBtn;

    /// <summary>
    /// When this row is assigned, Start applies its colour to the button and saves the row's ID.
    /// </summary>
    public ColorTable.Row ColorRow;

    public SetColorUI SetColorUI;

	public Dropdown ThemeDropdown;

	// Use this for initialization
	void Start ()
    {
        SoundBtn.onValueChanged.AddListener(HandleSound);
        OutlineBtn.onValueChanged.AddListener(HandleOutline);
        GraphicsSettings.onValueChanged.AddListener(HandleGraphicsSettings);
        MouseScrollWheelSpeed.onValueChanged.AddListener(HandleMouseScrollWheelSpeed);
        MouseTranslationSpeed.onValueChanged.AddListener(HandleMouseTranslationSpeed);
        if(ColorRow != null)
        {
            SetBtnColor(ColorRow);
        }
		ThemeDropdown.onValueChanged.AddListener(OnValueChanged);
		// The listener is attached first, so this assignment can trigger OnValueChanged. That
		// handler only writes the same theme value back.
		ThemeDropdown.value = ThemeManager.CurrentTheme;
    }

    void OnEnable()
    {
        // Without BlockINI nothing can be persisted, so the UI sync is skipped entirely.
        if(BlockINI.Instance == null)
        {
            return;
        }
        WheelSpeedValue.text = Global.MouseScrollWheelSpeed.ToString("f0");
        // Unity calls OnEnable before Start on first activation, so the listeners are not attached
        // yet. On later openings this assignment also runs HandleMouseScrollWheelSpeed when the
        // value differs.
        MouseScrollWheelSpeed.value = Global.MouseScrollWheelSpeed;
        BlockINI.Instance.SetValue("setting", "WheelSpeed", Global.MouseScrollWheelSpeed.ToString());
        TranslationSpeedValue.text = Global.MouseTranslationSpeed.ToString("f3");
        MouseTranslationSpeed.value = Global.MouseTranslationSpeed;
        BlockINI.Instance.SetValue("setting", "TranslationSpeed", Global.MouseTranslationSpeed.ToString());
		ThemeDropdown.value = ThemeManager.CurrentTheme;
	}
    void HandleSound(bool value)
    {
        SoundController.IsSound = value;
        BlockINI.Instance.SetValue("setting", "sound", value.ToString());
    }

    void HandleOutline(bool value)
    {
        Command.CmdSetOutlineVisible(value);
        BlockINI.Instance.SetValue("setting", "outline", value.ToString());
    }

    void HandleGraphicsSettings(float value)
    {
        // The quality level is truncated to an int for the command, while the raw float string is
        // what gets stored.
        Command.CmdSetQuality((int)value);
        BlockINI.Instance.SetValue("setting", "quality", value.ToString());
    }

    void HandleMouseScrollWheelSpeed(float value)
    {
        Global.MouseScrollWheelSpeed = value;
        BlockINI.Instance.SetValue("setting", "WheelSpeed", value.ToString());
        WheelSpeedValue.text = value.ToString("f0");
    }

    void HandleMouseTranslationSpeed(float value)
    {
        Global.MouseTranslationSpeed = value;
        BlockINI.Instance.SetValue("setting", "TranslationSpeed", value.ToString());
        TranslationSpeedValue.text = value.ToString("f3");
    }

    /// <summary>
    /// 鼠标滑轮速度滑条数值
    /// </summary>
    /// <param name="value"></param>
    public void SetWheelSpeed(float value)
    {
        Global.MouseScrollWheelSpeed = value;
        WheelSpeedValue.text = value.ToString("f0");
        MouseScrollWheelSpeed.value = value;
    }

    /// <summary>
    /// 鼠标平移速度滑条数值
    /// </summary>
    /// <param name="value"></param>
    public void SetTranslationSpeed(float value)
    {
        Global.MouseTranslationSpeed = value;
        TranslationSpeedValue.text = value.ToString("f3");
        MouseTranslationSpeed.value = value;
    }

    public void ClickSelectColor()
    {
        ColorTable.SetActive(true);
    }

    /// <summary>
    /// The ID stored here is what identifies the chosen colour row in BlockINI.
    /// </summary>
    public void SetBtnColor(ColorTable.Row _row)
    {
        SelectColorBtn.Row = _row;
        SelectColorBtn.InitColor();
        BlockINI.Instance.SetValue("setting", "Color", _row.ID);
    }

    /// <summary>
    /// SetRGB repaints the Icon only through slider events, so the Icon is also set directly for
    /// the case where the slider values do not change.
    /// </summary>
    public void SetCameraColorUI(Color _color)
    {
        SetColorUI.SetRGB(_color.r, _color.g, _color.b);
        SetColorUI.Icon.color = _color;
    }
    /// <summary>
    /// Unlike OnValueChanged, this does not clamp the value, so callers must pass a valid theme
    /// index.
    /// </summary>
    public void SetTheme(int value)
    {
        ThemeManager.CurrentTheme = value;
    }
	private void OnValueChanged(int value)
	{
		// A negative dropdown index is treated as the first theme, 0.
		if (value < 0)
		{
			value = 0;
		}
		ThemeManager.CurrentTheme = value;
	}
}
