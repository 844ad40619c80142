/*
 * Holds the settings for one image render: background, transparency, model, logo and lighting
 * options, size, quality and camera pose.
 */
using UnityEngine;

public class RenderImageData
{
    public Color BackGroundColor = Color.white;

    public bool Transparent;

    public bool HighQualityModel;

    public bool Logo;

    public string LightPosition = string.Empty;

    public string ImageSize = string.Empty;

    public int ShadowQuality;

    public int TraceLevel;
    public Vector3 CameraPosition;
    public Quaternion CameraRotation;
}
