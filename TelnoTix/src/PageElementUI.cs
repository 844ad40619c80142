/*
 * Component on each element of a guide page that snapshots its own state into a PageElement record
 * and drives the shared editing buttons. ToPageElement picks one to* builder by ElementType, and
 * each builder copies the local position, ID and type plus the fields that kind carries. A left
 * press points the GuideUI delete, rotate and resolution controls at this element. Their callbacks
 * (DeleteSelf, TurnLeft45, TurnUp45, RefreshPixel) then call back into GuideUI or CheckBoxUI to
 * apply the change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TelnoTix;

//页面元素的UI绑定脚本
public class PageElementUI : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    //实时渲染贴图
    public RenderTexture Rendertexture;

    #region 公共成员变量


    //元素的显示图标
    public Image Image;

    //元素的类型
    public PageElementType ElementType;

    //积木组装信息文件id
    public string BlockId;

    //材质id
    public string MaterialId;

    //终点箭头 id
    public string ArrowEndID;

    //矩形右下点的id
    public string RectBottomRightID;

    //分辨率
    public int SizeInPixel;

    public string ID;

    /// <summary>
    /// Passed by reference into PartsImage, so the record shares this list with the component
    /// rather than holding its own copy.
    /// </summary>
    public List<int> InstanceIDs = new List<int>();

    private float aex = 45;
    private float aey = 45;

    /// <summary>
    /// AngleX is stored in aey and AngleY in aex; read and write them only through these properties
    /// so the pairing stays consistent.
    /// </summary>
    public float AngleX
    {
        get { return aey; }
        set { aey = value; }
    }

    public float AngleY
    {
        get { return aex; }
        set { aex = value; }
    }

    #endregion

    #region 公共方法
    /// <summary>
    /// 转换为文本框数据文件
    /// </summary>
    /// <returns></returns>
    private TextBox toTextBox()
    {
        TextBox textBox = new TextBox()
        {
            X = this.transform.localPosition.x,

            Y = this.transform.localPosition.y,

            ID = ID,

            Type = ElementType
        };
        // Only a GameObject that also carries a Text gets text and font size; otherwise those
        // fields keep their defaults.
        Text t = this.GetComponent<Text>();
        if (t != null)
        {
            textBox.Text = t.text;
            textBox.FontSize = t.fontSize;

        }

        return textBox;
    }
    /// <summary>
    /// 转换为积木图片数据文件
    /// </summary>
    /// <returns></returns>
    private BlockImage toBlockImage()
    {
        BlockImage blockImage = new BlockImage()
        {
            X = this.transform.localPosition.x,

            Y = this.transform.localPosition.y,

            ID = ID,

            Type = ElementType,

            BlockId = BlockId,

            MaterialId = MaterialId,

            SizeInPixel = SizeInPixel
        };
        return blockImage;
    }
    /// <summary>
    /// 转换为零件图片数据文件
    /// </summary>
    /// <returns></returns>
    private PartsImage toPartsImage()
    {
        PartsImage partsImage = new PartsImage()
        {
            X = this.transform.localPosition.x,

            Y = this.transform.localPosition.y,

            ID = ID,

            Type = ElementType,

            InstanceIDs = InstanceIDs,

            AngleX=AngleX,

            AngleY=AngleY,

            SizeInPixel = SizeInPixel

        };
        return partsImage;
    }
    /// <summary>
    /// 转换为箭头起点数据文件
    /// </summary>
    /// <returns></returns>
    private ArrowStart toArrowStart()
    {
        ArrowStart arrowStart = new ArrowStart()
        {
            X = this.transform.localPosition.x,

            Y = this.transform.localPosition.y,

            ID = ID,

            Type = ElementType,
        };
        // Only the start point records the end's ID, so a saved arrow is linked from start to end;
        // ArrowEnd stores no link back.
        arrowStart.ArrowEndID = ArrowEndID;
        return arrowStart;
    }
    /// <summary>
    /// 转换为箭头终点数据文件
    /// </summary>
    /// <returns></returns>
    private ArrowEnd toArrowEnd()
    {
        ArrowEnd arrowEnd = new ArrowEnd()
        {
            X = this.transform.localPosition.x,

            Y = this.transform.localPosition.y,

            ID = ID,

            Type = ElementType
        };

        return arrowEnd;
    }
    /// <summary>
    /// 转换为矩形左上点数据文件
    /// </summary>
    /// <returns></returns>
    private RectTopLeft toRectTopLeft()
    {
        RectTopLeft rectTopLeft = new RectTopLeft()
        {
            X = this.transform.localPosition.x,

            Y = this.transform.localPosition.y,

            ID = ID,

            Type = ElementType
        };
        // The top-left corner holds the link to its bottom-right partner, which in turn stores no
        // link back.
        rectTopLeft.RectBottomRightID = RectBottomRightID;
        return rectTopLeft;
    }
    /// <summary>
    /// 转换为矩形右下点数据文件
    /// </summary>
    /// <returns></returns>
    private RectBottomRigth toRectBottomRigth()
    {
        RectBottomRigth rectBottomRigth = new RectBottomRigth()
        {
            X = this.transform.localPosition.x,

            Y = this.transform.localPosition.y,

            ID = ID,

            Type = ElementType
        };

        return rectBottomRigth;
    }

    /// <summary>
    /// 转换为页面元素数据文件
    /// </summary>
    /// <returns></returns>
    public PageElement ToPageElement()
    {
        // Stays null for any type without a case here, such as RectBottomLeft or RectTopRigth;
        // PageUI.ToPageElements drops those nulls.
        PageElement pe = null;
        switch (ElementType)
        {
            case PageElementType.TextBox:
                pe = toTextBox();
                break;
            case PageElementType.BlockImage:
                pe = toBlockImage();
                break;
            case PageElementType.PartsImage:
                pe = toPartsImage();
                break;
            case PageElementType.ArrowEnd:
                pe = toArrowEnd();
                break;
            case PageElementType.ArrowStart:
                pe = toArrowStart();
                break;
            case PageElementType.RectTopLeft:
                pe = toRectTopLeft();
                break;
            case PageElementType.RectBottomRigth:
                pe = toRectBottomRigth();
                break;
        }
        return pe;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Only the left button selects; any other button leaves the editing controls unchanged.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Controls are disabled first and then re-enabled below only for the features this
            // element's type supports.
            GuideUI.Instance.DisabledDelElementBtn();
            //禁用旋转功能
            GuideUI.Instance.DisabledTurnBtn();
            //禁用分辨率输入
            GuideUI.Instance.DisabledPixelInput();
            // delText is the delete button's label; its wording is set per element kind below.
            Text delText = GuideUI.Instance.DelElementBtn.GetComponentInChildren<Text>();
            if (this.ElementType == PageElementType.BlockImage || ElementType == PageElementType.PartsImage)
            {
                // Only image and text elements become CheckBoxUI's current selection; arrow and
                // rectangle points only relabel the delete button.
                CheckBoxUI.Instance.CurrentSelectedGameObject = gameObject;
                delText.text = "撤销组装图片";

                //启用分辨率输入的
                GuideUI.Instance.PixelInputField.interactable = true;
                GuideUI.Instance.PixelInputField.text = SizeInPixel.ToString();
                // RefreshPixel receives the field's text when editing ends.
                GuideUI.Instance.PixelInputField.onEndEdit.AddListener(RefreshPixel);

                GuideUI.Instance.RefreshPixelBtn.interactable = true;
            }            
            if (this.ElementType == PageElementType.TextBox)
            {
                CheckBoxUI.Instance.CurrentSelectedGameObject = gameObject;
                delText.text = "撤销文本框";
            }
            if (ElementType == PageElementType.ArrowStart || ElementType == PageElementType.ArrowEnd)
            {
                delText.text = "撤销指引线";
            }
            else if (ElementType == PageElementType.RectBottomLeft || ElementType == PageElementType.RectBottomRigth || ElementType == PageElementType.RectTopLeft || ElementType == PageElementType.RectTopRigth)
            {
                delText.text = "撤销指引框";
            }

            GuideUI.Instance.DelElementBtn.interactable = true;
            // Whatever the type, the delete button is enabled and wired to DeleteSelf on this
            // element.
            GuideUI.Instance.DelElementBtn.onClick.AddListener(DeleteSelf);
            //图片添加 旋转功能
            if (this.ElementType == PageElementType.PartsImage)
            {
                // Rotation is offered only for PartsImage, the only kind whose record carries
                // angles.
                GuideUI.Instance.TurnLeftBtn.interactable = true;
                GuideUI.Instance.TurnLeftBtn.onClick.AddListener(TurnLeft45);

                GuideUI.Instance.TurnUpwardsBtn.interactable = true;
                GuideUI.Instance.TurnUpwardsBtn.onClick.AddListener(TurnUp45);
            }

        }
    }

    public void OnDrag(PointerEventData eventData)
    {

    }

    public void OnPointerUp(PointerEventData eventData)
    {

    }

    //撤销按钮事件
    public void DeleteSelf()
    {
        // Text and image elements are removed through GuideUI's current page; every other kind is
        // treated as a guide-line or frame point and destroys its whole GuideGraphics.
        if (this.ElementType == PageElementType.TextBox || this.ElementType == PageElementType.BlockImage || this.ElementType == PageElementType.PartsImage)
        {
            //通知GuideUI删除当前页对应的元素
            GuideUI.Instance.CurrentPageDelElement(this);

        }
        else
        {
            // Assumes the point carries a LinePointControl whose Graphics is set.
            LinePointControl lpc = GetComponent<LinePointControl>();
            lpc.Graphics.DestroyGuideGraphics();
        }

        // Afterwards the selection line is hidden and the shared controls are disabled, since
        // nothing remains selected.
        CheckBoxUI.Instance.HideLine();
        GuideUI.Instance.DisabledDelElementBtn();
        //禁用旋转功能
        GuideUI.Instance.DisabledTurnBtn();
        //禁用分辨率输入
        GuideUI.Instance.DisabledPixelInput();
    }
    /// <summary>
    /// 旋转当前组装图片
    /// </summary>
    /// <param name="angle"></param>
    public void ElementRotation(Vector2 angle)
    {
        // Angles accumulate without wrapping: from the initial 45/45, TurnLeft45 gives (90, 45)
        // and a second press gives (135, 45); the total is sent to GuideUI to re-render.
        AngleX = AngleX + angle.x;
        AngleY = AngleY + angle.y;
        GuideUI.Instance.PageElementUIRotation(new Vector2(AngleX, AngleY), this);
    }

    public void TurnLeft45()
    {
        ElementRotation(new Vector2(45, 0));
    }
    public void TurnUp45()
    {
        ElementRotation(new Vector2(0, 45));
    }

    //刷新分辨率的回调
    public void RefreshPixel(string s)
    {
        // The initial value is overwritten by TryParse; unparsable text such as "abc" leaves
        // SizeInPixel unchanged and nothing is refreshed.
        int r = SizeInPixel;
        if (int.TryParse(s, out r))
        {
            // Re-entering the current size (e.g. 256 when SizeInPixel is 256) skips the refresh;
            // 128 would store 128 and ask GuideUI to redraw this element.
            if (r == SizeInPixel)
            {
                return;
            }
            SizeInPixel = r;
            GuideUI.Instance.RefreshPageElementUI(this);
        }
    }

    #endregion
}
