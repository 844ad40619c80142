/*
 * Holds the PageElementUI components of one guide page: it adds and removes them, toggles their
 * visibility as a group, and converts them into PageElement records stamped with a page index.
 */
using System.Collections.Generic;
using UnityEngine;
using TelnoTix;

[System.Serializable]
public class PageUI
{
    public bool NeedUpdate = true;
    public List<PageElementUI> elements = new List<PageElementUI>();

    public void AddElement(PageElementUI pageElementUI)
    {
        elements.Add(pageElementUI);
    }

    public void DelElement(PageElementUI pageElementUI)
    {
        // The GameObject is destroyed only if the element was in this page's list, so a second
        // call for the same element does nothing.
        if (elements.Remove(pageElementUI))
        {
            GameObject.Destroy(pageElementUI.gameObject);
        }
    }

    public void ClearElements()
    {
       
    }
        //显示当前页中所有元素
        public void Show()
    {
        foreach (PageElementUI pageElementUI in elements)
        {
            pageElementUI.gameObject.SetActive(true);
        }
    }

    //隐藏当前页中所有元素
    public void Hide()
    {
        foreach (PageElementUI pageElementUI in elements)
        {
            pageElementUI.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 转换为页面元素数据文件集合
    /// </summary>
    /// <param name="pageIndex">页码</param>
    /// <returns></returns>
    public List<PageElement> ToPageElements(int pageIndex)
    {
        List<PageElement> pageElements = new List<PageElement>();
        foreach (PageElementUI e in elements)
        {
            PageElement pageE = e.ToPageElement();
            // Elements whose type has no conversion yield null and are left out, so the result can
            // be shorter than elements.
            if (pageE != null)
            {
                pageE.PageIndex = pageIndex;
                pageElements.Add(pageE);
            }
        }

        return pageElements;
    }
}
