/*
 * Writes pages into a PDF. InitPDF opens an A6, margin-free iTextSharp document at path, replacing
 * any file already there, and waits for CopyPageToPdf, keeping Exporting set meanwhile and setting
 * Over once it finishes. DrawPage clears PdfRoot and the arrow and rectangle lists, then builds
 * one page.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using iTextSharp.text;
using iTextSharp.text.pdf;

public partial class PdfDocument
{
    //导出中: GuideUI.NextPage 把当前页画到 PdfRoot 上
    public bool Exporting;

    IEnumerator InitPDF(string path)
    {
        Over = false;
        Exporting = true;
        //A6 (297x420) 正好放下缩到 24% 的 1240x1754 页面图
        doc = new Document(PageSize.A6, 0, 0, 0, 0);
        PdfWriter.GetInstance(doc, new FileStream(path, FileMode.Create));
        doc.Open();
        yield return StartCoroutine(CopyPageToPdf());
        Exporting = false;
        Over = true;
    }

    //清掉上一页, 把 page 的元素画到 PdfRoot 上
    public void DrawPage(PageUI page)
    {
        foreach (Transform trans in PdfRoot.transform)
        {
            Destroy(trans.gameObject);
        }
        arrows.Clear();
        rects.Clear();
        //整页一次画完 (截图只等一帧): 每张积木图加好后立即渲染, 上一张的预览物体帧末才销毁, 先隐藏
        Camera pdfCamera = Blockshow.GetComponent<Camera>();
        IEnumerator draw = NewPdfPage(page);
        // Stepping NewPdfPage by hand runs the whole page inside this call, so its yields never
        // wait for a frame.
        while (draw.MoveNext())
        {
            Transform view = Blockshow.Targer;
            for (int i = 0; i < view.childCount - 1; i++)
            {
                view.GetChild(i).gameObject.SetActive(false);
            }
            pdfCamera.Render();
        }
    }
}
