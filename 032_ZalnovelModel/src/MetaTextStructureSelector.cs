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
                bool flag = customAttributes.Length == 1;
                if (flag)
                {
                    MetaTextSelectAttribute metaTextSelectAttribute = (MetaTextSelectAttribute)customAttributes[0];
                    bool flag2 = metaTextSelectAttribute.Selector != null;
                    if (flag2)
                    {
                        object value = metaTextSelectAttribute.Selector.Select(propertyInfo.PropertyType, root, reporter);
                        propertyInfo.SetValue(obj, value);
                    }
                }
                else
                {
                    MetaTextLine metaTextLine = root.QueryNode(propertyInfo.Name);
                    bool flag3 = metaTextLine != null;
                    if (flag3)
                    {
                        bool flag4 = propertyInfo.PropertyType == typeof(MetaTextLine);
                        if (flag4)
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
