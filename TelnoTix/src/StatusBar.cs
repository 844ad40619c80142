/*
 * Shows a message in a status line and keeps the tag-edit button placed just after it, sizing both
 * to fit their text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 选中积木时在下方显示积木ID名,设置Tag按钮也在此处。
/// </summary>
public class StatusBar : MonoBehaviour
{
    public Text Information;
    public Button TagEditorBtn;

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// 设置状态栏Text信息
    /// </summary>
    /// <param name="msg">信息</param>
    public void SetText(string msg)
    {
        this.Information.text = msg;
        TextGenerator textGenerator = this.Information.cachedTextGenerator;
        RectTransform documentInformationRect = this.Information.transform.GetComponent<RectTransform>();
        // The label's width follows the text's preferred width, so it grows and shrinks with the
        // message.
        documentInformationRect.sizeDelta = new Vector2(this.Information.preferredWidth, documentInformationRect.sizeDelta.y);
        RectTransform btn = this.TagEditorBtn.transform.GetComponent<RectTransform>();
        // Places the button at a left inset of the label width plus 80 and gives it a width of
        // 100. For a preferred width of 120 the button spans 200 to 300 from the parent's left
        // edge.
        btn.SetInsetAndSizeFromParentEdge(UnityEngine.RectTransform.Edge.Left,
             this.Information.preferredWidth + 80, 100);
    }

    /// <summary>
    /// 设置按键的文本
    /// </summary>
    /// <param name="msg"></param>
    public void SetTagBtnText(string msg)
    {
        Text btnText = this.TagEditorBtn.transform.GetComponentInChildren<Text>();
        btnText.text = "标注:" + msg;
        RectTransform TagBtnRect = this.TagEditorBtn.transform.GetComponent<RectTransform>();
        // Resizes the button to fit its text, but a later SetText resets that width to 100, so the
        // call order decides the final size.
        TagBtnRect.sizeDelta = new Vector2(btnText.preferredWidth, TagBtnRect.sizeDelta.y);
    }
}
