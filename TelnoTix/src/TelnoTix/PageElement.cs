/*
 * Describes the elements placed on an instruction page as plain data: text boxes, images of single
 * blocks, images of groups of placed blocks, and arrow ends, each positioned by X and Y on page
 * PageIndex and named by ID. Each subclass constructor sets Type and ClassName to its own kind, so
 * a freshly built element already carries the tag a reader needs to pick its subclass.
 */
using System.Collections.Generic;

namespace TelnoTix
{
    public enum PageElementType
    {
        TextBox,
        BlockImage,
        PartsImage,
        ArrowStart,
        ArrowEnd,
        RectTopLeft,
        RectBottomRigth,
        RectBottomLeft,
        RectTopRigth
    }

    //说明书页面元素的数据 (JSON), ClassName 供 PageElementConverter 还原子类
    public class PageElement
    {
        public float X;
        public float Y;
        public string ID;
        public PageElementType Type;
        public int PageIndex;
        public string ClassName;
    }

    public class TextBox : PageElement
    {
        public string Text;
        public int FontSize;

        public TextBox()
        {
            Type = PageElementType.TextBox;
            ClassName = "TelnoTix.TextBox";
        }
    }

    //单个积木的图片
    public class BlockImage : PageElement
    {
        public string BlockId;
        public string MaterialId;
        public int SizeInPixel;

        public BlockImage()
        {
            Type = PageElementType.BlockImage;
            ClassName = "TelnoTix.BlockImage";
        }
    }

    //一组已放置积木的组装图, 视角 AngleX/AngleY
    public class PartsImage : PageElement
    {
        /// <summary>
        /// Starts as an empty list, so a new PartsImage never has a null list, even before any IDs
        /// are added.
        /// </summary>
        public List<int> InstanceIDs = new List<int>();
        public float AngleX;
        public float AngleY;
        public int SizeInPixel;

        public PartsImage()
        {
            Type = PageElementType.PartsImage;
            ClassName = "TelnoTix.PartsImage";
        }
    }

    public class ArrowStart : PageElement
    {
        public string ArrowEndID;

        public ArrowStart()
        {
            Type = PageElementType.ArrowStart;
            ClassName = "TelnoTix.ArrowStart";
        }
    }

    public class ArrowEnd : PageElement
    {
        public ArrowEnd()
        {
            Type = PageElementType.ArrowEnd;
            ClassName = "TelnoTix.ArrowEnd";
        }
    }
}
