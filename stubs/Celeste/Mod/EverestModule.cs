// Stand-in for the mod loader's module base classes: the module and its settings, session and save data.
using System;
using System.Collections.Generic;

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public EverestModuleMetadata Metadata = new EverestModuleMetadata();
        public virtual Type SettingsType => null;
        public virtual Type SessionType => null;
        public virtual Type SaveDataType => null;
        public EverestModuleSettings _Settings { get; set; }
        public EverestModuleSession _Session { get; set; }
        public EverestModuleSaveData _SaveData { get; set; }

        public abstract void Load();
        public abstract void Unload();
        public virtual void Initialize() { }
        public virtual void LoadContent(bool firstLoad) { }
        /// <summary>
        /// Empty in this stub, unlike Everest, whose LoadSettings and SaveSettings read and write
        /// the module's settings file.
        /// </summary>
        public virtual void LoadSettings() { }
        public virtual void SaveSettings() { }
    }

    public abstract class EverestModuleSettings { }
    public abstract class EverestModuleSession { }
    public abstract class EverestModuleSaveData { public int Index; }

    public class EverestModuleMetadata
    {
        public string Name;
        public Version Version = new Version(1, 0, 0);
        public string DLL;
        public string PathDirectory = "";
        public List<EverestModuleMetadata> Dependencies = new List<EverestModuleMetadata>();

        public string VersionString
        {
            get => Version.ToString();
            set => Version = new Version(value);
        }
    }
}
