// Stand-in for the patching library the loader ships (MonoMod): DynData reads and writes an object's
// fields and properties by name, private ones included; the other namespaces only hold what the mod names.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.Utils
{
    public class DynData<TTarget> where TTarget : class
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private static readonly Dictionary<object, Dictionary<string, object>> extra = new Dictionary<object, Dictionary<string, object>>(ReferenceEqualityComparer.Instance);
        public readonly TTarget Target;

        public DynData(TTarget target) { Target = target; }
        public DynData() : this(null) { }

        private static FieldInfo Field(string name)
        {
            for (Type t = typeof(TTarget); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        private static PropertyInfo Property(string name)
        {
            for (Type t = typeof(TTarget); t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            return null;
        }

        /// <summary>Names that are neither fields nor properties are kept beside the object, as extra data.</summary>
        public object this[string name]
        {
            get
            {
                FieldInfo f = Field(name);
                if (f != null) return f.GetValue(Target);
                PropertyInfo p = Property(name);
                if (p != null) return p.GetValue(Target);
                lock (extra) return extra.TryGetValue(Target, out var d) && d.TryGetValue(name, out object v) ? v : null;
            }
            set
            {
                FieldInfo f = Field(name);
                if (f != null) { f.SetValue(Target, value); return; }
                PropertyInfo p = Property(name);
                if (p != null && p.CanWrite) { p.SetValue(Target, value); return; }
                lock (extra)
                {
                    if (!extra.TryGetValue(Target, out var d)) extra[Target] = d = new Dictionary<string, object>();
                    d[name] = value;
                }
            }
        }

        public T Get<T>(string name) => (T)this[name];
        public void Set<T>(string name, T value) => this[name] = value;
        public object Invoke(string name, params object[] args) =>
            typeof(TTarget).GetMethod(name, All)?.Invoke(Target, args);
    }
}

namespace MonoMod
{
    /// <summary>Marks a member the patcher leaves alone.</summary>
    public class MonoModIgnore : Attribute { }
}

namespace MonoMod.Cil
{
    /// <summary>An IL hook's context; the mod names the namespace only.</summary>
    public class ILContext { }
}

namespace MonoMod.RuntimeDetour
{
    /// <summary>A method detour; the mod names the namespace only.</summary>
    public class Hook { }
}

namespace MonoMod.ModInterop
{
    /// <summary>Names a mod's exported interop methods; the mod names the namespace only.</summary>
    public class ModExportNameAttribute : Attribute
    {
        public ModExportNameAttribute(string name) { }
    }
}
