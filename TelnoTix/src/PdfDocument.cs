/*
 * Exports a guide to PDF by drawing each page onto a UI canvas, capturing it with an offscreen
 * camera and adding the capture as a full-page image to an iTextSharp document. ToPDF points
 * PdfCamera at a render texture and registers SavePDF for the file-path callback, and SavePDF
 * starts the InitPDF coroutine. CopyPageToPdf goes through the guide's pages, waiting one frame
 * after each change so the camera renders before its pixels are read. It relies on the doc field
 * being set and open before it runs, and closes it at the end. NewPdfPage rebuilds a page's
 * elements under PdfRoot at twice their on-screen coordinates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using iTextSharp.text.pdf;
using iTextSharp.text;
using UnityEngine.UI;
using TelnoTix;
using Image = iTextSharp.text.Image;

public partial class PdfDocument : MonoBehaviour
{
    public Camera PdfCamera;
    public Canvas PdfCanvas;
    public GameObject PdfRoot;
    public GameObject PageObject;
    public static bool Over = false;
    public BlockShow Blockshow;
    /// <summary>
    /// Document that receives one image per page; CopyPageToPdf closes it after the last page, so
    /// no more pages can be added to it afterwards.
    /// </summary>
    Document doc;
    public UnityEngine.Font NumFont;
    [SerializeField]
    PopTips popTips;
    /// <summary>
    /// Arrows and rectangles drawn for export are only ever added to these lists, never removed.
    /// </summary>
    private List<PdfArrow> arrows = new List<PdfArrow>();
    private List<PdfRectangle> rects = new List<PdfRectangle>();
    void Start()
    {
    }
    IEnumerator CopyPageToPdf()
    {
        // The page count is read once, so the loop runs that many times even if the page list
        // changes during export.
        int pageCount = GuideUI.Instance.Pages.Count;
        GuideUI.Instance.HandleInputPageIndex("1");
        yield return null;
        for (int index = 0; index < pageCount; index++)
        {
            // Destroy is deferred to the end of the frame, so the previous page copy stays in the
            // hierarchy until the next yield.
            foreach (Transform trans in PdfCanvas.transform)
            {
                Destroy(trans.gameObject);
            }
            GameObject go = Instantiate(PageObject);
            go.transform.parent = PdfCanvas.transform;
            // Reparenting through transform.parent keeps the world scale, so local scale is reset
            // to 1 afterwards.
            go.transform.localScale = new Vector3(1f, 1, 1);
            RectTransform trac = go.transform as RectTransform;
            trac.anchoredPosition3D = new Vector3(297, 420, 0);
            GuideUI.Instance.NextPage();
            // This frame lets the canvas update and the camera render into its target texture
            // before MakePdfImage reads it.
            yield return null;
            Image image1;
            image1 = MakePdfImage(PdfCamera.targetTexture);
            // At 24 percent a 1240x1754 capture becomes about 297.6x421 PDF points.
            image1.ScalePercent(24f);
            // PDF coordinates start at the bottom-left, so the image is anchored to the page
            // corner.
            image1.SetAbsolutePosition(0, 0);
            doc.Add(image1);
            // A new page follows every image, including the last one before Close.
            doc.NewPage();
        }
        doc.Close();
        popTips.ShowPopTIps("手册导出完成");
        yield break;
    }
    #region PDF处理
    public Image MakePdfImage(RenderTexture tempCameraRT)
    {
        // ReadPixels reads from the active render texture, so the camera's texture is made active
        // and the previous one is restored afterwards.
        RenderTexture temp = RenderTexture.active;
        RenderTexture.active = tempCameraRT;
        Texture2D texPdf = new Texture2D(tempCameraRT.width, tempCameraRT.height, TextureFormat.ARGB32, false);
        texPdf.ReadPixels(new UnityEngine.Rect(0, 0, tempCameraRT.width, tempCameraRT.height), 0, 0);
        var bytes = texPdf.EncodeToPNG();
        // The texture is destroyed once the PNG bytes exist, because the PDF image is built only
        // from those bytes.
        Destroy(texPdf);
        Image image1 = Image.GetInstance(bytes);
        RenderTexture.active = temp;
        return image1;
    }
    public iTextSharp.text.Font CreateFont(float f, int style)
    {
        // The font is loaded again on every call. ",0" selects the first face of the .ttc
        // collection, IDENTITY_H allows Unicode glyphs, and false leaves the font unembedded.
        BaseFont hei = BaseFont.CreateFont(Application.dataPath + @"/msyh.ttc,0", BaseFont.IDENTITY_H, false);//字体样式
        return new iTextSharp.text.Font(hei, f, style);
    }
    /// <summary>
    /// 导出PDF到本地
    /// </summary>
    public void ToPDF()
    {
        // Each call allocates a new 1240x1754 target for PdfCamera.
        RenderTexture tempCamera = new RenderTexture(1240, 1754, 2);
        PdfCamera.targetTexture = tempCamera;
        // Removing the handler before adding it keeps SavePDF registered only once when ToPDF is
        // called repeatedly.
        Command.GetFilePath -= SavePDF;
        Command.GetFilePath += SavePDF;
        Command.CmdGetFilePath("保存PDF文档", "PDF files(*.pdf)|*.pdf", "pdf");
    }
    /// <summary>
    /// 保存
    /// </summary>
    public void SavePDF(string path)
    {
        StartCoroutine(InitPDF(path));
        // The handler removes itself, so a later file-path result does not start another export.
        Command.GetFilePath -= SavePDF;
    }
   /// <summary>
   /// 渲染文本
   /// </summary>
    private GameObject AddText(Transform parent, string content, int fontSize)
    {
        GameObject newText = new GameObject("Text") { layer = LayerMask.NameToLayer("UI") };
        newText.transform.SetParent(parent);
        newText.transform.localScale = Vector3.one;
        // Sibling index 1 makes the text the second child, drawn after the first child of the
        // parent.
        newText.transform.SetSiblingIndex(1);
        Text UiText = newText.AddComponent<Text>();
        UiText.text = content;
        UiText.font = NumFont;
        UiText.fontSize = fontSize;
        UiText.fontStyle = FontStyle.Normal;
        UiText.horizontalOverflow = HorizontalWrapMode.Overflow;
        UiText.color = Color.black;
        RectTransform rect = newText.transform as RectTransform;
        // With horizontal overflow the text does not wrap, so the rect is sized to the preferred
        // size plus 10 by 3 units of padding.
        rect.sizeDelta = new Vector2(UiText.preferredWidth + 10, UiText.preferredHeight + 3);
        // The text starts at the parent's origin, and callers move it afterwards.
        rect.localPosition = Vector3.zero;
        UiText.raycastTarget = false;
        return newText;
    }
    /// <summary>
    ///渲染图片
    /// </summary>
    private GameObject AddImage(Transform parent)
    {
        GameObject newText = new GameObject("Image") { layer = LayerMask.NameToLayer("UI") };
        newText.transform.SetParent(parent);
        newText.transform.localScale = Vector3.one;
        newText.transform.SetSiblingIndex(1);
        RawImage UiText = newText.AddComponent<RawImage>();
        UiText.raycastTarget = false;
        return newText;
    }
    /// <summary>
    /// 创建新的pdf页面
    /// </summary>
    public IEnumerator NewPdfPage(PageUI pageUI)
    {
        // After each block or parts preview, one frame is yielded so the shared preview camera
        // renders into that image's texture before the next preview retargets it.
        foreach (PageElementUI element in pageUI.elements)
        {
            switch (element.ElementType)
            {
                case PageElementType.TextBox://渲染图例
                    DrawPdfText(element);
                    break;
                case PageElementType.BlockImage://渲染BlockBudle
                    DrawPdfBlockImage(element.BlockId, element.MaterialId, element, 1080);
                    yield return null;
                    break;
                case PageElementType.PartsImage://渲染部件包
                    DrawPdfPartsImage(element.InstanceIDs, element, 1080);
                    yield return null;
                    break;
                case PageElementType.ArrowStart://渲染箭头
                    // Find returns the first element with the matching ID; an arrow without an end
                    // element is skipped.
                    PageElementUI target = pageUI.elements.Find(e => e.ID == element.ArrowEndID);
                    if (target != null)
                    {
                        DrawPdfArrow(element, target);
                    }
                    break;
                case PageElementType.RectTopLeft://渲染方框
                    PageElementUI rbr = pageUI.elements.Find(e => e.ID == element.RectBottomRightID);
                    if (rbr != null)
                    {
                        DrawPdfRect(element, rbr);
                    }
                    break;
            }
        }
        yield break;
    }
    private void DrawPdfText(PageElementUI element)
    {
        Text show = element.transform.GetComponent<Text>();
        GameObject newText = AddText(PdfRoot.transform, show.text, show.fontSize + 10);
        // Coordinates are doubled, so an element at (100, -50) is placed at (200, -100).
        newText.transform.localPosition = new Vector2(element.transform.localPosition.x * 2, element.transform.localPosition.y * 2);
    }
    private void DrawPdfBlockImage(string DData, string name, PageElementUI element, int width)
    {
        Camera pdfCamera = Blockshow.GetComponent<Camera>();
        // The camera target is cleared before the preview is built, so the previous image's
        // texture is left holding its last frame.
        pdfCamera.targetTexture = null;
        int newWidth = Command.CmdCreateBlockPreview(Blockshow.Targer.gameObject, DData, name, width);
        //获取输入管理器的返回值返回的值决定摄像机渲染范围
        float rate = newWidth / (float)width;
        pdfCamera.orthographicSize = rate;
        GameObject newImage = AddImage(PdfRoot.transform);
        newImage.GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth, newWidth);
        RenderTexture pdfTemp;
        // Each image gets its own 32-bit-depth texture with 8x anti-aliasing, which the RawImage
        // keeps displaying.
        pdfTemp = new RenderTexture(newWidth, newWidth, 32) { antiAliasing = 8, filterMode = FilterMode.Trilinear };
        //渲染模型并把内容发送的摄像机
        pdfCamera.targetTexture = pdfTemp;
        newImage.GetComponent<RawImage>().texture = pdfTemp;
        newImage.transform.localPosition = new Vector2(element.transform.localPosition.x * 2, element.transform.localPosition.y * 2);
    }
    private void DrawPdfPartsImage(List<int> InstanceIDs, PageElementUI element, int width)
    {
        Camera pdfCamera = Blockshow.GetComponent<Camera>();
        pdfCamera.targetTexture = null;
        int newWidth = Command.CmdCreateBlockSetPreview(Blockshow.Targer.gameObject, InstanceIDs, width);
        float rate = newWidth / (float)width;
        pdfCamera.orthographicSize = rate;
        GameObject newImage = AddImage(PdfRoot.transform);
        newImage.GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth, newWidth);
        RenderTexture pdfTemp;
        pdfTemp = new RenderTexture(newWidth, newWidth, 32) { antiAliasing = 8, filterMode = FilterMode.Trilinear };
        // Parts previews take the element's view angles and reposition the viewer before
        // rendering; block previews keep the current angles.
        Blockshow.x = element.AngleX;
        Blockshow.y = element.AngleY;
        Blockshow.InitPos();
        pdfCamera.targetTexture = pdfTemp;
        newImage.GetComponent<RawImage>().texture = pdfTemp;
        newImage.transform.localPosition = new Vector2(element.transform.localPosition.x * 2, element.transform.localPosition.y * 2);
    }
    private void DrawPdfArrow(PageElementUI start, PageElementUI end)
    {
        // Both end points are doubled to match the other elements' coordinates.
        Vector2[] points = new Vector2[2]{
            start.transform.localPosition*2,
            end.transform.localPosition*2
        };
        PdfArrow arrow = new PdfArrow()
        {
            Mask = PdfRoot,
            Width = 20
        };
        arrow.Init(points);
        arrows.Add(arrow);
    }
    private void DrawPdfRect(PageElementUI start, PageElementUI end)
    {
        Vector2[] points = new Vector2[2]{
            start.transform.localPosition*2,
            end.transform.localPosition*2
        };
        PdfRectangle rect = new PdfRectangle()
        {
            Mask = PdfRoot,
            Width = 4
        };
        rect.Init(points);
        rects.Add(rect);
    }
    #endregion
}
