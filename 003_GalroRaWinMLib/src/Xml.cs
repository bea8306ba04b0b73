/*
 * Reads typed values from an XElement tree, returning defaults when the root or the element is
 * absent, and writes lists as Item children. ListToXml and GetListValue pair up: a list saved
 * under a name is read back by looking up that name as a direct child of the root.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GalroRa.WinMLib
{
    public static class Xml
    {
        public static List<T> GetListValue<T>(XElement rootElm, string name)
        {
            if (rootElm == null)
            {
                return new List<T>();
            }
            // Element finds only a direct child, while the single-value getters below search
            // descendants at any depth.
            XElement elm = rootElm.Element(name);
            if (elm == null)
            {
                return new List<T>();
            }
            // Descendants searches at any depth, so Item elements nested inside another Item are
            // also converted.
            IEnumerable<XElement> listElms = elm.Descendants("Item");            
            if (listElms == null)
            {
                return new List<T>();
            }
            List<T> listRet = new List<T>();
            foreach (XElement listElm in listElms)
            {
                // For Nullable types the text is converted to the underlying type, because
                // Convert.ChangeType cannot target Nullable directly. An empty Item still throws
                // here.
                if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(System.Nullable<>))
                {                    
                    System.Type t = System.Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                    listRet.Add((T)System.Convert.ChangeType(listElm.Value, t));
                }
                else if (typeof(T).IsEnum)
                {
                    // Enum.Parse accepts a member name or its numeric text and is case-sensitive,
                    // and an unknown name throws.
                    listRet.Add((T) System.Enum.Parse(typeof(T), listElm.Value));
                }
                else
                {
                    listRet.Add((T)System.Convert.ChangeType(listElm.Value, typeof(T)));
                }
            }
            return listRet;
        }
        public static XElement ListToXml<T>(List<T> list, string name)
        {
            XElement retVal = new XElement(name);
            foreach (T t in list)
            {
                // Values are written with ToString, which for numbers uses the current culture.
                // Convert.ChangeType also reads with the current culture, so a round trip depends
                // on both sides using the same one.
                retVal.Add(new XElement("Item", t.ToString()));
            }
            return retVal;
        }
        public static T GetEnumValue<T>(XElement rootElm, string name, T defaultValue)
        {
            if (rootElm == null)
            {
                return defaultValue;
            }
            // The first match in document order wins, so a same-named element inside a nested
            // group can be picked before a later top-level one.
            XElement elm = rootElm.Descendants(name).FirstOrDefault();
            if (elm == null)            
            {
                return defaultValue;
            }
            return (T) System.Enum.Parse(typeof(T), elm.Value);
        }
        public static string GetStringValue(XElement rootElm, string name, string defaultValue)
        {
            if (rootElm == null)
            {
                return defaultValue;
            }
            XElement elm = rootElm.Descendants(name).FirstOrDefault();
            if (elm == null)
            {
                return defaultValue;
            }
            return elm.Value;
        }
        public static T GetNumberValue<T>(XElement rootElm, string name, T defaultValue)
        {
            if (rootElm == null)
            {
                return defaultValue;
            }
            XElement elm = rootElm.Descendants(name).FirstOrDefault();
            if (elm == null)
            {
                return defaultValue;
            }
            // An empty element returns the default instead of failing conversion, whereas
            // GetStringValue returns the empty text itself.
            if ((elm.Value == null) || (elm.Value == ""))
            {
                return defaultValue;
            }

            System.Type type = typeof(T);
            T ret;
            // Both branches convert the element text with Convert.ChangeType; a nullable target
            // first swaps in its underlying type, so "42" for int? yields 42 wrapped as nullable.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Nullable<>)) 
            {
                type = System.Nullable.GetUnderlyingType(type) ?? type;
                ret = (T)System.Convert.ChangeType(elm.Value, type);
            }
            else
            {
                ret = (T)System.Convert.ChangeType(elm.Value, type);
            }
            return ret;
        }
    }
}
