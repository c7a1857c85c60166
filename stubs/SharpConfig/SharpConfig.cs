// Replacement for the SharpConfig library: only the members the project calls.
// Reading and writing of the "[Section]" / "Key = Value" text is handed on to ini-parser-netstandard 2.5.3,
// which keeps values such as "#0000AA55", paths and one-line JSON exactly as written.
using System.Collections.Generic;
using System.Text;
using IniParser;
using IniParser.Model;

namespace SharpConfig
{
    public class Configuration
    {
        private readonly List<Section> sections = new List<Section>();

        public static Configuration LoadFromFile(string filename)
        {
            IniData data = new FileIniDataParser().ReadFile(filename, Encoding.UTF8);
            Configuration config = new Configuration();
            foreach (SectionData sectionData in data.Sections)
                config.sections.Add(new Section(sectionData));
            return config;
        }

        /// <summary>
        /// Returns the named section, creating it when the configuration lacks it.
        /// </summary>
        public Section this[string name]
        {
            get
            {
                Section section = sections.Find(s => s.Name == name);
                if (section == null)
                {
                    section = new Section(name);
                    sections.Add(section);
                }
                return section;
            }
        }

        public void Add(Section section)
        {
            sections.Add(section);
        }

        public void SaveToFile(string filename)
        {
            IniData data = new IniData();
            foreach (Section section in sections)
                data.Sections.Add(section.Data);
            new FileIniDataParser().WriteFile(filename, data, new UTF8Encoding(false));
        }
    }

    public class Section
    {
        internal readonly SectionData Data;

        public Section(string name) : this(new SectionData(name)) { }

        internal Section(SectionData data)
        {
            Data = data;
        }

        public string Name => Data.SectionName;

        public bool Contains(string settingName)
        {
            return Data.Keys.ContainsKey(settingName);
        }

        /// <summary>
        /// Returns the named setting, creating an empty one when the section lacks it.
        /// </summary>
        public Setting this[string settingName]
        {
            get
            {
                if (!Data.Keys.ContainsKey(settingName))
                    Data.Keys.AddKey(settingName);
                return new Setting(Data.Keys.GetKeyData(settingName));
            }
        }

        public Setting Add(string settingName, string value)
        {
            Setting setting = this[settingName];
            setting.StringValue = value;
            return setting;
        }
    }

    public class Setting
    {
        private readonly KeyData keyData;

        internal Setting(KeyData keyData)
        {
            this.keyData = keyData;
        }

        public string StringValue
        {
            get => keyData.Value;
            set => keyData.Value = value;
        }

        /// <summary>
        /// SharpConfig's array syntax: a value enclosed in braces.
        /// </summary>
        public bool IsArray
        {
            get
            {
                string value = (keyData.Value ?? "").Trim();
                return value.StartsWith("{") && value.EndsWith("}");
            }
        }
    }
}
