// Stand-in for the mod loader's map-entity attributes.
using System;

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class CustomEntityAttribute : Attribute
    {
        public string[] IDs;
        public CustomEntityAttribute(params string[] ids) { IDs = ids; }
    }
}
