/*
 * Drives a render-settings panel: toggles and dropdowns write their choices into a RenderImageData
 * record, while a preview camera draws into one of four RenderTextures shown in a RawImage. Start
 * builds the textures, fills the dropdowns and wires every control; it must run before any handler
 * fires, since the handlers all write into Data. Size and orientation changes go through
 * SetRenderView, which picks the preview texture from the size text's aspect ratio. OnEnable and
 * OnDisable turn the preview camera and the scene's render light on and off via SendData.
 * RenderImageBtn adds the camera pose to the record and hands it to SendData.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class RenderImageUI : MonoBehaviour
{
    /// <summary>
    /// Settings record that the handlers fill in and RenderImageBtn sends; it is created in Start.
    /// </summary>
    public RenderImageData Data;

    public GameObject RenderImageCamera;
    public RawImage RenderView;
    public Dropdown LightDropdown;
    public Dropdown SizeDropdown;
    public Image ColorShow;

    //Size: 512 x 384 ≈ 1:1.333
    //Size: 512 x 288 = 1:1.778
    private RenderTexture mRenderTexture_Horizontal_4x3;
    private RenderTexture mRenderTexture_Vertical_4x3;
    private RenderTexture mRenderTexture_Horizontal_16x9;
    private RenderTexture mRenderTexture_Vertical_16x9;
    /// <summary>
    /// Both size lists have 12 entries in the same order, so one index names the same size in
    /// either orientation, e.g. index 4 is "1024 x 576" or "576 x 1024".
    /// </summary>
    string[] sizeDropdownHorizontal = {
        "512 x 384",
        "1024 x 768",
        "1280 x 960",
        "512 x 288",
        "1024 x 576",
        "1280 x 720",
        "1344 x 756",
        "1512 x 850 ",
        "1920 x 1080",
        "2560 x 1440",
        "3072 x 1728",
        "4056 x 2280" };
    string[] sizeDropdownVertical = {
        "384 x 512",
        "768 x 1024",
        "960 x 1280",
        "288 x 512",
        "576 x 1024",
        "720 x 1280",
        "756 x 1344",
        "850 x 1512",
        "1080 x 1920",
        "1440 x 2560",
        "1728 x 3072",
        "2280 x 4056" };
    /// <summary>
    /// HandleLightPosition stores the chosen index as a string, not this text.
    /// </summary>
    string[] lightDropdown = { ".", ".5", "0", ".5.", "1", ".5", "2", ".5.", "3", ".5", "4", ".5." };

    [SerializeField]
    ColorManager colorManager;
    void Start()
    {
        Data = new RenderImageData();

        // Each texture has a 32-bit depth buffer and 8x multisampling.
        mRenderTexture_Horizontal_4x3 = new RenderTexture(512, 384, 32);
        mRenderTexture_Horizontal_4x3.antiAliasing = 8;
        mRenderTexture_Vertical_4x3 = new RenderTexture(384, 512, 32);
        mRenderTexture_Vertical_4x3.antiAliasing = 8;

        mRenderTexture_Horizontal_16x9 = new RenderTexture(512, 288, 32);
        mRenderTexture_Horizontal_16x9.antiAliasing = 8;
        mRenderTexture_Vertical_16x9 = new RenderTexture(288, 512, 32);
        mRenderTexture_Vertical_16x9.antiAliasing = 8;

        // The preview starts landscape 4:3, matching the first size entry and the ImageSize
        // default set below.
        RenderImageCamera.GetComponent<Camera>().targetTexture = mRenderTexture_Horizontal_4x3;
        RenderView.texture = mRenderTexture_Horizontal_4x3;

        LightDropdown.ClearOptions();
        LightDropdown.AddOptions(new List<string>(lightDropdown));
        SizeDropdown.ClearOptions();
        SizeDropdown.AddOptions(new List<string>(sizeDropdownHorizontal));

        // Controls are found by child name; if a child is missing, Find returns null and the
        // GetComponent call throws.
        transform.Find("TransparentToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleTransparent);
        transform.Find("HQModelYesToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleHighQualityModelYes);
        transform.Find("HQModelNoToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleHighQualityModelNo);
        transform.Find("LogoYesToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleLogoYes);
        transform.Find("LogoNoToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleLogoNo);
        transform.Find("ShawdowLowToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleShadowLow);
        transform.Find("ShawdowMedToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleShadowMed);
        transform.Find("ShawdowHighToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleShadowHigh);
        transform.Find("TraceLowToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleTraceLow);
        transform.Find("TraceMedToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleTraceMed);
        transform.Find("TraceHighToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleTraceHigh);
        transform.Find("TraceXtrmToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleTraceXtrm);
        Data.ImageSize = "512 x 384";
        SizeDropdown.onValueChanged.AddListener(HandleImageSize);
        Data.LightPosition = "2";
        // Sends the default light position right away so the scene matches Data.LightPosition
        // before any dropdown change.
        FindObjectOfType<SendData>().OpenRenderLight("2");
        LightDropdown.onValueChanged.AddListener(HandleLightPosition);
        transform.Find("VerticalToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleVertical);
        transform.Find("HorizontalToggle").GetComponent<Toggle>().onValueChanged.AddListener(HandleHorizontal);
    }

    void OnEnable()
    {
        // Unity calls OnEnable before Start, so on the first enable Data may not exist yet and the
        // light call is skipped; Start sends it instead.
        if (RenderImageCamera != null)
        {
            RenderImageCamera.SetActive(true);
        }
        if (Data == null)
        {
            return;
        }
        // An empty light position falls back to the same default Start uses.
        if (Data.LightPosition == string.Empty)
        {
            Data.LightPosition = "2";
        }
        FindObjectOfType<SendData>().OpenRenderLight(Data.LightPosition);
    }
    void OnDisable()
    {
        // Null checks matter here because OnDisable can run during teardown when SendData or the
        // camera may already be gone.
        SendData sendData = FindObjectOfType<SendData>();
        if (sendData != null)
        {
            sendData.CloseRenderLight();
        }
        if (RenderImageCamera != null)
        {
            RenderImageCamera.SetActive(false);
        }
    }
    void OnDestroy()
    {
        // Releases the four textures Start created.
        Destroy(mRenderTexture_Horizontal_4x3);
        Destroy(mRenderTexture_Vertical_4x3);
        Destroy(mRenderTexture_Horizontal_16x9);
        Destroy(mRenderTexture_Vertical_16x9);
    }
    void HandleTransparent(bool _isOn)
    {
        Data.Transparent = _isOn;

        // When transparent is on, the preview background turns gray; turning it off restores the
        // color last picked into ColorShow.
        if (_isOn)
            RenderImageCamera.GetComponent<Camera>().backgroundColor = Color.gray;
        else
            RenderImageCamera.GetComponent<Camera>().backgroundColor = ColorShow.color;
    }
    void HandleHighQualityModelYes(bool _isOn)
    {
        // The Yes/No pairs act only on the event that turns a toggle on, so the off event from the
        // other toggle in a pair does not overwrite the value.
        if (_isOn)
        {
            Data.HighQualityModel = true;
        }
    }
    void HandleHighQualityModelNo(bool _isOn)
    {
        if (_isOn)
        {
            Data.HighQualityModel = false;
        }
    }
    void HandleLogoYes(bool _isOn)
    {
        if (_isOn)
        {
            Data.Logo = true;
        }
    }
    void HandleLogoNo(bool _isOn)
    {
        if (_isOn)
        {
            Data.Logo = false;
        }
    }
    void HandleShadowLow(bool _isOn)
    {
        if (_isOn)
        {
            // Shadow quality runs from 0 (low) to 2 (high).
            Data.ShadowQuality = 0;
        }
    }
    void HandleShadowMed(bool _isOn)
    {
        if (_isOn)
        {
            Data.ShadowQuality = 1;
        }
    }
    void HandleShadowHigh(bool _isOn)
    {
        if (_isOn)
        {
            Data.ShadowQuality = 2;
        }
    }
    void HandleTraceLow(bool _isOn)
    {
        if (_isOn)
        {
            // Trace level runs from 0 (low) to 3 (extreme).
            Data.TraceLevel = 0;
        }
    }
    void HandleTraceMed(bool _isOn)
    {
        if (_isOn)
        {
            Data.TraceLevel = 1;
        }
    }
    void HandleTraceHigh(bool _isOn)
    {
        if (_isOn)
        {
            Data.TraceLevel = 2;
        }
    }
    void HandleTraceXtrm(bool _isOn)
    {
        if (_isOn)
        {
            Data.TraceLevel = 3;
        }
    }
    void HandleLightPosition(int _value)
    {
        // Stores the dropdown index as text and sends it to the light at once.
        Data.LightPosition = _value.ToString();
        FindObjectOfType<SendData>().OpenRenderLight(_value.ToString());
    }
    void HandleImageSize(int _value)
    {
        // Cuts the option text at any "(" and removes spaces before storing it, e.g. "1024 x 768"
        // becomes "1024x768".
        int sizeFlag = SizeDropdown.options[_value].text.IndexOf("(");
        string __s = sizeFlag >= 0 ? SizeDropdown.options[_value].text.Remove(sizeFlag) : SizeDropdown.options[_value].text;
        Data.ImageSize = __s.Replace(" ", string.Empty);
        Debug.Log(Data.ImageSize);
        // The caption still has its spaces; SetRenderView parses it to choose the preview shape.
        var _t = SizeDropdown.captionText.text;
        SetRenderView(_t);
    }
    // 横屏
    void HandleHorizontal(bool _isOn)
    {
        // Keeps the selected index while swapping lists, so the same size entry stays chosen in
        // the other orientation.
        int value = SizeDropdown.value;
        SizeDropdown.ClearOptions();
        SizeDropdown.AddOptions(new List<string>(sizeDropdownHorizontal));
        SizeDropdown.value = value;
        // Unlike HandleImageSize, this stores the option text with its spaces, e.g. "1024 x 576".
        Data.ImageSize = SizeDropdown.options[value].text;
        var _t = SizeDropdown.captionText.text;
        SetRenderView(_t);
    }
    // 竖屏
    void HandleVertical(bool _isOn)
    {
        int value = SizeDropdown.value;
        SizeDropdown.ClearOptions();
        SizeDropdown.AddOptions(new List<string>(sizeDropdownVertical));
        SizeDropdown.value = value;
        Data.ImageSize = SizeDropdown.options[value].text;
        var _t = SizeDropdown.captionText.text;
        SetRenderView(_t);
    }

    private void SetRenderView(string _text)
    {
        // Splitting "1920 x 1080" gives "1920 " and " 1080"; float.Parse accepts the surrounding
        // spaces.
        string[] _size = _text.Split('x', '(');
        float _w = float.Parse(_size[0]), _h = float.Parse(_size[1]);
        // A long side more than 1.5 times the short side counts as 16:9: 1920 > 1080 * 1.5 = 1620
        // is wide, while 512 > 384 * 1.5 = 576 is false, so that size is 4:3.
        bool _wide = Mathf.Max(_w, _h) > Mathf.Min(_w, _h) * 1.5f;
        // The four cases do not overlap; a square size matches none of them and leaves the current
        // preview unchanged.
        if (_w > _h && !_wide)
        {
            RenderView.texture = mRenderTexture_Horizontal_4x3;
            RenderImageCamera.GetComponent<Camera>().targetTexture = mRenderTexture_Horizontal_4x3;
            // The RawImage is resized to the texture's size so the preview is not stretched.
            RenderView.rectTransform.sizeDelta = new Vector2(512, 384);
        }
        if (_w < _h && !_wide)
        {
            RenderView.texture = mRenderTexture_Vertical_4x3;
            RenderImageCamera.GetComponent<Camera>().targetTexture = mRenderTexture_Vertical_4x3;
            RenderView.rectTransform.sizeDelta = new Vector2(384, 512);
        }

        if (_w > _h && _wide)
        {
            RenderView.texture = mRenderTexture_Horizontal_16x9;
            RenderImageCamera.GetComponent<Camera>().targetTexture = mRenderTexture_Horizontal_16x9;
            RenderView.rectTransform.sizeDelta = new Vector2(512, 288);
        }
        if (_w < _h && _wide)
        {
            RenderView.texture = mRenderTexture_Vertical_16x9;
            RenderImageCamera.GetComponent<Camera>().targetTexture = mRenderTexture_Vertical_16x9;
            RenderView.rectTransform.sizeDelta = new Vector2(288, 512);
        }
    }

    public void RenderImageBtn()
    {
        // The camera pose is read at click time, so the sent record reflects wherever the preview
        // camera currently is.
        Data.CameraPosition = RenderImageCamera.transform.position;
        Data.CameraRotation = RenderImageCamera.transform.rotation;
        var _sendData = FindObjectOfType<SendData>();
        if (_sendData != null)
        {
            // If no SendData is in the scene, nothing is sent.
            _sendData.EventSendData(Data);
        }
    }
    public void ShowColorManager()
    {
        colorManager.gameObject.SetActive(true);
        // SetColor removes itself after one color, so each open of the picker applies a single
        // choice.
        colorManager.DelegateSetColor += SetColor;
    }
    public void SetColor(Color _color)
    {
        // Updates the swatch, the record and the camera background together; HandleTransparent
        // later reads the swatch to restore this color.
        ColorShow.color = _color;
        Data.BackGroundColor = _color;
        RenderImageCamera.GetComponent<Camera>().backgroundColor = _color;
        colorManager.DelegateSetColor -= SetColor;
    }

}
