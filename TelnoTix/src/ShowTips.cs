/*
 * Shows a shared tooltip object while the pointer is over this UI element and fills it with this
 * element's text, then hides it on exit. Start supplies default text and a tooltip object, and the
 * other handlers act only once a tooltip object exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 设置当前GameObject的描述
/// </summary>
public class ShowTips : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Toolitop显示的Text
    /// </summary>
    public string TipsText;
    [SerializeField] private GameObject tips;

    private void Start()
    {
        // Empty or unset text falls back to the GameObject's name.
        if (this.TipsText == string.Empty || this.TipsText == null)
        {
            this.TipsText = this.name;
        }

        if (tips == null)
        {
            // If no tooltip is assigned, one is taken from BlockUI, but only in the scene named
            // MiddleScene; elsewhere tips stays null and hovering does nothing.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MiddleScene" &&
                BlockUI.Instance != null) tips = BlockUI.Instance.TipsObj;
        }
    }

    /// <summary>
    /// 鼠标移入时显示物体
    /// </summary>
    /// <param name="a"></param>
    public void OnPointerEnter(PointerEventData a)
    {
        if (this.tips != null)
        {
            this.tips.SetActive(true);
            // Expects a Tips component on the tooltip object, which is filled after being
            // activated.
            Tips tips = this.tips.GetComponent<Tips>();

            tips.SetTipsText(this.TipsText);
        }
    }

    /// <summary>
    /// 鼠标移出时关闭物体
    /// </summary>
    /// <param name="a"></param>
    public void OnPointerExit(PointerEventData a)
    {
        if (this.tips != null)
        {
            this.tips.SetActive(false);
        }
    }

    public void HideTips(bool a)
    {
        if (this.tips != null)
        {
            // Passes the flag straight through: true shows the tooltip and false hides it.
            this.tips.SetActive(a);
        }
    }
}
