// Stand-in for Microsoft.Practices.Unity.Configuration (the Unity.Configuration package), which is not
// served here. It reads the "unity" section of the application configuration file, a list of
// <container> elements each holding <register type="..." mapTo="..." name="..." /> elements, and
// applies the registrations of the default (unnamed) container to a Unity container.
using System;
using System.Configuration;
using Unity;

namespace Microsoft.Practices.Unity.Configuration
{
    public class UnityConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(ContainerElement), AddItemName = "container")]
        public ContainerElementCollection Containers => (ContainerElementCollection)base[""];

        public IUnityContainer Configure(IUnityContainer container)
        {
            foreach (ContainerElement element in Containers)
            {
                if (!string.IsNullOrEmpty(element.Name)) continue;
                foreach (RegisterElement register in element.Registrations)
                {
                    // Names are resolved only through Type.GetType, so each type and mapTo value
                    // must be assembly-qualified unless the type lives in the calling assembly or
                    // mscorlib. The Unity configuration package also resolves names through its
                    // alias, namespace and assembly elements.
                    Type from = Type.GetType(register.TypeName, true);
                    Type to = string.IsNullOrEmpty(register.MapToName) ? from : Type.GetType(register.MapToName, true);
                    // Only type, mapTo and name are applied. Lifetime, constructor and injection
                    // settings, which the Unity configuration package would also apply, never
                    // reach the container here.
                    container.RegisterType(from, to, string.IsNullOrEmpty(register.Name) ? null : register.Name);
                }
            }
            return container;
        }
    }

    public class ContainerElementCollection : ConfigurationElementCollection
    {
        protected override string ElementName => "container";
        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;
        protected override ConfigurationElement CreateNewElement() => new ContainerElement();
        protected override object GetElementKey(ConfigurationElement element) => ((ContainerElement)element).Name ?? string.Empty;
    }

    public class ContainerElement : ConfigurationElement
    {
        [ConfigurationProperty("name", DefaultValue = "")]
        public string Name => (string)base["name"];

        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(RegisterElement), AddItemName = "register")]
        public RegisterElementCollection Registrations => (RegisterElementCollection)base[""];
    }

    public class RegisterElementCollection : ConfigurationElementCollection
    {
        protected override string ElementName => "register";
        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;
        protected override ConfigurationElement CreateNewElement() => new RegisterElement();
        protected override object GetElementKey(ConfigurationElement element) => ((RegisterElement)element).TypeName + "|" + ((RegisterElement)element).Name;
    }

    public class RegisterElement : ConfigurationElement
    {
        [ConfigurationProperty("type", IsRequired = true)]
        public string TypeName => (string)base["type"];

        [ConfigurationProperty("mapTo", DefaultValue = "")]
        public string MapToName => (string)base["mapTo"];

        [ConfigurationProperty("name", DefaultValue = "")]
        public string Name => (string)base["name"];
    }
}
