using System;
using System.Reflection;

namespace Zalnovel.Model
{
    public class MetaTextStructureSelector : IMetaTextSelector
    {
        /// <summary>
        /// For each public property: an attribute with a selector fills it from root. Otherwise a
        /// child whose key is the property name supplies either the line itself or its value,
        /// converted to the property's type. Properties with no matching child keep their defaults.
        /// </summary>
        public object Select(Type t, MetaTextLine root, IMetaTextLoggingStream reporter)
        {
            object obj = Activator.CreateInstance(t);
            PropertyInfo[] properties = t.GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo propertyInfo = properties[i];
                object[] customAttributes = propertyInfo.GetCustomAttributes(typeof(MetaTextSelectAttribute), false);
                if (customAttributes.Length == 1)
                {
                    MetaTextSelectAttribute metaTextSelectAttribute = (MetaTextSelectAttribute)customAttributes[0];
                    if (metaTextSelectAttribute.Selector != null)
                    {
                        object value = metaTextSelectAttribute.Selector.Select(propertyInfo.PropertyType, root, reporter);
                        propertyInfo.SetValue(obj, value);
                    }
                }
                else
                {
                    MetaTextLine metaTextLine = root.QueryNode(propertyInfo.Name);
                    if (metaTextLine != null)
                    {
                        if (propertyInfo.PropertyType == typeof(MetaTextLine))
                        {
                            propertyInfo.SetValue(obj, metaTextLine);
                        }
                        else
                        {
                            propertyInfo.SetValue(obj, MetaTextTypeConverter.Convert(propertyInfo.PropertyType, metaTextLine.KeyValue));
                        }
                    }
                }
            }
            return obj;
        }
        public static MetaTextStructureSelector Instance
        {
            get
            {
                return MetaTextStructureSelector.FInstance;
            }
        }
        private static readonly MetaTextStructureSelector FInstance = new MetaTextStructureSelector();
    }
}
