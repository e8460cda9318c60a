using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GeneralUtilities
{
    /// <summary>
    /// Lets a BinaryFormatter read only the types that travel between the Notifier and its
    /// Listeners: this library's own types, and the plain values and generic collections they hold.
    /// Any other type in the stream fails the read with a SerializationException.
    /// </summary>
    internal sealed class BroadcastTypeBinder : SerializationBinder
    {
        private static readonly Type[] s_allowedTypes = new Type[] {
            typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid),
            typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>),
            EqualityComparer<string>.Default.GetType().GetGenericTypeDefinition()
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException(string.Format("Type '{0}, {1}' may not be read.", typeName, assemblyName));
            }
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                    {
                        return false;
                    }
                }
                type = type.GetGenericTypeDefinition();
            }
            return type.Assembly == typeof(BroadcastTypeBinder).Assembly || type.IsPrimitive
                || Array.IndexOf(s_allowedTypes, type) >= 0;
        }
    }
}
