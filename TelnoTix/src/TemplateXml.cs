/*
 * Pairs a Template with a file name; the constructor that takes a template generates a new
 * lowercase GUID-based name with a fixed suffix.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class TemplateXml
{
    public Template Template;
    public string XmlFileName;
    public TemplateXml()
    {
    }
    public TemplateXml(Template template)
    {
        Template = template;

        XmlFileName = System.Guid.NewGuid().ToString().ToLower()+"嗯。.FileFormat";
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
