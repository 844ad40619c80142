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
        StartCoroutine(NewPdfPage(page));
    }
}
