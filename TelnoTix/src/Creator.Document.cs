/*
 * Saves and loads documents as a password-protected zip that holds the serialized Creation and a
 * camera thumbnail, imports block templates, and owns the undo queue. Load and Import parse the
 * whole file before they touch the scene, so a file that fails to parse is only logged. After
 * blocks are created, every block recalculates its connection points so that joined studs close.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Ionic.Zip;
using UnityEngine;

/// <summary>
/// 文档：.cad 的保存/读取（带密码的 zip：Creation.xml + Thumbnail.png），.blocks 导入，撤销队列
/// </summary>
public partial class Creator
{
    const string ModelEntry = "Creation.xml";
    const int ThumbnailSize = 256;

    public Creation Document = new Creation();
    public ActionQueue ActionQueue = new ActionQueue();

    // 另存为的默认文件名
    public string DocumentName
    {
        // Example: a path ending in Car.cad gives Car, and an unsaved document gives NewCreation.
        get { return string.IsNullOrEmpty(Global.SaveFilePath) ? "NewCreation" : Path.GetFileNameWithoutExtension(Global.SaveFilePath); }
    }

    public void Save(string path)
    {
        // Collects the current blocks into Document before it is serialized.
        Document.Compose(Blocks.Values);
        var xml = new MemoryStream();
        new XmlSerializer(typeof(Creation)).Serialize(xml, Document);
        using (var zip = new ZipFile())
        {
            // The password is set before the entries are added, so both entries are written with
            // it.
            zip.Password = Global.PW;
            zip.AddEntry(ModelEntry, xml.ToArray());
            zip.AddEntry("Thumbnail.png", Thumbnail());
            zip.Save(path);
        }
        Document.HaveUnsaveChange = false;
        // 说明书页面随文档到新文件名旁：未保存文档的页面移过去，另存为时复制一份
        string pages = GuideUI.PagesPath(Global.SaveFilePath), target = GuideUI.PagesPath(path);
        if (pages != target && File.Exists(pages))
        {
            if (string.IsNullOrEmpty(Global.SaveFilePath))
                File.Move(pages, target, true);
            else
                File.Copy(pages, target, true);
        }
    }

    public void Load(string path, Action<bool> onFinish)
    {
        Creation doc;
        try
        {
            using (var zip = ZipFile.Read(path))
            {
                // The password must be set before Extract reads the entry.
                zip.Password = Global.PW;
                var ms = new MemoryStream();
                zip[ModelEntry].Extract(ms);
                // Extract leaves the stream at its end; rewinding lets the serializer read from
                // the start.
                ms.Position = 0;
                doc = (Creation)new XmlSerializer(typeof(Creation)).Deserialize(XmlReader.Create(ms));
            }
        }
        catch (Exception e)
        {
            Debug.LogError("[Load] " + path + " : " + e.Message);
            if (onFinish != null)
                onFinish(false);
            return;
        }
        // Clear runs only after parsing succeeded, so a failed load keeps the current model.
        Clear();
        foreach (var node in doc.Blocks)
            CreateBlockByNode(node, node.InstanceId);
        ReconnectAll();
        // Assigned after Clear, because Clear replaces Document with a new one.
        Document = doc;
        Document.HaveUnsaveChange = false;
        if (onFinish != null)
            onFinish(true);
    }

    // .blocks：XmlSerializer 写的 Template，积木以新 ID 加入并选中，可一步撤销
    public void Import(string path)
    {
        Template template;
        try
        {
            using (var stream = File.OpenRead(path))
                template = (Template)new XmlSerializer(typeof(Template)).Deserialize(XmlReader.Create(stream));
        }
        catch (Exception e)
        {
            Debug.LogError("[Import] " + path + " : " + e.Message);
            return;
        }
        // An empty template returns before the selection is cleared.
        if (template.Blocks.Count == 0)
            return;
        ClearSelect();
        foreach (var node in template.Blocks)
            Select(CreateBlockByNode(node, 0));
        ReconnectAll();
        ActionQueue.Push(new CreateBlockAction(SelectedBlocks.Values));
    }

    void ReconnectAll()
    {
        foreach (var block in Blocks.Values)
            block.ReCalculateConnectiveActivity();
    }

    // 主相机渲染的缩略图
    byte[] Thumbnail()
    {
        Camera cam = Camera.main;
        var rt = new RenderTexture(ThumbnailSize, ThumbnailSize, 24);
        var old = cam.targetTexture;
        cam.targetTexture = rt;
        cam.Render();
        cam.targetTexture = old;
        var active = RenderTexture.active;
        // ReadPixels copies from the active render texture, so the target is made active first and
        // the previous one is restored afterwards.
        RenderTexture.active = rt;
        var tex = new Texture2D(ThumbnailSize, ThumbnailSize, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, ThumbnailSize, ThumbnailSize), 0, 0);
        tex.Apply();
        RenderTexture.active = active;
        byte[] png = tex.EncodeToPNG();
        Destroy(tex);
        Destroy(rt);
        return png;
    }
}
