// Stand-in for the engine's StateMachine component: numbered states with update, coroutine, begin and end callbacks.
using System;
using System.Collections;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public class StateMachine : Component
    {
        private int state = -1;
        private readonly Action[] begins, ends;
        private readonly Func<int>[] updates;
        private readonly Func<IEnumerator>[] coroutines;
        private readonly Coroutine currentCoroutine = new Coroutine();
        public bool ChangedStates;
        /// <summary>
        /// Log is stored, but nothing here reads it. Monocle logs state changes and finished
        /// coroutines when it is set.
        /// </summary>
        public bool Log;
        public bool Locked;
        public int PreviousState { get; private set; }

        public StateMachine(int maxStates = 10) : base(true, false)
        {
            begins = new Action[maxStates];
            ends = new Action[maxStates];
            updates = new Func<int>[maxStates];
            coroutines = new Func<IEnumerator>[maxStates];
            currentCoroutine.RemoveOnComplete = false;
        }

        public override void Added(Entity entity)
        {
            base.Added(entity);
            if (state == -1) State = 0;
        }

        public int State
        {
            get => state;
            set
            {
                if (Locked || state == value) return;
                ChangedStates = true;
                PreviousState = state;
                state = value;
                if (PreviousState != -1 && PreviousState < ends.Length) ends[PreviousState]?.Invoke();
                // States at or past maxStates are taken with no callbacks, whereas Monocle indexes
                // the arrays directly and throws.
                if (state < begins.Length) begins[state]?.Invoke();
                if (state < coroutines.Length && coroutines[state] != null) currentCoroutine.Replace(coroutines[state]());
                else currentCoroutine.Cancel();
            }
        }

        public void ForceState(int toState)
        {
            if (state != toState) State = toState;
            else
            {
                ChangedStates = true;
                PreviousState = state;
                ends[state]?.Invoke();
                begins[state]?.Invoke();
                if (coroutines[state] != null) currentCoroutine.Replace(coroutines[state]()); else currentCoroutine.Cancel();
            }
        }

        public void SetCallbacks(int state, Func<int> onUpdate, Func<IEnumerator> coroutine = null, Action begin = null, Action end = null)
        {
            updates[state] = onUpdate;
            begins[state] = begin;
            ends[state] = end;
            coroutines[state] = coroutine;
        }

        public void ReflectState(Entity from, int index, string name) { }

        public override void Update()
        {
            ChangedStates = false;
            if (state >= 0 && state < updates.Length && updates[state] != null) State = updates[state]();
            if (currentCoroutine.Active)
            {
                currentCoroutine.Update();
                if (!ChangedStates && currentCoroutine.Finished) { }
            }
        }

        public static implicit operator int(StateMachine s) => s.state;
        public void LogAllStates() { }
    }
}
