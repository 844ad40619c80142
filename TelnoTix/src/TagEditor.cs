/*
 * Loads, edits and saves tag text for each block, stored as one XML file per block ID in the Tag
 * folder under streaming assets. ShowTagEditorUI looks up the block row, and InitEditor loads its
 * tag into the private record and the input field. UpdateTag then writes the edited text back to
 * that record, saves it and passes it to BlockUI. The static helpers serialize BlockTag with
 * XmlSerializer and create the folder if it is missing.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml.Schema;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using Debug = UnityEngine.Debug;

/// <summary>
/// 积木标注编辑界面
/// </summary>
public class TagEditor : MonoBehaviour
{
    /// <summary>
    /// Holds the record last loaded by InitEditor; UpdateTag saves under the ID stored here, so it
    /// must follow an InitEditor call for the intended block.
    /// </summary>
    private BlockTag tag = new BlockTag();

    /// <summary>
    /// XmlSerializer writes both public fields as elements. When the file has no Tag element, the
    /// initializer leaves Tag empty rather than null.
    /// </summary>
    public class BlockTag
    {
        public string ID;
        public string Tag = string.Empty;
    }

    public InputField TagInpuField;

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// 写入文档
    /// </summary>
    /// <param name="row"></param>
    public void InitEditor(BlocksTable.Row row)
    {
        transform.Find("BlockName").GetComponent<Text>().text = "积木名:" + row.Name;
        transform.Find("BlockId").GetComponent<Text>().text = "积木ID" + row.ID;
        // The row only labels the UI; the tag itself comes from the file named after row.ID.
        tag = Load(Application.streamingAssetsPath + "/Tag/", row.ID);
        TagInpuField.text = tag.Tag;
    }

    public static void TagToXml(string path, BlockTag tag)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        try
        {
            // Passing append false overwrites any existing file for the same ID.
            using (StreamWriter sw = new StreamWriter(path + tag.ID + ".xml", false))
            {
                XmlSerializer xz = new XmlSerializer(typeof(BlockTag));
                xz.Serialize(sw, tag);
                sw.Close();
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            // Logs and rethrows, so a failed write stops UpdateTag before BlockUI is told.
            throw;
        }
    }

    /// <summary>
    /// 获取某个积木ID的标注
    /// </summary>
    /// <param name="ID"></param>
    public static string GetBlockTag(string ID)
    {
        var tag = Load(Application.streamingAssetsPath + "/Tag/", ID).Tag;
        // Missing files, unreadable files and empty tags all arrive here as an empty string and
        // are returned as the placeholder "无标注".
        if (tag == String.Empty)
        {
            tag = "无标注";
        }

        return tag;
    }

    private static XmlReaderSettings SafeReaderSettings()
    {
        // Throws on any DTD and sets no resolver, so no external resource is fetched while
        // reading.
        return new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
    }

    public static BlockTag Load(string path, string ID)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        try
        {
            using (StreamReader sr = new StreamReader(path + ID + ".xml"))
            using (XmlReader reader = XmlReader.Create(sr, SafeReaderSettings()))
            {
                XmlSerializer xz = new XmlSerializer(typeof(BlockTag));
                var tag = (BlockTag) xz.Deserialize(reader);
                sr.Close();
                return tag;
            }
        }
        catch (Exception e)
        {
            // Any failure, including a missing file or malformed XML, yields a fresh record with
            // this ID and an empty tag, so callers never receive null.
            BlockTag tag = new BlockTag();
            tag.ID = ID;
            return tag;
        }
    }

    /// <summary>
    /// 加载所有的积木标注文档
    /// </summary>
    /// <param name="path"></param>
    /// <param name="tagList"></param>
    public static void LoadAll(string path, ref List<BlockTag> tagList)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        DirectoryInfo root = new DirectoryInfo(path);
        // Searches subfolders too and appends to the caller's list without clearing it. A file
        // that fails to deserialize throws out of the loop, and the entries already added stay in
        // the list.
        FileInfo[] files = root.GetFiles("*.xml", SearchOption.AllDirectories);
        if (files.Length > 0)
        {
            foreach (var file in files)
            {
                XmlSerializer xz = new XmlSerializer(typeof(BlockTag));
                using (FileStream stream = file.OpenRead())
                using (XmlReader reader = XmlReader.Create(stream, SafeReaderSettings()))
                {
                    tagList.Add(xz.Deserialize(reader) as BlockTag);
                }
            }
        }
    }

    public void UpdateTag()
    {
        tag.Tag = TagInpuField.text;
        TagToXml(Application.streamingAssetsPath + "/Tag/", tag);
        // The saved record reaches BlockUI only after the file write has succeeded.
        BlockUI.Instance.UpdateBlockTag(tag);
    }

    /// <summary>
    /// 显示标注编辑界面
    /// </summary>
    /// <param name="field"></param>
    public void ShowTagEditorUI(string field)
    {
        BlocksTable.Row row = UIdataManager.Instance.GetBlockRow(field);
        this.InitEditor(row);
        this.gameObject.SetActive(true);
    }
}
