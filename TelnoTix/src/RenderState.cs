/*
 * Registers a render state on the Creator machine whose Enter, Exit and Execute only call the base
 * State behavior, so being in this state does nothing beyond the switch itself.
 */
using ByTheTale.StateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RenderState : State
{
    public RenderState() { }

    public Creator Creator { get { return GetMachine<Creator>(); } }

    public override void Enter()
    {
        base.Enter();
    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void Execute()
    {
        base.Execute();
    }
}
