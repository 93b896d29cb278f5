/*
 * Wraps one shared YamlDotNet deserializer and serializer. Parse and write failures are swallowed,
 * so Deserialize returns default(T), which is null for reference types, and Serialize returns
 * null.
 */
using System;
using YamlDotNet.Serialization;

namespace Calrebex.BurnCollection.Help
{
    /// <summary>
    /// YamlUtil
    /// </summary>
    public class YamlUtilHelper
    {
        /// <summary>
        /// The static readonly instances are created once and reused by every call.
        /// </summary>
        private readonly static Deserializer deserializer = new Deserializer();
        private readonly static Serializer serializer = new Serializer();

        /// <summary>
        /// Deserialize
        /// </summary>
        public static T Deserialize<T>(string str)
        {
            try
            {
                return deserializer.Deserialize<T>(str);
            }
            catch (Exception)
            { }
            return default(T);
        }

        /// <summary>
        /// Serialize
        /// </summary>
        public static string Serialize(object obj)
        {
            try
            {
                return serializer.Serialize(obj);
            }
            catch (Exception)
            { 
            }
            return null;
        }
    }
}
