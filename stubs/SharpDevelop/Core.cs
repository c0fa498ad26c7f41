// Stand-in for ICSharpCode.Core of the SharpDevelop workbench: only the members CyraFen calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ICSharpCode.Core
{
    public abstract class AbstractMenuCommand
    {
        public abstract void Run();
    }

    /// <summary>Settings of the program: string values and nested Properties.</summary>
    public class Properties
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        public T Get<T>(string property, T defaultValue)
        {
            lock (properties)
            {
                object o;
                if (!properties.TryGetValue(property, out o))
                {
                    properties[property] = defaultValue;
                    return defaultValue;
                }
                // A value read from the file is always a string and is cast as is, so asking for
                // another type throws InvalidCastException; SharpDevelop's Properties converts
                // such strings with the type's TypeConverter.
                return (T)o;
            }
        }

        public void Set<T>(string property, T value)
        {
            lock (properties)
            {
                properties[property] = value;
            }
        }

        internal void ReadFrom(XmlElement element)
        {
            foreach (XmlElement child in element.SelectNodes("*"))
            {
                if (child.Name == "Properties")
                {
                    Properties nested = new Properties();
                    nested.ReadFrom(child);
                    properties[child.GetAttribute("name")] = nested;
                }
                else
                {
                    properties[child.GetAttribute("name")] = child.InnerText;
                }
            }
        }

        internal void WriteTo(XmlElement element)
        {
            lock (properties)
            {
                foreach (KeyValuePair<string, object> pair in properties)
                {
                    Properties nested = pair.Value as Properties;
                    XmlElement child = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(nested != null ? "Properties" : "Property"));
                    child.SetAttribute("name", pair.Key);
                    if (nested != null)
                    {
                        nested.WriteTo(child);
                    }
                    else
                    {
                        child.InnerText = (string)pair.Value;
                    }
                }
            }
        }
    }

    /// <summary>The program's settings, kept between starts in one file in the program's own
    /// folder tree: the workbench loads them when it starts and saves them when it closes.</summary>
    public static class PropertyService
    {
        static Properties properties = new Properties();

        static string FileName
        {
            // SharpDevelop keeps its properties file in a config folder the host chooses, normally
            // under the user's application data, not next to the program.
            get { return Path.GetFullPath(Path.Combine(Application.StartupPath, "..", "data", "properties.xml")); }
        }

        public static void Load()
        {
            properties = new Properties();
            if (File.Exists(FileName))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(FileName);
                properties.ReadFrom(doc.DocumentElement);
            }
        }

        public static void Save()
        {
            XmlDocument doc = new XmlDocument();
            properties.WriteTo((XmlElement)doc.AppendChild(doc.CreateElement("Properties")));
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            doc.Save(FileName);
        }

        public static T Get<T>(string property, T defaultValue)
        {
            return properties.Get(property, defaultValue);
        }
    }
}
