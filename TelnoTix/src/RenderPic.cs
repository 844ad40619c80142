/*
 * Polls the server for render jobs and turns each job into an uploaded screenshot. While idle,
 * Update asks WebInterface for a job every 2 seconds. GetFile and CallBackGetFile then download
 * the job's paths one at a time into a "builder" folder beside the data folder. Once a scene file
 * and a settings JSON are both on disk, the settings place the camera, light and reflection, and
 * creator loads the scene. The camera image is then saved as a PNG and uploaded. isNeedCheck gates
 * polling, and each failure or finish path sets it back to true.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class RenderPic : MonoBehaviour
{
    public RawImage texture;
    public Camera ShotCamera;
    public Creator creator;
    public Transform LightPoint;
    public Transform Reflection;
    private RenderImageData imageData;
    /// <summary>
    /// True means idle and polling; it stays false while a job is being downloaded, loaded or
    /// captured.
    /// </summary>
    private bool isNeedCheck = true;
    /// <summary>
    /// Countdown in seconds, so the first request goes out 2 seconds after start and later ones 2
    /// seconds after returning to idle.
    /// </summary>
    private float currtime = 2f;
    //文件下载列表
    private List<string> needfilelist = new List<string>();
    //已下载的本地文件列表
    private List<string> localfilenlist = new List<string>();
    
    /// <summary>
    /// Picks the quality level named "simple" if one exists; otherwise the project's quality
    /// setting stays as it is.
    /// </summary>
    private void Start()
    {
        Global.RenderMode = true;
        string[] names = QualitySettings.names;
        for (int i = 0; i < names.Length; i++)
        {
            if (names[i] == "simple")
            {
                QualitySettings.SetQualityLevel(i, true);
                break;
            }
        }
    }
    private void Update()
    {
        if(isNeedCheck)
        {
            currtime -= Time.deltaTime;
            if(currtime<0)
            {
                Debug.Log("请求数据");
                currtime = 2;
                // Cleared before the coroutine starts so later frames do not send a second request
                // while this one is pending.
                isNeedCheck = false;
                StartCoroutine(WebInterface.GetNeedRenderData(CallBackGetNeedRenderData));
            }
        }
    }
    //开始下载文件
    private void CallBackGetNeedRenderData( BuilderData builderData)
    {
        if(null!= builderData)
        {
            isNeedCheck = false;
            Debug.Log("收到数据");
            needfilelist = builderData.pathlist;
            localfilenlist.Clear();
            imageData = null;
            // The job id is kept in PlayerPrefs and read back in CallBackRenderFinish as the
            // upload key.
            PlayerPrefs.SetString("renderlogkey", builderData._id);//主项目id
            StartCoroutine(GetFile(CallBackGetFile));
        }
        else
        {
            Debug.Log("无数据");
            isNeedCheck = true;
        }
       
    }

    /// <summary>
    /// Downloads only the first entry of needfilelist; CallBackGetFile removes that entry and
    /// starts this coroutine again, so files arrive strictly in order. An empty list reports null,
    /// which returns to polling.
    /// </summary>
    IEnumerator GetFile(System.Action<byte[]> callback)
    {
        if (needfilelist==null || needfilelist.Count==0)
        {
            callback(null);
        }
        else
        {
            UnityWebRequest request = UnityWebRequest.Get(WebInterface.serverURL + needfilelist[0]);
            Debug.Log(request.url);
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log(request.error);
                // A failed download drops the rest of the job; the next job's list replaces
                // needfilelist.
                callback(null);
            }
            else
            {
                Debug.Log("dedao");
                callback(request.downloadHandler.data);
            }
        }
    }

    private void CallBackGetFile(byte[] bytes)
    {
        if (null == bytes)
        {
            isNeedCheck = true;
            return;
        }
        Debug.Log("下载完成" + bytes.Length);
        // Parent of Application.dataPath plus "\builder\"; for example, "C:/App/App_Data" gives
        // "C:/App\builder\".
        string path_build = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/')) + @"\builder\";
        if (!Directory.Exists(path_build))
        {
            Directory.CreateDirectory(path_build);
        }
        // "Assets/Resources/a/b.obj" becomes "/a/b.obj", which is appended under the builder
        // folder.
        string relaypath = needfilelist[0].Replace("Assets/Resources", string.Empty);
        string s_path_t = path_build + relaypath;
        // A path that resolves outside the builder folder, such as one containing "..", is not
        // written and not added to localfilenlist, but it is still removed from the queue.
        bool inside = IsInsideFolder(path_build, s_path_t);
        if (inside)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_path_t));
            // Deleting first means the FileInfo check below finds no file, so Create starts from
            // an empty file instead of overwriting only the leading bytes.
            File.Delete(s_path_t);
            FileStream fs_t;
            FileInfo t = new FileInfo(s_path_t);
            if (!t.Exists)
            {
                fs_t = t.Create();
            }
            else
            {
                fs_t = new FileStream(s_path_t, FileMode.OpenOrCreate);
            }
            //写入字节
            fs_t.Write(bytes, 0, bytes.Length);
            fs_t.Flush();
            fs_t.Close();
        }
        else
        {
            Debug.Log("路径无效" + needfilelist[0]);
        }

        needfilelist.RemoveAt(0);
        if (inside)
        {
            localfilenlist.Add(s_path_t);
        }
        if (null!= needfilelist && needfilelist.Count > 0)
        {
            StartCoroutine(GetFile(CallBackGetFile));
        }
        else
        {
            //下载完成 场景加载
            Debug.Log("下载完成");
            string cmdpath = string.Empty;
            // Matches by substring, not by ending. If several scene files match, the last one
            // wins. The settings file is deserialized and applied as soon as it is found.
            foreach (var item in localfilenlist)
            {
                if(item.Contains(Path.GetExtension(Global.ModelFileName)))     
                {
                    Debug.Log("场景文件下载完成");
                    cmdpath = item;
                }
                else if(item.Contains(Global.RenderSettingName))
                {
                    Debug.Log("状态文件下载完成");
                    using (StreamReader sr = File.OpenText(item))
                    {
                        string s = sr.ReadToEnd();
                        imageData = JsonConvert.DeserializeObject<RenderImageData>(s);
                        SetScene(imageData);
                    }
                }
            }
            // Both the scene path and the parsed settings are required; otherwise the job is
            // abandoned and polling resumes.
            if(cmdpath!=string.Empty && null!= imageData)
            {
                creator.Load(cmdpath, CallBackCmdFileLoadNotSave);
            }
            else
            {
                isNeedCheck = true;
            }
           
        }
    }

    private static bool IsInsideFolder(string baseFolder, string path)
    {
        string fullBase = Path.GetFullPath(baseFolder);
        string fullPath = Path.GetFullPath(path);
        // Both paths are normalized with GetFullPath before the ordinal prefix test, so separators
        // and relative segments are compared in resolved form.
        return fullPath.StartsWith(fullBase, System.StringComparison.Ordinal);
    }

    private void SetScene(RenderImageData imageData)
    {
        if (null!= imageData)
        {
            Debug.Log("摄像机位置" + imageData.CameraPosition);

            ShotCamera.transform.parent.position = imageData.CameraPosition;
            ShotCamera.transform.parent.rotation = imageData.CameraRotation;
            SetLight(imageData.LightPosition);
            // Mirrors the camera position across the y = 0 plane; a camera at (3, 5, 2) puts the
            // reflection at (3, -5, 2).
            Reflection.position = new Vector3(imageData.CameraPosition.x, -imageData.CameraPosition.y, imageData.CameraPosition.z);
        }
    }

    private void SetLight(string lightname)
    {
        // Destroy is deferred to the end of the frame, so old lights still exist while the new one
        // is added.
        foreach (Transform item in LightPoint)
        {
            Destroy(item.gameObject);
        }
        if (lightname == null || lightname == string.Empty)
        {
            // A null or empty name falls back to the prefab "Prefabs/lightyun/light_17".
            lightname = "17";
        }
        GameObject go = Instantiate(Resources.Load("Prefabs/lightyun/light_" + lightname)) as GameObject;
        go.transform.SetParent(LightPoint);
        go.transform.localPosition = new Vector3(0, 0, 0);
    }

    private void CallBackCmdFileLoadNotSave(bool isCmdOk)
    {
        Debug.Log(isCmdOk);
        if (isCmdOk)
        {
            // Capture waits 1 second after the scene loads.
            Invoke("ScreenShoot", 1);
        }
        else
        {
            isNeedCheck = true;
        }
    }

    private void ScreenShoot()
    {
        Debug.Log("截图");
        if (imageData.ImageSize == null || imageData.ImageSize == string.Empty)
        {
            imageData.ImageSize = "1920x1080";
        }
        // "1920x1080" splits into width 1920 and height 1080. Something like "1920*1080" gives one
        // part and sends the job back to polling without a capture.
        string[] sizes = imageData.ImageSize.Split('x');
        float width, height;
        if (sizes.Length != 2 || !float.TryParse(sizes[0], out width) || !float.TryParse(sizes[1], out height))
        {
            isNeedCheck = true;
            return;
        }
        byte[] screenBytes = CaptureScreen(ShotCamera, new Rect(0, 0, width, height));
        Debug.Log("截图完成");
        CallBackRenderFinish(screenBytes);
    }

    /// <summary>
    /// Renders the camera into a RenderTexture of the requested size and reads it into an RGB24
    /// texture. The texture is encoded as PNG and written next to the downloaded file whose
    /// extension matches BackResultName, with that extension swapped for ".png". It returns null
    /// when no such file exists, which skips the upload.
    /// </summary>
    private byte[] CaptureScreen(Camera camera, Rect rect)
    {
        // 创建 RenderTexture
        RenderTexture renderTexture = new RenderTexture((int)rect.width, (int)rect.height, 0);

        // 相机渲染到 RenderTexture
        camera.targetTexture = renderTexture;
        camera.Render();

        // 从 RenderTexture 读取到 Texture2D
        RenderTexture.active = renderTexture;
        Texture2D texture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        texture.ReadPixels(rect, 0, 0);
        texture.Apply();

        // 相机默认设置
        camera.targetTexture = null;
        RenderTexture.active = null;

        // Destroy RenderTexture
        Destroy(renderTexture);

        // 编码png 或其他格式的 编码文件
        byte[] bytes = texture.EncodeToPNG();
        Destroy(texture);

        string local_expoter = string.Empty;

        foreach (var item in localfilenlist)
        {
            if(item.Contains(Path.GetExtension(Global.BackResultName)))
            {
                local_expoter = item.Replace(Path.GetExtension(Global.BackResultName), ".png");
                break;
            }
        }
        if(local_expoter== string.Empty)
        {
            return null;
        }
        File.WriteAllBytes(local_expoter, bytes);
        return bytes;
    }

    /// <summary>
    /// Polling resumes right after the upload coroutine starts; it does not wait for the upload to
    /// finish.
    /// </summary>
    private void CallBackRenderFinish(byte[] bytes)
    {
        if(null!= bytes)
        {
            string keys = PlayerPrefs.GetString("renderlogkey");
            StartCoroutine(
                 WebInterface.UpLoadPic(keys, bytes)
                );
        }
        isNeedCheck = true;
    }
}

/// <summary>
/// Job description returned by GetNeedRenderData. _id becomes the upload key, and each pathlist
/// entry is appended to serverURL for download.
/// </summary>
public class BuilderData
{
    public string login_id { set; get; }
    public string planid { set; get; }
    public string _id { set; get; }
    public List<string> pathlist { get; set; }
}
