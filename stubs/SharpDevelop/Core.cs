// Stand-in for ICSharpCode.Core of the SharpDevelop workbench: only the members CyraFen calls.
using System;
using System.Collections.Generic;

namespace ICSharpCode.Core
{
    public abstract class AbstractMenuCommand
    {
        public abstract void Run();
    }

    /// <summary>Settings kept in memory for the running program.</summary>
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
    }

    public static class PropertyService
    {
        static Properties properties = new Properties();

        public static T Get<T>(string property, T defaultValue)
        {
            return properties.Get(property, defaultValue);
        }
    }
}
