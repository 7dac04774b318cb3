// Stand-in for Android's shared-preferences storage: string values in an XML file in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Host
{
    /// <summary>
    /// One instance per file, kept in memory and written back on Save.
    /// The folder is the app's data folder (SpecialFolder.Personal, $HOME under Mono).
    /// </summary>
    internal sealed class PreferenceFile
    {
        private static readonly Dictionary<string, PreferenceFile> Open = new Dictionary<string, PreferenceFile>();
        private readonly string path;

        private PreferenceFile(string path)
        {
            this.path = path;
            if (System.IO.File.Exists(path))
            {
                foreach (var e in XDocument.Load(path).Root.Elements("string"))
                {
                    Values[(string)e.Attribute("name")] = e.Value;
                }
            }
        }

        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        internal static PreferenceFile Get(string name)
        {
            var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "shared_prefs", name + ".xml");
            lock (Open)
            {
                if (!Open.TryGetValue(path, out var file))
                {
                    file = new PreferenceFile(path);
                    Open[path] = file;
                }

                return file;
            }
        }

        /// <summary>
        /// Forgets the files read so far (a new app process).
        /// </summary>
        internal static void Clear()
        {
            lock (Open)
            {
                Open.Clear();
            }
        }

        internal void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            new XDocument(new XElement("map", Values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(path);
        }
    }
}
