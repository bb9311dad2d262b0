/*
 * Maps a configuration section whose child elements each describe one device, with no wrapping
 * collection element. The collection keys the devices by name, and each device exposes its
 * attributes as read-only strings through IDeviceSetting.
 */
using System.Configuration;

namespace Galrerio.Entity.Clients.Configuration
{
    public class DeviceSettingSection : ConfigurationSection
    {
        /// <summary>
        /// The empty property name together with IsDefaultCollection places the device elements
        /// directly under the section, and base[""] returns that collection.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public DeviceSettingCollection Devices => (DeviceSettingCollection)base[""];
    }

    public class DeviceSettingCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new DeviceSetting();
        }

        /// <summary>
        /// Name is the key, so the configuration system rejects a second device with the same name
        /// in one section.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DeviceSetting)element).Name;
        }
    }

    public class DeviceSetting : ConfigurationElement, IDeviceSetting
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name => (string)base["name"];

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type => (string)base["type"];

        [ConfigurationProperty("file")]
        public string File => (string)base["file"];

        [ConfigurationProperty("setting")]
        public string Setting => (string)base["setting"];

        /// <summary>
        /// The length and the date format stay as text; nothing here parses them.
        /// </summary>
        [ConfigurationProperty("patNoLength")]
        public string PatNoLength => (string)base["patNoLength"];

        [ConfigurationProperty("dateFormat")]
        public string DateFormat => (string)base["dateFormat"];

        [ConfigurationProperty("source")]
        public string Source => (string)base["source"];
    }
}
