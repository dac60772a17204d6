// Stand-in for the hook chains of the loader's generated On.* classes: the hooks added to one method,
// folded around its original body, the last added running first.
using System;
using System.Collections.Generic;

namespace Celeste.Mod.Host
{
    public class HookList<THook> where THook : Delegate
    {
        private readonly List<THook> hooks = new List<THook>();

        public void Add(THook hook) => hooks.Add(hook);
        public void Remove(THook hook) => hooks.Remove(hook);
        public int Count => hooks.Count;

        public TOrig Fold<TOrig>(TOrig orig, Func<THook, TOrig, TOrig> wrap)
        {
            foreach (THook hook in hooks.ToArray()) orig = wrap(hook, orig);
            return orig;
        }
    }
}
