// Stand-in for the ByTheTale.StateMachine asset: a MonoBehaviour that holds states by type and runs the current one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ByTheTale.StateMachine
{
    public interface MachineInterface
    {
        void ChangeState<T>() where T : State;
        bool IsCurrentState<T>() where T : State;
        T CurrentState<T>() where T : State;
        T GetState<T>() where T : State;
        bool ContainsState<T>() where T : State;
    }

    public abstract class State
    {
        internal MachineInterface machine;

        public T GetMachine<T>() where T : MachineInterface => (T)machine;
        public virtual void Initialize() { }
        public virtual void Enter() { }
        public virtual void Execute() { }
        public virtual void PhysicsExecute() { }
        public virtual void Exit() { }
    }

    public abstract class MachineBehaviour : MonoBehaviour, MachineInterface
    {
        private readonly Dictionary<Type, State> states = new Dictionary<Type, State>();
        private State currentState;
        private State initialState;

        public abstract void AddStates();

        protected void AddState<T>() where T : State, new()
        {
            if (states.ContainsKey(typeof(T))) return;
            var state = new T { machine = this };
            states.Add(typeof(T), state);
            state.Initialize();
        }

        protected void SetInitialState<T>() where T : State => initialState = Find(typeof(T));

        public void ChangeState<T>() where T : State
        {
            var next = Find(typeof(T));
            currentState?.Exit();
            currentState = next;
            next.Enter();
        }

        public bool IsCurrentState<T>() where T : State => currentState is T;
        public T CurrentState<T>() where T : State => currentState as T;
        public T GetState<T>() where T : State => states.TryGetValue(typeof(T), out var s) ? (T)s : null;
        public bool ContainsState<T>() where T : State => states.ContainsKey(typeof(T));

        public virtual void Awake() => AddStates();

        public virtual void Start()
        {
            if (currentState == null && initialState != null)
            {
                currentState = initialState;
                currentState.Enter();
            }
        }

        public virtual void Update() => currentState?.Execute();
        public virtual void FixedUpdate() => currentState?.PhysicsExecute();

        private State Find(Type type) => states.TryGetValue(type, out var s) ? s
            : throw new InvalidOperationException("State " + type.Name + " was not added to " + GetType().Name);
    }
}
