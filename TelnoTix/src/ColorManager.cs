/*
 * Coordinates the colour picker. The slider sets a base colour via ColorRGB and repaints
 * ColorPanel, and ColorCircle then re-reports its position so the preview shows the panel colour
 * under the marker. SubmitColor passes the preview colour to DelegateSetColor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ColorManager : MonoBehaviour, IDragHandler {
    private  RectTransform rect;

    [SerializeField]
    private ColorRGB colorRGB;
    [SerializeField]
    private ColorPanel colorPanel;
    [SerializeField]
    private ColorCircle colorCircle;
    public Slider SliderCRGB;
    public Image ColorShow;

    public delegate void SetColor(Color color);
    public SetColor DelegateSetColor;

	void OnEnable()
	{
		// Pairing this with the removal in OnDisable keeps exactly one handler attached while the
		// picker is enabled.
		colorCircle.GetColorFromPos += GetColorFromPos;
	}
	void OnDisable()
	{
        colorCircle.GetColorFromPos -= GetColorFromPos; //当颜色选择器出现后会监听 ColorCircle的事件（1）
    }

	Color GetColorFromPos(Vector2 pos)
	{
        Color setColor = colorPanel.GetColorByPosition(pos);
        ColorShow.color = setColor;



        return setColor;
    }

	// Use this for initialization
	void Start () 
	{
		rect = GetComponent<RectTransform>();
        SliderCRGB.onValueChanged.AddListener(OnColorRGBValueChanged);
	}

    public void OnDrag(PointerEventData eventData) 
    {
    
    }

    void OnColorRGBValueChanged(float value)
    {
        Color setColor = colorRGB.GetColorBySliderValue(value);
        // The panel must be repainted before SetShowColor samples it; otherwise the preview shows
        // the old palette.
        colorPanel.SetColorPanel(setColor);
        colorCircle.SetShowColor();
    }

    public void SubmitColor()//确定按钮传值调用方法
    {
        // The caller must assign DelegateSetColor first, because a null delegate throws here.
        DelegateSetColor(ColorShow.color);
    }
}
