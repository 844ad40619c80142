// The building-instruction editor of scene 1: GuideUI with its step tiles, manual page, element buttons and the PDF export.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the guide editor under parent and hooks its entry button into menu; show goes to both
    /// GuideUI and PdfDocument, while pop reaches PdfDocument only.
    /// </summary>
    static void Guide(Transform parent, Transform menu, BlockShow show, PopTips pop)
    {
        GuideUI guide = Ui<GuideUI>("GuideUI", parent);
        guide.Blockshow = show;
        // The panel starts inactive because its last argument is false, so its buttons stay hidden
        // until it is switched on; the GuideButton below sits in menu, outside the panel.
        guide.Panel = Ui("GuidePanel", guide.transform, false);
        Transform gp = guide.Panel.transform;

        // 步骤：模板是未激活的子物体
        ScrollRect steps = Scroll("StepList", gp);
        guide.StepRoot = steps.content;
        Toggle tile = Tog("StepTile", steps.content);
        StepUI step = tile.gameObject.AddComponent<StepUI>();
        tile.gameObject.AddComponent<EventTrigger>();
        step.Img = Ui<RawImage>("Img", tile.transform);
        step.AddPartsBtn = Btn("AddPartsButton", tile.transform).gameObject;
        step.DelStepBtn = Btn("DelStepButton", tile.transform).gameObject;
        step.InsertStepBtn = Btn("InsertStepButton", tile.transform).gameObject;
        // The tile is hidden only after all its parts are attached, so it remains in the list
        // content as an inactive template referenced by StepPrefab.
        tile.gameObject.SetActive(false);
        guide.StepPrefab = step;

        // 页面（PDF 页 1240x1754 的一半）
        guide.PageRoot = Ui("PageRoot", gp).GetComponent<RectTransform>();
        guide.PageRoot.sizeDelta = new Vector2(620, 877);
        Ui<CheckBoxUI>("CheckBox", guide.PageRoot);
        guide.TextFont = new Font("Arial");
        guide.TextInput = InputBox("TextInput", gp);
        guide.PageInputField = InputBox("PageInput", gp);
        guide.PageInputField.onEndEdit.AddListener(guide.HandleInputPageIndex);
        guide.DelElementBtn = Btn("DelElementButton", gp);
        guide.PixelInputField = InputBox("PixelInput", gp);
        guide.RefreshPixelBtn = Btn("RefreshPixelButton", gp, guide.RefreshPixel);
        guide.TurnLeftBtn = Btn("TurnLeftButton", gp);
        guide.TurnUpwardsBtn = Btn("TurnUpwardsButton", gp);
        Btn("AddPageButton", gp, guide.AddPage);
        Btn("NextPageButton", gp, guide.NextPage);
        Btn("AddTextButton", gp, guide.AddTextBox);
        Btn("AddBlockImageButton", gp, guide.AddBlockImage);
        Btn("AddPartsImageButton", gp, guide.AddPartsImage);
        Btn("AddArrowButton", gp, guide.AddArrow);
        Btn("AddFrameButton", gp, guide.AddFrame);
        Btn("ExitGuideButton", gp, guide.ExitGuideMode);
        Btn("GuideButton", menu, guide.EnterGuideMode);

        // PDF：PdfCamera 拍 PdfCanvas，页面元素画在 PdfRoot 上
        PdfDocument pdf = Go("PdfDocument").AddComponent<PdfDocument>();
        pdf.PdfCamera = Go("PdfCamera").AddComponent<Camera>();
        // Only layer 5 is drawn, which is the layer Ui gives every object it makes, so objects
        // made by Go on the default layer are skipped.
        pdf.PdfCamera.cullingMask = 1 << 5;
        pdf.PdfCanvas = CanvasRoot("PdfCanvas");
        pdf.PdfCanvas.worldCamera = pdf.PdfCamera;
        pdf.PdfRoot = Ui("PdfRoot", CanvasRoot("PdfPage").transform);
        // With no parent and active set to false, Make neither activates this object nor adds it
        // to roots, so the page object stays inactive after Build.
        pdf.PageObject = Ui("PdfPageObject", null, false);
        pdf.PageObject.AddComponent<Image>();
        pdf.Blockshow = show;
        pdf.NumFont = new Font("Arial");
        // popTips is a non-public field, so it is set through reflection instead of by assignment.
        Field(pdf, "popTips", pop);
        guide.Pdf = pdf;
        Btn("ExportPdfButton", gp, pdf.ToPDF);
    }
}
