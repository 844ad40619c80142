/*
 * Switches a block-building scene between build mode and show mode through one toggle, and between
 * the ModelCamera and FreeCamera components on the main camera through another. Start subscribes
 * both handlers to the toggles, and OnEnable/OnDisable publish or clear the static Instance. In
 * show mode the main and float canvas groups are hidden, the ViewModeUI objects are shown, the
 * grid is hidden, the background becomes a skybox and the next skybox in the list is applied. A
 * screenshot hides the view group and triggers the save command one frame later, and ShowUI
 * restores the group one frame after it is called.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BlocksView : MonoBehaviour
{
    public Toggle BuildViewModeBtn, CameraModeBtn;
    public GameObject Tips;
    public CanvasGroup MainGroup, ViewGroup, FloatGroup;
    public List<GameObject> BuildModeUI = new List<GameObject>();
    public List<GameObject> ViewModeUI = new List<GameObject>();

    public List<GameObject> FloatUI = new List<GameObject>();
    public List<GameObject> ViewScreenshotUI = new List<GameObject>();
    public List<GameObject> ShowAllUI = new List<GameObject>();
    public List<Material> SkyBoxs;
    /// <summary>
    /// Next skybox slot; it is wrapped by modulo before each use, so it stays valid even if SkyBoxs
    /// shrinks.
    /// </summary>
    private int Index = 0;
    private Material sky;
    public BlockUI UI;
    public Grid GridScript;

    /// <summary>
    /// Set while the component is enabled and null while disabled, so callers of Instance must
    /// handle null.
    /// </summary>
    private static BlocksView theInstance;
    public static BlocksView Instance { get { return theInstance; } }

    // Start is called before the first frame update
    void Start()
    {
        // The handlers run whenever the toggle value changes, including changes made from code
        // such as SwitchingMode.
        BuildViewModeBtn.onValueChanged.AddListener(BuildViewMode);
        CameraModeBtn.onValueChanged.AddListener(CameraSwitching);
        sky = RenderSettings.skybox;
    }

    void OnEnable()
    {
        theInstance = this;
    }

    void OnDisable()
    {
        theInstance = null;
    }

    public void ViewScreenshot()
    {
        // The alpha is only restored by ShowUI, which raises it again one frame after the call.
        ViewGroup.alpha = 0;
        StartCoroutine(HideUIScreenshot());
    }
    public void ShowUI()
    {
        StartCoroutine(ShowViewUI());
    }


    IEnumerator HideUIScreenshot()
    {
        // Waiting one frame lets a frame render with the view group hidden before the save command
        // runs.
        yield return null;
        Command.CmdViewScreenshotSave();
    }
    IEnumerator ShowViewUI()
    {
        yield return null;
        ViewGroup.alpha = 1;
        Debug.Log("show view ui");
    }

    public void BuildViewMode(bool isOn)
    {
        // Show mode hides the main and float groups and also stops them from blocking raycasts, so
        // clicks pass through them.
        if (isOn)
        {
            MainGroup.alpha = 0;
            MainGroup.blocksRaycasts = false;
            FloatGroup.alpha = 0;
            FloatGroup.blocksRaycasts = false;
        }
        else
        {
            MainGroup.alpha = 1;
            MainGroup.blocksRaycasts = true;
            FloatGroup.alpha = 1;
            FloatGroup.blocksRaycasts = true;
        }
        foreach (GameObject go in ViewModeUI)
        {
            go.SetActive(isOn);
        }

        // The grid is shown exactly when build mode is active.
        GridScript.IsShow = !isOn;
        Creator.Instance.ShowMode = isOn;
        // The toggle's graphic is visible only while show mode is on.
        BuildViewModeBtn.graphic.gameObject.SetActive(isOn);

        if (!isOn)
        {
            // Leaving show mode restores the grid level, the previous camera viewport and a
            // solid-colour background.
            GridScript.SetLevel();
            UI.LastCameraViewport();
            Camera.main.clearFlags = CameraClearFlags.SolidColor;
            ShowTips tips = BuildViewModeBtn.GetComponent<ShowTips>();
            tips.TipsText = "建造模式";
        }
        else
        {
            // Command is notified before the view size is reset and the skybox is applied.
            Command.OnEnterShowMode();
            Global.SetViewSize(0, 0, 0, 0);
            Camera.main.clearFlags = CameraClearFlags.Skybox;
            ChangeSkyBox();
            ShowTips tips = BuildViewModeBtn.GetComponent<ShowTips>();
            tips.TipsText = "展示模式";
        }
    }
    public void ChangeSkyBox()
    {
        //背景切換                                                               
        if (SkyBoxs.Count == 0)
        {
            return;
        }
        // Example with 3 skyboxes: successive calls use slots 0, 1 and 2, and then Index 3 wraps
        // to 0.
        Index = Index % SkyBoxs.Count;
        RenderSettings.skybox = SkyBoxs[Index];
        Index++;
    }
    public void CameraSwitching(bool isOn)
    {
        ModelCamera modelcam = Camera.main.GetComponent<ModelCamera>();
        // Exactly one of the two camera controllers is enabled at a time, chosen by isOn.
        modelcam.enabled = !isOn;
        FreeCamera freeCamera = Camera.main.GetComponent<FreeCamera>();
        freeCamera.enabled = isOn;
        if (isOn)
        {
            freeCamera.Set(Camera.main); //记录相机的位置  
        }
        // This looks up the Grid in the scene at call time instead of using the GridScript field.
        Grid _Grid = FindObjectOfType<Grid>();
        _Grid.CameraFree = isOn;
        if (isOn)
        {
            // The free camera uses level 1, while the other mode uses the default level of
            // SetLevel.
            _Grid.SetLevel(1);
        }
        else
        {
            _Grid.SetLevel();
        }
    }

    public void Screenshot()
    {
        GameObject scCam = (GameObject)Resources.Load("ScreenShot_Cam");
        Camera cam = scCam.GetComponent<Camera>();
        // The screenshot camera copies the main camera's viewport rect, so it captures the same
        // screen region.
        cam.rect = Camera.main.rect;
        cam.Render();             //相机截图
        // ReadPixels reads from RenderTexture.active, so the target texture has to be made active
        // before the read.
        RenderTexture.active = cam.targetTexture;
        Texture2D pic = new Texture2D(cam.targetTexture.width, cam.targetTexture.height, TextureFormat.RGB24, false);
        pic.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);//截取区域
        pic.Apply();

        // Clearing the active render texture returns later rendering and reads to the screen.
        RenderTexture.active = null; //相机截图
        byte[] bytes = pic.EncodeToPNG(); //相机截图
        // The Texture2D is destroyed right after encoding, so the PNG bytes are the only result
        // kept.
        Destroy(pic);
    }

    #region Bridge functions
    public void SwitchingMode()
    {
        // Flipping isOn fires onValueChanged, which runs BuildViewMode through the listener added
        // in Start.
        BuildViewModeBtn.isOn = !BuildViewModeBtn.isOn;
    }
    #endregion

    /// <summary>
    /// Adds the same listeners as Start; each call adds another copy of each listener.
    /// </summary>
    private void StartCopy()
    {
        BuildViewModeBtn.onValueChanged.AddListener(BuildViewMode);
        CameraModeBtn.onValueChanged.AddListener(CameraSwitching);
        sky = RenderSettings.skybox;
    }

    public void ViewScreenshotCopy()
    {
        ViewGroup.alpha = 0.64262223f;
        StartCoroutine(HideUIScreenshot());
    }

    /// <summary>
    /// Unlike BuildViewMode, this keeps raycasts enabled in both states, uses partial alphas, and
    /// shows the grid when isOn is true.
    /// </summary>
    public void BuildViewModeCopy(bool isOn)
    {
        if (isOn)
        {
            MainGroup.alpha = 0.5229851f;
            MainGroup.blocksRaycasts = true;
            FloatGroup.alpha = 0.9579798f;
            FloatGroup.blocksRaycasts = true;
        }
        else
        {
            MainGroup.alpha = 0.89916456f;
            MainGroup.blocksRaycasts = true;
            FloatGroup.alpha = 0.09526375f;
            FloatGroup.blocksRaycasts = true;
        }
        foreach (GameObject go in ViewModeUI)
        {
            go.SetActive(isOn);
        }

        GridScript.IsShow = isOn;
        Creator.Instance.ShowMode = isOn;
        BuildViewModeBtn.graphic.gameObject.SetActive(isOn);

        if (!isOn)
        {
            GridScript.SetLevel();
            UI.LastCameraViewport();
            Camera.main.clearFlags = CameraClearFlags.SolidColor;
            ShowTips tips = BuildViewModeBtn.GetComponent<ShowTips>();
            tips.TipsText = "enjoy";
        }
        else
        {
            Command.OnEnterShowMode();
            // The viewport is set to fixed fractional values here instead of zeros.
            Global.SetViewSize(0.25658342f, 0.64249694f, 0.8168356f, 0.4966897f);
            Camera.main.clearFlags = CameraClearFlags.Skybox;
            ChangeSkyBox();
            ShowTips tips = BuildViewModeBtn.GetComponent<ShowTips>();
            tips.TipsText = "Ellen";
        }
    }

    public void ChangeSkyBoxCopy()
    {
        //背景切換                                                               
        if (SkyBoxs.Count == 0)
        {
            return;
        }
        Index = Index % SkyBoxs.Count;
        RenderSettings.skybox = SkyBoxs[Index];
        Index++;
    }

    public void CameraSwitchingCopy(bool isOn)
    {
        ModelCamera modelCamera = Camera.main.GetComponent<ModelCamera>();
        // A num of 0 means isOn is false, so the model camera is enabled exactly when the free
        // camera is not.
        int num = isOn ? 1 : 0;
        modelCamera.enabled = (num == 0);
        FreeCamera freeCamera = Camera.main.GetComponent<FreeCamera>();
        freeCamera.enabled = isOn;
        if (isOn)
        {
            freeCamera.Set(Camera.main);
        }
        Grid _Grid = FindObjectOfType<Grid>();
        _Grid.CameraFree = isOn;
        if (isOn)
        {
            // The free camera uses level 7 here.
            _Grid.SetLevel(7);
        }
        else
        {
            _Grid.SetLevel();
        }
    }

    public void ScreenshotCopy()
    {
        GameObject scCam = (GameObject)Resources.Load("ScreenShot_Cam");
        Camera cam = scCam.GetComponent<Camera>();
        cam.rect = Camera.main.rect;
        cam.Render();
        RenderTexture.active = cam.targetTexture;
        // The final argument requests mipmaps for the capture texture, unlike Screenshot.
        Texture2D pic = new Texture2D(cam.targetTexture.width, cam.targetTexture.height, TextureFormat.RGB24, true);
        pic.ReadPixels(new Rect(0, 0, cam.targetTexture.width,cam.targetTexture.height), 0, 0);
        pic.Apply();
        RenderTexture.active = null;
        byte[] bytes = pic.EncodeToPNG();
        Destroy(pic);
    }
}
