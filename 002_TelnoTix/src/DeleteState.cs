using ByTheTale.StateMachine;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 删除工具：点击一块积木删除它
/// </summary>
public class DeleteState : State
{
    Vector3 _downPos;
    BlockInstance _block;

    public DeleteState() { }

    public Creator Creator { get { return GetMachine<Creator>(); } }

    public override void Enter()
    {
        base.Enter();
        BlockUI.Instance.ToolBtnIsOn(UIHotKey.HotKeyID.DeleteTool, true);
        Global.SetCursor(Resources.Load("Delete") as Texture2D, new Vector2(13.67f, 11.08f), false);
        _block = null;
        Creator.ClearSelect();
    }

    public override void Exit()
    {
        base.Exit();
        Global.SetCursor(null, new Vector2(1, 1), false);
    }

    public override void Execute()
    {
        base.Execute();
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Creator.ChangeState<SelectState>();
            return;
        }

        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.Z))
                Creator.ActionQueue.Undo(Creator);
            if (Input.GetKeyDown(KeyCode.Y))
                Creator.ActionQueue.Redo(Creator);
        }

        if (!EventSystem.current.IsPointerOverGameObject() && Input.GetMouseButtonDown(0))
        {
            _downPos = Input.mousePosition;
            _block = Creator.HoverBlock;
        }

        // 按下和松开在同一位置才算点击
        if (Input.GetMouseButtonUp(0))
        {
            if (_block != null && Input.mousePosition == _downPos)
            {
                // Redo 即删除（DeleteBlockInternal）并重算相邻积木的连接点
                var action = new DeleteBlockAction(new[] { _block });
                action.Redo(Creator);
                Creator.ActionQueue.Push(action);
                Creator.HideHoverBounding();
                Command.CmdPlaySound(SoundController.Sound.Del);
            }
            _block = null;
        }
    }
}
