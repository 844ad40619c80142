/*
 * Delete tool: shows a delete cursor while active and, on a click, deletes the block through an
 * undoable action, hides the hover box and plays a sound.
 */
using UnityEngine;

/// <summary>
/// 删除工具：点击一块积木删除它
/// </summary>
public class DeleteState : ClickToolState
{
    public DeleteState() { }

    protected override UIHotKey.HotKeyID ToolID { get { return UIHotKey.HotKeyID.DeleteTool; } }

    public override void Enter()
    {
        base.Enter();
        // Not held, so a held cursor set elsewhere stays in place.
        Global.SetCursor(Resources.Load("Delete") as Texture2D, new Vector2(13.67f, 11.08f), false);
        Creator.ClearSelect();
    }

    public override void Exit()
    {
        base.Exit();
        Global.SetCursor(null, new Vector2(1, 1), false);
    }

    protected override void OnClick(BlockInstance block, Vector3 hitPoint)
    {
        // Redo 即删除（DeleteBlockInternal）并重算相邻积木的连接点
        var action = new DeleteBlockAction(new[] { block });
        // Redo performs the deletion now, and pushing the action afterwards records it for undo.
        action.Redo(Creator);
        Creator.ActionQueue.Push(action);
        // The hovered block is gone, so its box is hidden.
        Creator.HideHoverBounding();
        Command.CmdPlaySound(SoundController.Sound.Del);
    }
}
