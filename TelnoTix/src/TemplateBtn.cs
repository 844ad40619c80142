/*
 * One entry in the template list: a left click places its template in the scene, and holding the
 * right mouse button renders a live preview of the template into the entry's own RenderTexture,
 * which Icon shows. TemplateUI creates each entry, sets Date and calls InitTemplateBtn once to
 * wire the Button and EventTrigger events. During a preview the Blockshow camera is pointed at
 * this entry's texture. The Blockshow x and y values are saved on release and restored on the next
 * render, so each entry keeps its own view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TemplateBtn : MonoBehaviour
{
    public BlockShow Blockshow;

    public TemplateUI TemplateUI;

    /// <summary>
    /// Template data for this entry, assigned by TemplateUI before InitTemplateBtn; GetTemplate and
    /// RendeTemplateIcon read Date.Template, so it must be set before any click or preview.
    /// </summary>
    public TemplateXml Date;

    public RenderTexture Rendertexture;

    public RawImage Icon;

    public bool IsRefresh
    {
        get => _isRefresh;
        set => _isRefresh = value;
    }

    private bool _isRefresh = false;
    /// <summary>
    /// Last Blockshow x and y for this entry, starting at 35 each; written on right-button release
    /// and pushed back into Blockshow before each render.
    /// </summary>
    private float _x = 35;
    private float _y = 35;
    
    void Start()
    {
        // A 256 by 256 target with a 32-bit depth buffer, named after the object;
        // RendeTemplateIcon shows it in Icon and renders into it.
        Rendertexture = new RenderTexture(256, 256, 32) {name = gameObject.name};
    }

    private void OnDestroy()
    {
        if (Rendertexture != null)
        {
            // Frees the texture's GPU memory when the entry is destroyed, for example by
            // TemplateUI.DelTemplate.
            Rendertexture.Release();
        }
    }
    
    void Update()
    {

    }
    
    /// <summary>
    /// Needs a Button and an EventTrigger on the same object. Call it once per entry: each call
    /// adds another set of listeners, so a second call would make one click create the template
    /// twice.
    /// </summary>
    public void InitTemplateBtn(ScrollRect _scrollrect)
    {
        var _btn = gameObject.GetComponent<Button>();
        _btn.onClick.AddListener(() => GetTemplate());
        var _trigger = this.GetComponent<EventTrigger>();
        
        var _onpointdown = new EventTrigger.Entry() { eventID = EventTriggerType.PointerDown };
        _onpointdown.callback.AddListener((data) => { OnPointerDownDelegate((PointerEventData)data); });
        
        var _onpointup = new EventTrigger.Entry() { eventID = EventTriggerType.PointerUp };
        _onpointup.callback.AddListener((data) => { OnPointerUpDelegate((PointerEventData)data); });

        // The EventTrigger receives the scroll-wheel event over this entry, so the event is passed
        // on to the list's ScrollRect by hand to keep the list scrolling while the pointer is over
        // a button.
        var _onscroll = new EventTrigger.Entry() { eventID = EventTriggerType.Scroll };
        _onscroll.callback.AddListener((data) => { _scrollrect.OnScroll((PointerEventData)data); });

        _trigger.triggers.Add(_onpointdown);
        _trigger.triggers.Add(_onpointup);
        _trigger.triggers.Add(_onscroll);
    }

    /// <summary>
    /// 按下时的操作 长按预览
    /// </summary>
    public void OnPointerDownDelegate(PointerEventData _data)
    {
        // Only the right button starts a preview; a left click is handled by the Button's onClick
        // instead.
        if (_data.button == PointerEventData.InputButton.Right)
        {
            Blockshow.Roate = true;
            RendeTemplateIcon();
        }
    }

    /// <summary>
    /// 抬起时的操作
    /// </summary>
    public void OnPointerUpDelegate(PointerEventData _data)
    {
        if (_data.button == PointerEventData.InputButton.Right)
        {
            Blockshow.Roate = false;
            // Keep where Blockshow ended up while rotating, so the next render of this entry
            // starts from there.
            _x = Blockshow.x;
            _y = Blockshow.y;
        }
    }

    public void GetTemplate()
    {
        Command.CreateFromTemplateToScene(Date.Template);
        Command.CmdPlaySound(SoundController.Sound.SelectBox);
    }

    /// <summary>
    /// 摄像机绘制UI 因为实例化会有不同步的问题——抛异常 所以改用绘制图片的方法
    /// </summary>
    public void RendeTemplateIcon()
    {
        // Restore this entry's saved values before InitPos so Blockshow starts from where this
        // entry was left, not from the last entry shown.
        Blockshow.x = _x;
        Blockshow.y = _y;
        Blockshow.InitPos();
        Command.CreateFromTemplateToView(Blockshow.Targer.gameObject, Date.Template);
        RawImage _raw = Icon.GetComponent<RawImage>();
        _raw.texture = Rendertexture;
        // The camera renders into whichever texture was assigned last, so TemplateUI calls this
        // for one entry per frame to fill each icon in turn.
        Camera _camera = Blockshow.GetComponent<Camera>();
        _camera.targetTexture = Rendertexture;
    }

    public void DelTemplate()
    {
        // Asks for confirmation and changes nothing on Cancel. On OK TemplateUI deletes the file
        // and destroys this object; Destroy is deferred, so the sound line still runs.
        if (WinAPI.MessageBox("确定要删除此条目吗", "删除条目", MessageBoxType.MB_OKCANCEL) ==MessageBoxResult.IDCANCEL)
        {
            return;
        }

        TemplateUI.DelTemplate(this);
        Command.CmdPlaySound(SoundController.Sound.Del);
    }

    private void StartCopy()
    {
        Rendertexture = new RenderTexture(149, 120, 26) {name = gameObject.name};
    }


    /// <summary>
    /// Wires the same handlers as InitTemplateBtn, not the Copy variants, with the same
    /// once-per-entry rule.
    /// </summary>
    public void InitTemplateBtnCopy(ScrollRect _scrollrect)
    {
        var _btn = gameObject.GetComponent<Button>();
        _btn.onClick.AddListener(() => GetTemplate());
        var _trigger = this.GetComponent<EventTrigger>();
        
        var _onpointdown = new EventTrigger.Entry() { eventID = EventTriggerType.PointerDown };
        _onpointdown.callback.AddListener((data) => { OnPointerDownDelegate((PointerEventData)data); });
        
        var _onpointup = new EventTrigger.Entry() { eventID = EventTriggerType.PointerUp };
        _onpointup.callback.AddListener((data) => { OnPointerUpDelegate((PointerEventData)data); });
        
        var _onscroll = new EventTrigger.Entry() { eventID = EventTriggerType.Scroll };
        _onscroll.callback.AddListener((data) => { _scrollrect.OnScroll((PointerEventData)data); });

        _trigger.triggers.Add(_onpointdown);
        _trigger.triggers.Add(_onpointup);
        _trigger.triggers.Add(_onscroll);
    }

    public void OnPointerDownDelegateCopy(PointerEventData _data)
    {
        // Starts a preview on the middle button instead of the right.
        if (_data.button == PointerEventData.InputButton.Middle)
        {
            Blockshow.Roate = true;
            RendeTemplateIcon();
        }
    }

    public void OnPointerUpDelegateCopy(PointerEventData _data)
    {
        if (_data.button == (PointerEventData.InputButton)3)
        {
            Blockshow.Roate = false;
            _x = Blockshow.x;
            _y = Blockshow.y;
        }
    }

    public void RendeTemplateIconCopy()
    {
        Blockshow.x = _x;
        Blockshow.y = _y;
        Blockshow.InitPos();
        Command.CreateFromTemplateToView(Blockshow.Targer.gameObject, Date.Template);
        RawImage _raw = Icon.GetComponent<RawImage>();
        _raw.texture = Rendertexture;
        Camera _camera = Blockshow.GetComponent<Camera>();
        _camera.targetTexture = Rendertexture;
    }

    public void DelTemplateCopy()
    {
        // Same flow as DelTemplate with a different prompt and sound; Cancel leaves the entry in
        // place.
        if (WinAPI.MessageBox("是否禁止此接口", "关闭接口", MessageBoxType.MB_OKCANCEL) == MessageBoxResult.IDCANCEL)
        {
            return;
        }

        TemplateUI.DelTemplate(this);
        Command.CmdPlaySound(SoundController.Sound.PutDownNoLink);
    }
}
