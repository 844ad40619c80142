/*
 * Talks to a remote server through Unity coroutines. At startup it posts device details, stores
 * the returned time window in Global.BlockBoxTime and sets Global.WorkingMode. It then fetches a
 * start and an end time. Once the end time arrives it sets a flag that, after Begin is called,
 * makes Update load scene 1. Static coroutines cover login, registration, image downloads,
 * uploading .aceb files found in a Builds folder, and checking upload state by an id kept in
 * PlayerPrefs under "renderid". Most request methods report failure through their callback (null,
 * false, DataState.NULL or WorkingType.本地), and the IEnumerator methods only run when passed to
 * StartCoroutine.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class WebInterface : MonoBehaviour
{

    #region 用不到的
    /// <summary>
    /// Every endpoint is built by appending a name such as "GetTime" or "upload/" directly to this
    /// value, so it must end with a slash.
    /// </summary>
    public static string serverURL = "http://101.132.130.192:8080/";
    /// <summary>
    /// Becomes true in only one place, at the end of WebGetGameTime after the end time parses;
    /// Update reads it.
    /// </summary>
    private bool isOnline;
    /// <summary>
    /// Set by Begin and never cleared; Update needs it together with isOnline before it loads scene
    /// 1.
    /// </summary>
    private bool isBegin;


    public  static List<byte[]> upLoadList = new List<byte[]>();

    public static bool needUpLoadFile = false;




    /// <summary>
    /// Starts the server handshake without waiting for it, then logs device details as alternating
    /// key and value strings. DIRTY is PlayerPrefs "version", which reads 0 if it was never stored.
    /// </summary>
    private void Start()
    {
        StartCoroutine(WebGetTime());
        LogOutput.Log(LogTopic.SystemInfo,
          "GUID",
          SystemInfo.deviceUniqueIdentifier,
          "DEVICE",
          SystemInfo.deviceName,
          "CPU",
          SystemInfo.processorType,
          "RAM",
          SystemInfo.systemMemorySize.ToString(),
          "OS",
          SystemInfo.operatingSystem,
          "GPU",
          SystemInfo.graphicsDeviceName,
          "GPU_TYPE",
          SystemInfo.graphicsDeviceType.ToString() + " @ " + Screen.width + " x " + Screen.height,
          "VRAM",
          SystemInfo.graphicsMemorySize.ToString(),
          "DIRTY",
          PlayerPrefs.GetInt("version").ToString()
          );
    }

    void CyreateListWrapper()
    {
        StartCoroutine(WebGetTime());
        LogOutput.Log(LogTopic.SystemInfo,
          "GUID",
          SystemInfo.deviceUniqueIdentifier,
          "DEVICE",
          SystemInfo.deviceName,
          "CPU",
          SystemInfo.processorType,
          "RAM",
          SystemInfo.systemMemorySize.ToString(),
          "OS",
          SystemInfo.operatingSystem,
          "GPU",
          SystemInfo.graphicsDeviceName,
          "GPU_TYPE",
          SystemInfo.graphicsDeviceType.ToString() + " @ " + Screen.width + " x " + Screen.height,
          "VRAM",
          SystemInfo.graphicsMemorySize.ToString(),
          "DIRTY",
          PlayerPrefs.GetInt("version").ToString()
          );
    }
    #endregion

    /// <summary>
    /// 积木盒与web连接
    /// </summary>
    private void Update()
    {
        //连接成功，触发道具界面
        foreach (var item in System.Environment.GetCommandLineArgs())
        {
            // Runs every frame. Any launch argument ending in .aceb, compared lower-cased so
            // "Level.ACEB" also matches, loads scene 1 whatever the online state is.
            if (item.ToLower().EndsWith(".aceb"))
            {
                SceneManager.LoadScene(1);
            }
        }

        // Both conditions are needed: the user pressed start, and the time fetch reached its end.
        // Handshake failures in scene 0 load scene 1 themselves instead of going through this
        // path.
        if (isBegin)
        {
            if (isOnline)
            {
                SceneManager.LoadScene(1);
            }
        }
    }

    /// <summary>
    /// 开始按钮连接
    /// </summary>
    public void Begin()
    {
        // Only sets the flag. The scene change happens in a later Update, once isOnline is also
        // true.
        isBegin = true;
        Debug.Log(isBegin);
    }


    #region Web

    /// <summary>
    /// 别的东西要用
    /// </summary>
    /// <param name="callback"></param>
    /// <returns></returns>  
    public static IEnumerator WebReGetTime(System.Action<WorkingType> callback = null)
    {
        // Runs the same three-step exchange as WebGetTime and WebGetGameTime, chained in one
        // static coroutine. It reports the outcome through the optional callback instead of
        // loading scenes. The graphics type sent here has no screen size appended.
        WWWForm form = new WWWForm();
        form.AddField("_id", SystemInfo.deviceUniqueIdentifier);
        form.AddField("devicename", SystemInfo.deviceName);
        form.AddField("processortype", SystemInfo.processorType);
        form.AddField("systemmemorysize", SystemInfo.systemMemorySize.ToString());
        form.AddField("operatingsystem", SystemInfo.operatingSystem);
        form.AddField("graphicsdevicename", SystemInfo.graphicsDeviceName);
        form.AddField("graphicsdevicetype", SystemInfo.graphicsDeviceType.ToString());
        form.AddField("graphicsmemorysize", SystemInfo.graphicsMemorySize.ToString());

        UnityWebRequest www = UnityWebRequest.Post(serverURL + "GetTime", form);
        yield return www.SendWebRequest();

        // Set to 网络 as soon as the response returns; each failure branch below sets it back to 本地.
        Global.WorkingMode = WorkingType.网络;

        // Only isNetworkError is tested here, so a response with an HTTP error status still goes
        // on to JSON parsing.
        if (www.isNetworkError)
        {
            Debug.Log(www.error);
            Global.WorkingMode = WorkingType.本地;
            Global.BlockBoxTime = new BlockBoxTimeData();
            if (callback != null)
                callback(WorkingType.本地);
        }
        else{
            try
            {
                // The Debug.Log lines sit inside the try as well. If the body deserializes to
                // null, reading .active throws NullReferenceException and is handled as a failure:
                // state is reset and the callback gets 本地.
                Global.BlockBoxTime = JsonConvert.DeserializeObject<BlockBoxTimeData>(www.downloadHandler.text);
                Debug.Log(Global.BlockBoxTime.active);
                Debug.Log(Global.BlockBoxTime.starttime);
                Debug.Log(Global.BlockBoxTime.endtime);
            }
            catch (System.Exception)
            {
                Global.WorkingMode = WorkingType.本地;
                Global.BlockBoxTime = new BlockBoxTimeData();
                if (callback != null)
                    callback(WorkingType.本地);
                yield break;
            }
            // The second request expects the start time as a plain integer. For example, a body of
            // "1500" parses, while "15.5" or an empty body throws, giving 本地 and ending the
            // coroutine.
            www = UnityWebRequest.Get("http://www.timesource.example/add_goods.php?act=start");
            yield return www.SendWebRequest();

            if (www.isNetworkError)
            {
                Debug.Log(www.error);
                // From this step on, failures keep the BlockBoxTime already deserialized and only
                // switch the mode.
                Global.WorkingMode = WorkingType.本地;
                if (callback != null)
                    callback(WorkingType.本地);
            }
            else
            {
                List<string> str = new List<string>();
                str.Add(www.downloadHandler.text);
                // Guards the parse below against a null BlockBoxTime before starttime is written.
                if (Global.BlockBoxTime == null)
                    Global.BlockBoxTime = new BlockBoxTimeData();
                try
                {
                    Global.BlockBoxTime.starttime = long.Parse(www.downloadHandler.text);
                }
                catch (System.Exception)
                {
                    Global.WorkingMode = WorkingType.本地;
                    if (callback != null)
                        callback(WorkingType.本地);
                    yield break;
                }
                // The third request fetches the end time in the same plain integer form,
                // overwriting the end time from the JSON step.
                www = UnityWebRequest.Get("http://www.timesource.example/add_goods.php?act=end");
                yield return www.SendWebRequest();

                if (www.isNetworkError)
                {
                    Debug.Log(www.error);
                    Global.WorkingMode = WorkingType.本地;
                    if (callback != null)
                        callback(WorkingType.本地);
                }
                else
                {
                    str.Add(www.downloadHandler.text);
                    try
                    {
                        Global.BlockBoxTime.endtime = long.Parse(www.downloadHandler.text);
                    }
                    catch (System.Exception)
                    {
                        Global.WorkingMode = WorkingType.本地;
                        if (callback != null)
                            callback(WorkingType.本地);
                        yield break;
                    }
                    // The callback receives 网络 only when all three responses arrived and parsed.
                    if (callback != null)
                        callback(WorkingType.网络);
                }
            }
        }

    }

    /// <summary>
    /// 连线
    /// </summary>
    /// <returns></returns>
    public IEnumerator WebGetTime()
    {
        // Posts the same device fields as WebReGetTime, except that the graphics type has the
        // screen size appended, for example "Direct3D11 @ 1920 x 1080". On success it starts
        // WebGetGameTime without waiting, so this coroutine finishes before the times arrive.
        WWWForm form = new WWWForm();
        form.AddField("_id", SystemInfo.deviceUniqueIdentifier);
        form.AddField("devicename", SystemInfo.deviceName);
        form.AddField("processortype", SystemInfo.processorType);
        form.AddField("systemmemorysize", SystemInfo.systemMemorySize.ToString());
        form.AddField("operatingsystem", SystemInfo.operatingSystem);
        form.AddField("graphicsdevicename", SystemInfo.graphicsDeviceName);
        form.AddField("graphicsdevicetype", SystemInfo.graphicsDeviceType.ToString() + " @ " + Screen.width + " x " + Screen.height);
        form.AddField("graphicsmemorysize", SystemInfo.graphicsMemorySize.ToString());

        UnityWebRequest www = UnityWebRequest.Post(serverURL + "GetTime", form);
        yield return www.SendWebRequest();

        Global.WorkingMode = WorkingType.网络;

        if (www.isNetworkError)
        {
            Debug.Log(www.error);
            Global.WorkingMode = WorkingType.本地;
            Global.BlockBoxTime = new BlockBoxTimeData();
            // On failure the app still moves on. From the first scene (build index 0) it loads
            // scene 1 directly in 本地 mode without waiting for Begin. In any other scene only the
            // globals change.
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                SceneManager.LoadScene(1);
            }
        }
            else{
                try
                {
                    Global.BlockBoxTime = JsonConvert.DeserializeObject<BlockBoxTimeData>(www.downloadHandler.text);
                    Debug.Log(Global.BlockBoxTime.active);
                    Debug.Log(Global.BlockBoxTime.starttime);
                    Debug.Log(Global.BlockBoxTime.endtime);
                    // StartCoroutine sits inside the try, so it runs only after the JSON parsed
                    // and the logs succeeded.
                    StartCoroutine(WebGetGameTime());
                }
                catch (System.Exception)
                {
                    Global.WorkingMode = WorkingType.本地;
                    Global.BlockBoxTime = new BlockBoxTimeData();
                    Debug.Log("转换报错");
                    if (SceneManager.GetActiveScene().buildIndex == 0)
                    {
                        SceneManager.LoadScene(1);
                    }
                }
            }
    }
    /// <summary>
    /// Fetches the start and then the end time as plain text into Global.BlockBoxTime. Each network
    /// or parse failure sets 本地 and, when in scene 0, loads scene 1.
    /// </summary>
    private IEnumerator WebGetGameTime()
    {
        UnityWebRequest www = UnityWebRequest.Get("http://www.timesource.example/add_goods.php?act=start");
        yield return www.SendWebRequest();

        if (www.isNetworkError)
        {
            Debug.Log(www.error);
            Global.WorkingMode = WorkingType.本地;
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                SceneManager.LoadScene(1);
            }
        }
        else
        {
            List<string> str = new List<string>();
            str.Add(www.downloadHandler.text);
            // Keeps the starttime write below from dereferencing null if BlockBoxTime was never
            // filled.
            if (Global.BlockBoxTime == null)
                Global.BlockBoxTime = new BlockBoxTimeData();
            try
            {
                Global.BlockBoxTime.starttime = long.Parse(www.downloadHandler.text);
            }
            catch (System.Exception)
            {
                Global.WorkingMode = WorkingType.本地;
                Debug.Log("转换报错");
                if (SceneManager.GetActiveScene().buildIndex == 0)
                {
                    SceneManager.LoadScene(1);
                }
            }

            www = UnityWebRequest.Get("http://www.timesource.example/add_goods.php?act=end");
            yield return www.SendWebRequest();

            if (www.isNetworkError)
            {
                Debug.Log(www.error);
                Global.WorkingMode = WorkingType.本地;
                if (SceneManager.GetActiveScene().buildIndex == 0)
                {
                    SceneManager.LoadScene(1);
                }
            }
            else
            {
                str.Add(www.downloadHandler.text);
                try
                {
                    Global.BlockBoxTime.endtime = long.Parse(www.downloadHandler.text);
                }
                catch (System.Exception)
                {
                    Global.WorkingMode = WorkingType.本地;
                    Debug.Log("转换报错");
                    if (SceneManager.GetActiveScene().buildIndex == 0)
                    {
                        SceneManager.LoadScene(1);
                    }
                    yield break;
                }
                // Reached only after the end-time body parses. Update then loads scene 1 once
                // Begin has been called.
                isOnline = true;
            }
        }
    }

    /// <summary>
    /// 游戏结束
    /// </summary>
    /// <returns></returns>
    public static IEnumerator WebGameEnd()
    {
        // Posts the device id and Creator.InstanceCursor. The response and any error are not
        // examined.
        WWWForm form = new WWWForm();
        form.AddField("_id", SystemInfo.deviceUniqueIdentifier);
        form.AddField("blockinstancecursor", Creator.InstanceCursor.ToString());

        UnityWebRequest www = UnityWebRequest.Post(serverURL + "GameEnd", form);
        yield return www.SendWebRequest();

    }




    /// <summary>
    /// 登陆
    /// </summary>
    public static IEnumerator Login(string username, string password, System.Action<UserData> callBack)
    {
        WWWForm form = new WWWForm();
        // Null credentials are sent as empty strings.
        form.AddField("username", username ?? string.Empty);
        form.AddField("password", password ?? string.Empty);
        UnityWebRequest www = UnityWebRequest.Post(serverURL + "UserLogin", form);
        yield return www.SendWebRequest();

        // HTTP error statuses count as failure here, unlike the time handshake. callBack is
        // invoked without a null check, so the caller must supply one.
        if (www.isNetworkError || www.isHttpError)
        {
            callBack(null);
            Debug.LogError("Login:" + www.error);
        }
        else if (www.downloadHandler.text == "1")
        {
            callBack(null);
            Debug.LogError("uesrname不存在");
        }
        else
        {
            UserData feature = JsonConvert.DeserializeObject<UserData>(www.downloadHandler.text);
            callBack(feature);
        }
    }




    /// <summary>
    /// 注册
    /// </summary>
    public static IEnumerator Register(string username, string password, string feature, System.Action<UserData> callBack)
    {
        // A missing feature is sent as an empty field. The result contract matches Login: null for
        // an error or a "1" reply, otherwise the deserialized UserData.
        if (feature == null)
            feature = string.Empty;

        WWWForm form = new WWWForm();
        form.AddField("username", username ?? string.Empty);
        form.AddField("password", password ?? string.Empty);
        form.AddField("feature", feature);
        UnityWebRequest www = UnityWebRequest.Post(serverURL + "RegisterUser", form);
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            callBack(null);
            Debug.LogError("Register:" + www.error);
        }
        else if (www.downloadHandler.text == "1")
        {
            callBack(null);
            Debug.LogError("uesrname不存在");
        }
        else
        {
            UserData feature1 = JsonConvert.DeserializeObject<UserData>(www.downloadHandler.text);
            callBack(feature1);
        }
    }



    /// <summary>
    /// 获取匹配图片
    /// </summary>
    public static IEnumerator GetMatchTexture2D(System.Action<Texture2D> callBack)
    {
        // Downloads a fixed image and hands the resulting texture to the callback, or null on
        // error.
        string uri = "http://matchimage.example/match20180414.jpg";
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(uri);
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
            callBack(null);
        }
        else
        {
            // 512 by 512 is only the initial size; LoadImage replaces it with the decoded image's
            // own dimensions.
            Texture2D texture = new Texture2D(512, 512);

            texture.LoadImage(www.downloadHandler.data);

            callBack(texture);
        }
    }

    /// <summary>
    /// Recursively collects .aceb files whose full path contains fileName. Because the whole path
    /// is matched, a file inside a folder whose name contains fileName also qualifies. For a folder
    /// with no subfolders, the AllDirectories search amounts to that folder's own files.
    /// </summary>
    private static List<FileInfo> FindFile(string path, string fileName)
    {
        List<FileInfo> fileNames = new List<FileInfo>();
        //判断是否为文件夹   

        DirectoryInfo dir = new DirectoryInfo(path);
        DirectoryInfo[] dires = dir.GetDirectories();

        // Leaf case: returns that folder's matches and ends this branch of the recursion.
        if (dires.Length < 1)
        {

            foreach (FileInfo j in dir.GetFiles("*.aceb", SearchOption.AllDirectories))
            {
                /*在指定目录及子目录下查找文件,在list中产生一个string类型的泛型*/

                if (j.FullName.Contains(fileName))
                {
                    fileNames.Add(new FileInfo(j.FullName));
                    Debug.Log(j.FullName);
                }
            }
            return fileNames;

        }
        // The counter makes the folder's own top-level files get added exactly once, after the
        // results from its first subfolder. For example, Builds with A/x.aceb and y.aceb yields x
        // and then y.
        int i = 1;
        foreach (DirectoryInfo d in dires)
        {

            fileNames.AddRange(FindFile(dir + "/" + d, fileName));
            if (i == 1)
            {
                foreach (FileInfo j in dir.GetFiles("*.aceb", SearchOption.TopDirectoryOnly))
                {
                    /*在指定目录及子目录下查找文件,在list中产生一个string类型的泛型*/
                    if (j.FullName.Contains(fileName))
                    {
                        fileNames.Add(new FileInfo(j.FullName));
                        Debug.Log(j.FullName);
                    }

                }
                i++;
            }
        }
        return fileNames;
    }

    /// <summary>
    /// 发送数据
    /// </summary>
    public static IEnumerator UpLoadData(System.Action<bool> callback, byte[] uploadData, int filecount, string filename)
    {
        // uploadData must be non-null because its Length is read first. The _id comes from
        // PlayerPrefs "renderid", so GetFileSendToServer should have stored it beforehand.
        Debug.Log("发送数据：" + uploadData.Length);
        WWWForm form = new WWWForm();
        string _id = PlayerPrefs.GetString("renderid");

        form.AddField("_id", _id);
        form.AddField("filecount", filecount);
        form.AddField("filename", filename);
        form.AddBinaryData("uploaddata", uploadData);

        UnityWebRequest www = UnityWebRequest.Post(serverURL + "UpLoadData", form);
        yield return www.SendWebRequest();

        // Any response without a network or HTTP error counts as success, whatever the body says.
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
            callback(false);
        }
        else
        {
            callback(true);
        }
    }

    /// <summary>
    /// Reads the matching files, then stores fileName as "renderid" only when something was found.
    /// UpLoadData, GetDataState and GetPic later send that id.
    /// </summary>
    public static Dictionary<string, byte[]> GetFileSendToServer(string fileName)
    {
        Dictionary<string, byte[]> fileData = GetSendData(fileName);
        if (fileData == null) return null;
        Debug.Log("文件个数：" + fileData.Count);

        PlayerPrefs.SetString("renderid", fileName);
        return fileData;
    }

    public static Dictionary<string, byte[]> GetSendData(string fileName)
    {
        // Looks for a Builds folder beside the folder holding Application.dataPath. For example,
        // dataPath "C:/Game/Game_Data" gives "C:/Game" followed by "\Builds\".
        string path = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/')) + @"\Builds\";
        if (!Directory.Exists(path))
        {
            // A missing folder is created and null returned, so the first call in a fresh install
            // finds no files.
            Directory.CreateDirectory(path);
            return null;
        }
        List<FileInfo> findFile = FindFile(path, fileName);

        if (findFile == null || findFile.Count == 0)
        {
            Debug.Log("没有关连文件");
            return null;
        }
        Dictionary<string, byte[]> UploadData = new Dictionary<string, byte[]>();

        foreach (var info in findFile)
        {
            Debug.Log("关连文件" + info.Name);
            // Each file is read whole into memory in one Read call, sized from the stream length.
            var fileStream = new FileStream(info.FullName, FileMode.Open);
            var fileLength = fileStream.Length;
            byte[] data = new byte[fileLength];
            fileStream.Read(data, 0, data.Length);
            fileStream.Close();
            // Keyed by file name only. Two matches with the same name in different subfolders
            // leave just the one read last.
            UploadData[info.Name] = data;
        }
        return UploadData;
    }

    /// <summary>
    /// 获取当前的数据状态
    /// </summary>
    /// <param name="callback"></param>
    /// <returns></returns>
    public static IEnumerator GetDataState(System.Action<DataState> callback)
    {
        string _id = PlayerPrefs.GetString("renderid");

        // Asks the server for the state of the stored renderid; an empty id is sent as-is.
        UnityWebRequest www = UnityWebRequest.Get(serverURL + "GetDataState?_id=" + _id);
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
            callback(DataState.NULL);
        }
        else
        {
            // The body must name a DataState member with exact casing, or be a number that
            // Enum.Parse accepts.
            DataState state = (DataState)System.Enum.Parse(typeof(DataState), www.downloadHandler.text);
            callback(state);
        }
    }

    /// <summary>
    /// 获取进度图片或二维码
    /// </summary>
    /// <param name="callback"></param>
    public static IEnumerator GetPic(System.Action<Texture2D> callback)
    {
        // With no stored renderid it calls back null immediately, without making a request.
        if(string.IsNullOrEmpty(PlayerPrefs.GetString("renderid")))
        {
            callback(null);
            yield break;
        }

        string filename = PlayerPrefs.GetString("renderid");
        // Fetches the server image named after the renderid, for example "upload/level1.png" for
        // renderid "level1".
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(serverURL + "upload/"+ filename + ".png");
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
            callback(null);

        }
        else
        {
            Texture2D texture = DownloadHandlerTexture.GetContent(www);

            callback(texture);

        }
    }

    /// <summary>
    /// 获取待渲染的数据
    /// </summary>
    /// <param name="callback"></param>
    public static IEnumerator GetNeedRenderData(System.Action<BuilderData> callback)
    {
        UnityWebRequest www = UnityWebRequest.Get(serverURL + "GetNeedRenderData");
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
            callback(null);
        }
        else
        {
            // A body of "1" means there is nothing to render and gives null. Any other body is
            // deserialized as BuilderData.
            if (www.downloadHandler.text == "1")
            {
                callback(null);
                yield break;
            }
            BuilderData data = JsonConvert.DeserializeObject<BuilderData>(www.downloadHandler.text);
            callback(data);
        }
    }

    /// <summary>
    /// 上传二维码
    /// </summary>
    public static IEnumerator UpLoadPic(string _id, byte[] data)
    {
        // Posts the bytes under the given id rather than the stored renderid. The response is not
        // examined.
        WWWForm form = new WWWForm();
        form.AddField("_id", _id);
        form.AddBinaryData("uploadpic", data);

        UnityWebRequest www = UnityWebRequest.Post(serverURL + "UpLoadPic", form);
        yield return www.SendWebRequest();
    }
    #endregion
}
