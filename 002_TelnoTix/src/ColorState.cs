using ByTheTale.StateMachine;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 吸色工具：点击积木取它的颜色作为喷涂颜色，然后进入喷涂
/// </summary>
public class ColorState : State
{
    Vector3 _downPos;
    BlockInstance _block;

    public ColorState() { }

    public Creator Creator { get { return GetMachine<Creator>(); } }

    public override void Enter()
    {
        base.Enter();
        BlockUI.Instance.ToolBtnIsOn(UIHotKey.HotKeyID.ColorPickerTool, true);
        _block = null;
    }

    public override void Execute()
    {
        base.Execute();
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Creator.ChangeState<SelectState>();
            return;
        }

        if (!EventSystem.current.IsPointerOverGameObject() && Input.GetMouseButtonDown(0))
        {
            _downPos = Input.mousePosition;
            _block = Creator.HoverBlock;
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (_block != null && Input.mousePosition == _downPos)
            {
                Global.CurrentPaintColor = _block.MaterialId;
                var paintTool = UnityEngine.Object.FindObjectOfType<PaintTool>();
                var row = UIdataManager.Instance.ColorTable.Find_ID(_block.MaterialId);
                if (paintTool != null && row != null)
                    paintTool.SetBtnColor(row);
                Creator.ChangeState<PaintState>();
            }
            _block = null;
        }
    }
}
