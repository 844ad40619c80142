/*
 * Drives a render job and a light-editing mode for the scene. When no "renderid" is stored,
 * EventSendData writes a model file and a JSON settings file under a Builds folder, then uploads
 * the files WebInterface returns one at a time, with each upload callback starting the next. After
 * the last upload, Update polls the job state every 2 seconds until it reports ready, then
 * downloads the result image into downloadpic. OpenRenderLight and CloseRenderLight swap the scene
 * lights for one prefab light and back.
 */
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using System.IO;
using System;
using Newtonsoft.Json;
using UnityEngine.UI;
using System.Collections.Generic;

public class SendData : MonoBehaviour {


    public RawImage downloadpic;
    public Transform LightPoint;
    public Transform Reflection;

    /// <summary>
    /// True while a job is waiting for its result. Set by Start or by the last successful upload,
    /// and cleared once the state reports ready.
    /// </summary>
    bool bPollDataState;
    float fDataStatePollTime = 2;

    /// <summary>
    /// Files still to upload, keyed by name. Entries are removed as each upload succeeds.
    /// </summary>
    Dictionary<string, byte[]> dicUpLoadFiles = new Dictionary<string, byte[]>();

    int nUpLoadFileCount;
	// Use this for initialization
	void Start () {
        // GetString returns an empty string for a missing key, so a non-empty value means a job
        // from an earlier run is still pending and polling resumes.
        if (PlayerPrefs.GetString("renderid") != null && PlayerPrefs.GetString("renderid") != string.Empty)
        {
            bPollDataState = true;
        }
    }
	
	// Update is called once per frame
	void Update () {

        if (bPollDataState)
        {
            fDataStatePollTime -= Time.deltaTime;

            if (fDataStatePollTime < 0)
            {
                // The timer is reset before the request starts, so polls stay 2 seconds apart
                // however long the request takes.
                fDataStatePollTime = 2;
                //请求数据完成状态
                StartCoroutine(WebInterface.GetDataState(CallBackGetDataState));
            }
        }

        if (Reflection.gameObject.activeSelf)
        {
            // Mirrors the camera across y = 0, for example (1, 3, 2) becomes (1, -3, 2).
            Reflection.position = new Vector3(Camera.main.transform.position.x, -Camera.main.transform.position.y, Camera.main.transform.position.z);
        }
    }

    public void EventSendData(RenderImageData a) {
        // A new job starts only when no job is pending.
        if (PlayerPrefs.GetString("renderid") == string.Empty) {
            // The folder sits beside the data folder. Both files share one GUID prefix so they can
            // be found together.
            string str = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/')) + @"\Builds\";
			if (!Directory.Exists(str))
                {
                    Directory.CreateDirectory(str);
                }
            string fileNm= Guid.NewGuid().ToString();

            //导出fbx文件
            Command.CmdFileSave(Path.Combine(str, fileNm + Global.ModelFileName + ".aceb"), false);

            //JSON文本文件
            string JsonFilename = Path.Combine(str, fileNm + Global.RenderSettingName + ".json.aceb");
            File.Delete(JsonFilename);
            FileStream fs;
            FileInfo finfo = new FileInfo(JsonFilename);
            if (!finfo.Exists)
            {
                fs = finfo.Create();
            }
            else
            {
                fs = new FileStream(JsonFilename, FileMode.OpenOrCreate);
            }
            //存储操作
            byte[] bytes = System.Text.Encoding.Default.GetBytes(JsonConvert.SerializeObject(a, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            fs.Write(bytes,0, bytes.Length);
            fs.Flush();
            fs.Close();

            dicUpLoadFiles = WebInterface.GetFileSendToServer(fileNm);

            nUpLoadFileCount = dicUpLoadFiles.Count;

            if (dicUpLoadFiles != null && dicUpLoadFiles.Count > 0)
            {      
                string sendKey = string.Empty;
                // Only the first key is sent here. CallBackUpLoadData sends the rest one by one,
                // and each call passes the original total.
                foreach (string s in dicUpLoadFiles.Keys)
                {
                    sendKey = s;
                    break;
                }

                StartCoroutine(WebInterface.UpLoadData(CallBackUpLoadData, dicUpLoadFiles[sendKey],nUpLoadFileCount,sendKey));
            }
        }
        else
        {
            Debug.Log("下载中了......");
        }
    }

    void CallBackUpLoadData(bool bSendCallState)
    {
        if (bSendCallState)
        {
            string sendKey = string.Empty;
            foreach (string s in dicUpLoadFiles.Keys)
            {
                sendKey = s;
                break;
            }

            // Removes the first key, which is the one just sent, so the next lookup gets the
            // following file.
            dicUpLoadFiles.Remove(sendKey);
        }
        else
        {
            //上传失败：不再重发，任务作废
            PlayerPrefs.DeleteKey("renderid");
            return;
        }


        if (dicUpLoadFiles != null && dicUpLoadFiles.Count > 0)
        {
            string sendKey = string.Empty;
            foreach (string s in dicUpLoadFiles.Keys)
            {
                sendKey = s;
                break;
            }
            StartCoroutine(WebInterface.UpLoadData(CallBackUpLoadData, dicUpLoadFiles[sendKey], nUpLoadFileCount, sendKey));
        }
        else
        {
            bPollDataState = true;
        }
    }

    void CallBackGetDataState(DataState dataState)
    {
        Debug.Log(dataState);
        if (dataState == DataState.可以下载)
        {
            StartCoroutine(WebInterface.GetPic(CallBackGetPic));
            // Clearing the id lets EventSendData start a new job.
            PlayerPrefs.DeleteKey("renderid");
            bPollDataState = false;

        }
    }

    void CallBackGetPic(Texture2D texture)
    {
        // A null texture leaves the previous image in place.
        if(texture != null)
        downloadpic.texture = texture;
    }



    /// <summary>
    /// Scene lights disabled while editing. The list is filled only when null, so repeated opens
    /// keep the first list.
    /// </summary>
    Light[] LightSets;
    
    //打开渲染灯光编辑
    public void OpenRenderLight(string type)
    {
        foreach (Transform t in LightPoint)
        {
            // Destroy is deferred to the end of the frame, so removing children during this loop
            // is allowed.
            Destroy(t.gameObject);
        }

        if (LightSets == null)
        {
            LightSets = FindObjectsOfType<Light>();
        }
        
        if (LightSets != null)
        {
            foreach (Light light in LightSets)
            {
                light.enabled = false;
            }
        }

        GameObject Light_Ins = GameObject.Instantiate(Resources.Load("Prefab/Light/Light_" + type) as GameObject);

        Light_Ins.transform.SetParent(LightPoint);

        Light_Ins.transform.localPosition = new Vector3(0, 0, 0);
    }
    
    //关闭渲染灯光编辑
    public void CloseRenderLight()
    {
        // Without LightPoint the method returns before restoring the lights or hiding Reflection.
        if (LightPoint == null)
        {
            return;
        }

         foreach (Transform t in LightPoint)
        {
            if (t == null)
            {
                continue;
            }

            Destroy(t.gameObject);
        }

        if (LightSets != null)
        {
            foreach (Light light in LightSets)
            {
                light.enabled = true;
            }

            // Setting the list to null makes the next open find the scene lights again.
            LightSets = null;
        }

        // Hiding Reflection also stops Update from moving it.
        Reflection.gameObject.SetActive(false);

    }
}
