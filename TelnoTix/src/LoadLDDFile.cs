/*
 * Reads bricks out of an LXF zip archive. Load extracts the IMAGE100.LXFML entry into memory,
 * parses it as XML and turns each child of the LXFML root's Bricks node into an LDDXMLBrick. Start
 * looks for Bricks.lxf in the folder above Application.dataPath and logs the first brick it finds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Ionic.Zip;
using UnityEngine;
using UnityEngine.UI;

public class LoadLDDFile : MonoBehaviour
{
	private string path;

	private void Start()
	{
		// Cuts Application.dataPath at its last slash and adds a slash, so a data path of
		// /Game/App_Data gives /Game/.
		this.path = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/')) + "/";
		if (!Directory.Exists(this.path))
		{
			Directory.CreateDirectory(this.path);
			// A folder that was just created cannot hold an archive, so loading is skipped.
			return;
		}
		List<LDDXMLBrick> list = LoadLDDFile.Load(this.path + "/Bricks.lxf");
		foreach (LDDXMLBrick current in list)
		{
			Debug.Log(list.Count);
			Debug.Log(current.refID);
			Debug.Log(current.designID);
			Debug.Log(current.materials);
			Debug.Log(current.transformation);
			// The break limits logging to the first brick, and the list count is logged alongside
			// it.
			break;
		}
	}

	private void Update()
	{
	}

	public static List<LDDXMLBrick> Load(string fileName)
	{
		List<LDDXMLBrick> list = new List<LDDXMLBrick>();
		using (ZipFile zipFile = new ZipFile(fileName))
		{
			Debug.Log("zipFile :" + zipFile);
			// The password is set before the entry is extracted, because Ionic.Zip applies the
			// file's Password to later extractions.
			zipFile.Password = Global.PW;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				zipFile["IMAGE100.LXFML"].Extract(memoryStream);
				// Extract leaves the stream at its end, so rewinding lets the XML reader start at
				// the first byte.
				memoryStream.Position = 0L;
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlDocument));
				XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
				xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;
				xmlReaderSettings.XmlResolver = null;
				// Skipping whitespace keeps text nodes out of ChildNodes, so the loops below see
				// only elements.
				xmlReaderSettings.IgnoreWhitespace = true;
				XmlDocument xmlDocument = xmlSerializer.Deserialize(XmlReader.Create(memoryStream, xmlReaderSettings)) as XmlDocument;
				// Both early returns give an empty list rather than null.
				if (xmlDocument == null)
				{
					Debug.Log("xmlDoc == null");
					return list;
				}
				XmlNode xmlNode = xmlDocument.SelectSingleNode("LXFML");
				XmlNode xmlNode2 = null;
				foreach (XmlNode xmlNode3 in xmlNode.ChildNodes)
				{
					if (xmlNode3.Name == "Bricks")
					{
						xmlNode2 = xmlNode3;
						break;
					}
				}
				if (xmlNode2 == null)
				{
					return list;
				}
				foreach (XmlNode xmlNode4 in xmlNode2.ChildNodes)
				{
					// Only the first Part of each brick and that Part's first Bone are read.
					// GetAttribute returns an empty string for a missing attribute.
					LDDXMLBrick lDDXMLBrick = new LDDXMLBrick();
					XmlNode xmlNode5 = xmlNode4.SelectSingleNode("Part");
					XmlElement xmlElement = xmlNode5 as XmlElement;
					lDDXMLBrick.refID = xmlElement.GetAttribute("refID");
					lDDXMLBrick.designID = xmlElement.GetAttribute("designID");
					lDDXMLBrick.materials = xmlElement.GetAttribute("materials");
					XmlNode xmlNode6 = xmlNode5.SelectSingleNode("Bone");
					xmlElement = (xmlNode6 as XmlElement);
					lDDXMLBrick.transformation = xmlElement.GetAttribute("transformation");
					list.Add(lDDXMLBrick);
				}
			}
		}
		return list;
	}
}
