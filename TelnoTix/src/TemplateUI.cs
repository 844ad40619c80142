/*
 * Keeps the scrollable list of saved templates: each template is an XML file in the config folder
 * under StreamingAssets, shown as a TemplateBtn cloned from TempUI. Start reads every file and
 * builds the list, and a Toggle switches icon refreshing on and off. While refreshing is on, a
 * coroutine walks _refreshTempUIList and renders one entry's preview per frame, over and over.
 * Saving or deleting a template stops that coroutine, rebuilds the queue from the entries whose
 * IsRefresh is false and starts it again, because the queue must not change while the coroutine is
 * iterating over it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Object = UnityEngine.Object;
using Toggle = UnityEngine.UI.Toggle;

public class TemplateUI : MonoBehaviour
{
    public GameObject TempUI;

    public BlockShow Blockshow;

    public ScrollRect TemplateScrollrect;
    
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is null while this component is disabled.
    /// </summary>
    public static TemplateUI Instance => _instance;

    private static TemplateUI _instance;
    
    /// <summary>
    /// Every entry created by InitTemplateList; the source used to rebuild the refresh queue.
    /// </summary>
    private List<GameObject> _gameObjectsTempUIList = new List<GameObject>();
    
    
    /// <summary>
    /// Entries whose icons RenderTemplateIcon renders in turn. NewTemplate and DelTemplate stop the
    /// coroutine before clearing or refilling it, since changing a List during its foreach throws
    /// InvalidOperationException on the next step.
    /// </summary>
    private List<GameObject> _refreshTempUIList = new List<GameObject>();
    
    void Start()
    {
        // ClickUI receives the toggle's new value and starts or stops icon rendering to match.
        Toggle _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(ClickUI);

        List<TemplateXml> _templates = GetTemplateXml();
        // GetTemplateXml returns null rather than an empty list when no file exists, hence both
        // checks.
        if (_templates != null && _templates.Count > 0)
        {
            InitTemplateList(_templates);
        }
    }

    void Update()
    {
    }

    private void OnEnable()
    {
        _instance = this;
    }

    private void OnDisable()
    {
        _instance = null;
    }

    private void ClickUI(bool _toggle)
    {
        if (_toggle)
        {
            foreach (var _temp in _gameObjectsTempUIList)            
            {
                TemplateBtn _t = _temp.GetComponent<TemplateBtn>();
                if (_t)
                {
                    if (!_t.IsRefresh)
                    {
                        _refreshTempUIList.Add(_temp);
                    }
                }
            }
            // Started by name so that StopCoroutine with the same name can stop it; the string
            // overload of StopCoroutine only stops coroutines that were started by string.
            StartCoroutine(nameof(RenderTemplateIcon));

        }
        else
        {
            StopCoroutine(nameof(RenderTemplateIcon));
            _refreshTempUIList.Clear();
        }
    }

    public void InitTemplateList(List<TemplateXml> templates)
    {
        // One entry per template, in the order the files were returned.
        foreach (var temp in templates)
        {
            GameObject tempui = NewTemplateBtn(temp);
            _gameObjectsTempUIList.Add(tempui);
        }
    }

    /// <summary>
    /// 每帧绘制一条 ，多余的物体清空
    /// </summary>
    IEnumerator RenderTemplateIcon()
    {
        // Runs until stopped. With three queued entries A, B and C it renders A, waits for the end
        // of the frame so the camera draws into A's texture, then does B, then C, and starts over
        // with A.
        while (true)
        {
            foreach (var obj in _refreshTempUIList)
            {
                // Blockshow must be active for its camera to render.
                Blockshow.gameObject.SetActive(true);
                var temp = obj.GetComponent<TemplateBtn>();
                temp.RendeTemplateIcon();
                yield return new WaitForEndOfFrame();
            }
            // Yields once per pass so an empty queue does not loop forever inside one frame and
            // freeze the game.
            yield return null;
        }
    }

    public GameObject NewTemplateBtn(TemplateXml _temp)
    {
        // The clone is parented next to TempUI so it appears in the same list.
        var _go = Instantiate(TempUI);
        _go.SetActive(true);
        _go.name = "TempUI";
        _go.transform.SetParent(TempUI.transform.parent);
        // SetParent keeps the world transform by default, which can leave a local scale other than
        // 1 under a scaled canvas, so the scale is reset.
        _go.transform.localScale = new Vector3(1,1,1);
        var _btn = _go.GetComponent<TemplateBtn>();
        // Set before InitTemplateBtn, since the button's handlers read Date.Template.
        _btn.Date = _temp;
        _btn.InitTemplateBtn(TemplateScrollrect);
        return _go;
    }

    /// <summary>
    /// 保存模块
    /// </summary>
    public void NewTemplate()
    {
        Template _t = Command.CreateTemplateFromSelection();

        // On null nothing is written or added.
        if (_t == null)
        {
            return;
        }
        NewTemplate(_t);
    }

    /// <summary>
    ///  保存UI
    /// </summary>
    public void NewTemplate(Template _t)
    {
        // Stop first so the queue can be cleared and refilled without disturbing the running
        // foreach.
        StopCoroutine(nameof(RenderTemplateIcon));

        _refreshTempUIList.Clear();
        
        foreach (var _temp in _gameObjectsTempUIList)
        {
            TemplateBtn _t1 = _temp.GetComponent<TemplateBtn>();
            if (!_t1.IsRefresh)
            {
                _refreshTempUIList.Add(_temp);
            }
        }

        TemplateXml t = new TemplateXml(_t);
        TemplateToXml(t);
        
        // The new entry goes into the refresh queue so its icon is drawn on the next passes.
        _refreshTempUIList.Add(NewTemplateBtn(t));
         
        StartCoroutine(nameof(RenderTemplateIcon));
    }

    /// <summary>
    /// FIlE 模块保存路径
    /// </summary>
    public void TemplateToXml(TemplateXml _temp)
    {
        // Same folder that GetTemplateXml and DelTemplate use; it is created if missing so the
        // StreamWriter does not fail on a missing directory.
        string _path = Application.streamingAssetsPath + "/config/";
        if (!Directory.Exists(_path))
        {
            Directory.CreateDirectory(_path);
        }

        // The file name comes from the template; an existing file with that name is overwritten,
        // since append is false.
        _path += _temp.XmlFileName;
        using (StreamWriter sw = new StreamWriter(_path, false))
        {
            XmlSerializer xml = new XmlSerializer(typeof(TemplateXml));
            xml.Serialize(sw, _temp);
        }
    }

    /// <summary>
    /// 读取模块
    /// </summary>
    public List<TemplateXml> GetTemplateXml()
    {
        string _path = Application.streamingAssetsPath + "/config/";
        if (!Directory.Exists(_path))
        {
            Directory.CreateDirectory(_path);
        }

        DirectoryInfo _folder = new DirectoryInfo(_path);
        // Searches subfolders too. Only files ending in .FileFormat are loaded, so a template
        // saved by TemplateToXml comes back only if its XmlFileName has that extension.
        FileInfo[] _file = _folder.GetFiles("*.FileFormat", SearchOption.AllDirectories);
        if (_file.Length > 0)
        {
            List<TemplateXml> _temps = new List<TemplateXml>();
            foreach (var f in _file)
            {
                XmlSerializer _xml = new XmlSerializer(typeof(TemplateXml));
                using (var _stream = f.OpenRead())
                {
                    // A file that cannot be deserialized throws here and stops the whole load, so
                    // Start builds no list.
                    _temps.Add(_xml.Deserialize(_stream) as TemplateXml);
                }
            }

            return _temps;
        }

        // Null, not an empty list, when the folder has no matching file.
        return null;
    }

    public void DelTemplate(TemplateBtn _temp)
    {
        // Order matters: stop the coroutine, empty the queue that may still hold this entry, and
        // drop the entry from the master list before rebuilding, so the destroyed object is never
        // queued again.
        StopCoroutine(nameof(RenderTemplateIcon));
        
        _refreshTempUIList.Clear();
        
        _gameObjectsTempUIList.Remove(_temp.gameObject);

        // File.Delete does not throw when the file is already gone.
        File.Delete(Application.streamingAssetsPath + "/config/" + _temp.Date.XmlFileName);

        // Destroy takes effect at the end of the frame, so the calling TemplateBtn can still
        // finish its method.
        Object.Destroy(_temp.gameObject);
        
        foreach (var _temp1 in _gameObjectsTempUIList )
        {
            TemplateBtn _t = _temp1.GetComponent<TemplateBtn>();
            if (!_t.IsRefresh)
            {
                _refreshTempUIList.Add(_temp1);
            }
        }

        StartCoroutine(nameof(RenderTemplateIcon));
    }

    /// <summary>
    /// Same setup as Start.
    /// </summary>
    private void StartCopy()
    {
        Toggle _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(ClickUI);

        List<TemplateXml> _templates = GetTemplateXml();
        if (_templates != null && _templates.Count > 0)
        {
            InitTemplateList(_templates);
        }
    }

    private void ClickUICopy(bool _toggle)
    {
        if (_toggle)
        {
            foreach (var _temp in _gameObjectsTempUIList)            
            {
                TemplateBtn _t = _temp.GetComponent<TemplateBtn>();
                if (_t)
                {
                    if (!_t.IsRefresh)
                    {
                        _refreshTempUIList.Add(_temp);
                    }
                }
            }
            StartCoroutine(nameof(RenderTemplateIcon));

        }
        else
        {
            StopCoroutine(nameof(RenderTemplateIcon));
            _refreshTempUIList.Clear();
        }
    }

    public void InitTemplateListCopy(List<TemplateXml> templates)
    {
        foreach (var temp in templates)
        {
            GameObject tempui = NewTemplateBtn(temp);
            _gameObjectsTempUIList.Add(tempui);
        }
    }

    /// <summary>
    /// Like NewTemplateBtn, but the clone is left inactive, named TempUI1 and given a fixed
    /// non-uniform scale; it is still wired with InitTemplateBtn.
    /// </summary>
    public GameObject NewTemplateBtnCopy(TemplateXml _temp)
    {
        var _go = Instantiate(TempUI);
        _go.SetActive(false);
        _go.name = "TempUI1";
        _go.transform.SetParent(TempUI.transform.parent);
        _go.transform.localScale = new Vector3(0.37599888f,0.5764126f,0.54611903f);
        var _btn = _go.GetComponent<TemplateBtn>();
        _btn.Date = _temp;
        _btn.InitTemplateBtn(TemplateScrollrect);
        return _go;
    }

    /// <summary>
    /// 保存模块
    /// </summary>
    public void NewTemplateCopy(Template _t)
    {
        // Same steps as NewTemplate(Template): stop, rebuild the queue, save, add the new entry,
        // restart.
        StopCoroutine(nameof(RenderTemplateIcon));

        _refreshTempUIList.Clear();
        
        foreach (var _temp in _gameObjectsTempUIList)
        {
            TemplateBtn _t1 = _temp.GetComponent<TemplateBtn>();
            if (!_t1.IsRefresh)
            {
                _refreshTempUIList.Add(_temp);
            }
        }

        TemplateXml t = new TemplateXml(_t);
        TemplateToXml(t);
        
        _refreshTempUIList.Add(NewTemplateBtn(t));
         
        StartCoroutine(nameof(RenderTemplateIcon));
    }

    public void TemplateToXmlCopy(TemplateXml _temp)
    {
        string _path = Application.streamingAssetsPath + "/config/";
        if (!Directory.Exists(_path))
        {
            Directory.CreateDirectory(_path);
        }

        _path += _temp.XmlFileName;
        using (StreamWriter sw = new StreamWriter(_path, false))
        {
            XmlSerializer xml = new XmlSerializer(typeof(TemplateXml));
            xml.Serialize(sw, _temp);
        }
    }

    /// <summary>
    /// Same as GetTemplateXml, including the null result when no file matches.
    /// </summary>
    public List<TemplateXml> GetTemplateXmlCopy()
    {
        string _path = Application.streamingAssetsPath + "/config/";
        if (!Directory.Exists(_path))
        {
            Directory.CreateDirectory(_path);
        }

        DirectoryInfo _folder = new DirectoryInfo(_path);
        FileInfo[] _file = _folder.GetFiles("*.FileFormat", SearchOption.AllDirectories);
        if (_file.Length > 0)
        {
            List<TemplateXml> _temps = new List<TemplateXml>();
            for (int i = 0; i < _file.Length; i++)
            {
                var f = _file[i];
                XmlSerializer _xml = new XmlSerializer(typeof(TemplateXml));
                using (var _stream = f.OpenRead())
                {
                    _temps.Add(_xml.Deserialize(_stream) as TemplateXml);
                }
            }

            return _temps;
        }

        return null;
    }

    public void DelTemplateCopy(TemplateBtn _temp)
    {
        // Same order of steps as DelTemplate, for the same reason.
        StopCoroutine(nameof(RenderTemplateIcon));
        
        _refreshTempUIList.Clear();
        
        _gameObjectsTempUIList.Remove(_temp.gameObject);

        File.Delete(Application.streamingAssetsPath + "/config/" + _temp.Date.XmlFileName);

        Object.Destroy(_temp.gameObject);
        
        foreach (var _temp1 in _gameObjectsTempUIList )
        {
            TemplateBtn _t = _temp1.GetComponent<TemplateBtn>();
            if (!_t.IsRefresh)
            {
                _refreshTempUIList.Add(_temp1);
            }
        }

        StartCoroutine(nameof(RenderTemplateIcon));
    }
}
