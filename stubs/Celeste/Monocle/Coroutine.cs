// Stand-in for the engine's Coroutine component: runs an IEnumerator a step a frame; a float yield waits
// that many seconds, a nested IEnumerator runs to its end first.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Monocle
{
    public class Coroutine : Component
    {
        public bool Finished { get; private set; }
        public bool RemoveOnComplete = true;
        public bool UseRawDeltaTime;
        private readonly Stack<IEnumerator> enumerators = new Stack<IEnumerator>();
        private float waitTimer;
        private bool ended;

        public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false)
        {
            enumerators.Push(functionCall);
            RemoveOnComplete = removeOnComplete;
        }

        public Coroutine(bool removeOnComplete = true) : base(false, false)
        {
            RemoveOnComplete = removeOnComplete;
            Finished = true;
        }

        public override void Update()
        {
            ended = false;
            if (waitTimer > 0)
            {
                waitTimer -= UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime;
                return;
            }
            // In this stub, a pushed nested IEnumerator advances, and a finished one resumes its
            // parent, in the same frame. Monocle makes at most one MoveNext call a frame, so each
            // push and pop there costs a frame.
            while (enumerators.Count > 0)
            {
                IEnumerator now = enumerators.Peek();
                if (now.MoveNext())
                {
                    if (ended) return;
                    if (now.Current is int i) waitTimer = i;
                    else if (now.Current is float f) waitTimer = f;
                    else if (now.Current is IEnumerator inner) { enumerators.Push(inner); continue; }
                    return;
                }
                if (ended) return;
                enumerators.Pop();
            }
            Finished = true;
            Active = false;
            if (RemoveOnComplete) RemoveSelf();
        }

        public void Cancel()
        {
            Active = false;
            Finished = true;
            waitTimer = 0;
            enumerators.Clear();
            ended = true;
        }

        public void Replace(IEnumerator functionCall)
        {
            Active = true;
            Finished = false;
            waitTimer = 0;
            enumerators.Clear();
            enumerators.Push(functionCall);
            ended = true;
        }
    }
}
