/*
 * Runs the paint tool as one state of the Creator state machine. Entering lights the paint-tool
 * button and loads a hand cursor, and exiting resets the cursor. Each Execute call polls input:
 * Escape returns to SelectState, and Ctrl+Z or Ctrl+Y undo or redo through the Creator's action
 * queue. A left click on a hovered block that is not over UI records a PaintBlockAction and then
 * recolors the block with the global paint color.
 */
using ByTheTale.StateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PaintState : State
{
    public PaintState() { }

    /// <summary>
    /// Looks up the owning machine on every access instead of caching it.
    /// </summary>
    public Creator Creator { get { return GetMachine<Creator>(); } }

    public override void Enter()
    {
        base.Enter();
        BlockUI.Instance.ToolBtnIsOn(UIHotKey.HotKeyID.PaintTool, true);
        // The as cast leaves null if the loaded Hand asset is not a Texture2D.
        Global.SetCursor(Resources.Load("Hand") as Texture2D, new Vector2(2, 26), false);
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
            GetMachine<Creator>().ChangeState<SelectState>();
        }

        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.Z))
            {
                Creator.ActionQueue.Undo(Creator);
            }
        }

        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.Y))
            {
                Creator.ActionQueue.Redo(Creator);
            }
        }

        // IsPointerOverGameObject filters out clicks that land on UI elements, so only clicks in
        // the scene paint.
        if (!EventSystem.current.IsPointerOverGameObject() && Input.GetMouseButtonDown(0))
        {
            if (Creator.HoverBlock != null)
            {
                // The action is built and pushed before SetMaterial runs, while the block still
                // shows its old material.
                Creator.ActionQueue.Push(new PaintBlockAction(Creator.HoverBlock, Global.CurrentPaintColor));
                Creator.HoverBlock.SetMaterial(Global.CurrentPaintColor);
            }
        }
    }

    /// <summary>
    /// Alternative entry that lights the delete-tool button and loads the Delete cursor texture,
    /// passing true as the last cursor argument.
    /// </summary>
    public void EnterCopy()
    {
        base.Enter();
        BlockUI.Instance.ToolBtnIsOn(UIHotKey.HotKeyID.DeleteTool, true);
        Global.SetCursor(Resources.Load("Delete") as Texture2D, new Vector2(13.67f, 11.08f), true);
    }

    /// <summary>
    /// Per-frame handler with the same structure as Execute but driven by other keys and by mouse
    /// button 1. It switches to SelectState, undoes or redoes, and paints the hovered block, in
    /// that order.
    /// </summary>
    public void ExecuteCopy()
    {
        base.Execute();
        if (Input.GetKeyDown((KeyCode)(-55)))
        {
            GetMachine<Creator>().ChangeState<SelectState>();
        }

        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.RightBracket))
        {
            if (Input.GetKeyDown(KeyCode.H))
            {
                Creator.ActionQueue.Undo(Creator);
            }
        }

        if (Input.GetKey((KeyCode)128) || Input.GetKey((KeyCode)132))
        {
            if (Input.GetKeyDown((KeyCode)18))
            {
                Creator.ActionQueue.Redo(Creator);
            }
        }

        if (!EventSystem.current.IsPointerOverGameObject() && Input.GetMouseButtonDown(1))
        {
            if (Creator.HoverBlock != null)
            {
                Creator.ActionQueue.Push(new PaintBlockAction(Creator.HoverBlock, Global.CurrentPaintColor));
                Creator.HoverBlock.SetMaterial(Global.CurrentPaintColor);
            }
        }
    }
}
