/*
 * Shows a text and hides it ShowTime seconds later. A new call cancels the pending hide, so the
 * timer restarts, and null or empty text hides the tip at once.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 弹出提示：显示几秒后自动隐藏（本物体保持激活，只开关 Panel）
/// </summary>
public class PopTips : MonoBehaviour
{
    public Text TipsText;
    public GameObject Panel;        // 显示/隐藏的部分，为空时用 TipsText 所在物体
    public float ShowTime = 2f;

    public void ShowPopTIps(string text)
    {
        CancelInvoke("Hide");
        if (string.IsNullOrEmpty(text))
        {
            Hide();
            return;
        }
        Debug.Log("[PopTips] " + text);
        TipsText.text = text;
        Shown().SetActive(true);
        Invoke("Hide", ShowTime);
    }

    void Hide()
    {
        Shown().SetActive(false);
    }

    GameObject Shown()
    {
        return Panel ? Panel : TipsText.gameObject;
    }
}
