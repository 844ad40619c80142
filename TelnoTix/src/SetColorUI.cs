/*
 * Edits the camera background colour with three RGB sliders. Slider values are used directly as
 * 0–1 colour channels. Any slider change repaints the preview Icon. Saving, resetting, or picking
 * from the ColorManager applies the colour to Camera.main and stores it as hex in BlockINI under
 * section "BackgroudColor", key "Color".
 */
using UnityEngine;
using UnityEngine.UI;

public class SetColorUI : MonoBehaviour
{
    public Slider SliderR;
    public Slider SliderG;
    public Slider SliderB;
    public Button SaveBtn;

    public Image Icon;

    [SerializeField]
    private ColorManager colorManager;

    public Color InitialColor = Color.gray;

    // Use this for initialization
    void Start()
    {
        SliderR.onValueChanged.AddListener(SetR);
        SliderG.onValueChanged.AddListener(SetG);
        SliderB.onValueChanged.AddListener(SetB);
        if (SaveBtn)
        {
            SaveBtn.onClick.AddListener(SaveColor);
        }
    }

    /// <summary>
    /// All three handlers ignore their argument and rebuild the colour from every slider, so the
    /// preview always reflects the current value of each slider.
    /// </summary>
    private void SetR(float value)
    {
		Icon.color = new Color(SliderR.value, SliderG.value, SliderB.value);
    }

    private void SetG(float value)
    {
		Icon.color = new Color(SliderR.value, SliderG.value, SliderB.value);
    }

    private void SetB(float value)
    {
		Icon.color = new Color(SliderR.value, SliderG.value, SliderB.value);
    }

    /// <summary>
    /// Setting Slider.value fires onValueChanged when the value changes, so once Start has attached
    /// the listeners this also updates the Icon.
    /// </summary>
    public void SetRGB(float r, float g, float b)
    {
        SliderR.value = r;
        SliderG.value = g;
        SliderB.value = b;
    }

    public Color GetColor()
    {
        return new Color(SliderR.value, SliderG.value, SliderB.value);
    }

    void SaveColor()
    {
        Color t_color = new Color(SliderR.value, SliderG.value, SliderB.value);
        Camera.main.backgroundColor = t_color;
        string temp = BlockINI.ColorToHex(t_color);
        BlockINI.Instance.SetValue("BackgroudColor", "Color", temp);
    }

    public void InitialColorBtn()
    {
        Camera.main.backgroundColor = InitialColor;
        string temp = BlockINI.ColorToHex(InitialColor);
        BlockINI.Instance.SetValue("BackgroudColor", "Color", temp);
        SetRGB(InitialColor.r, InitialColor.g, InitialColor.b);
    }

    /// <summary>
    /// The subscription is one-shot. SetColor removes itself after handling one pick, so later
    /// picks from the manager no longer reach this UI.
    /// </summary>
    public void ShowColorManager()
    {
        colorManager.gameObject.SetActive(true);
        colorManager.DelegateSetColor += SetColor;
    }

    public void SetColor(Color _color)
    {
        // Icon is set explicitly because SetRGB only repaints it through slider events, and those
        // do not fire if the slider values are unchanged.
        Icon.color = _color;
        Camera.main.backgroundColor = _color;
        string temp = BlockINI.ColorToHex(_color);
        BlockINI.Instance.SetValue("BackgroudColor", "Color", temp);
        SetRGB(_color.r, _color.g, _color.b);
        colorManager.DelegateSetColor -= SetColor;
    }
}
