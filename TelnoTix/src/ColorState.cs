/*
 * Picker tool: a click copies the block's material ID into the paint colour and updates the paint
 * tool's button when both the tool and the colour-table row are found. It then switches to
 * painting.
 */
using UnityEngine;

/// <summary>
/// 吸色工具：点击积木取它的颜色作为喷涂颜色，然后进入喷涂
/// </summary>
public class ColorState : ClickToolState
{
    public ColorState() { }

    protected override UIHotKey.HotKeyID ToolID { get { return UIHotKey.HotKeyID.ColorPickerTool; } }

    protected override void OnClick(BlockInstance block, Vector3 hitPoint)
    {
        Global.CurrentPaintColor = block.MaterialId;
        var paintTool = UnityEngine.Object.FindObjectOfType<PaintTool>();
        var row = UIdataManager.Instance.ColorTable.Find_ID(block.MaterialId);
        if (paintTool != null && row != null)
            paintTool.SetBtnColor(row);
        // Reached even when the button could not be updated.
        Creator.ChangeState<PaintState>();
    }
}
