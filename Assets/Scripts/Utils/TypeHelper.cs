/*
 * Extension that finds the item type of a collection type: the element type for arrays, else the
 * first generic argument (List<int> gives int, Dictionary<string,int> gives string), else null.
 */
using System;
using System.Reflection;

namespace JalsaLio
{
    public static class TypeHelperExtensions
    {
        public static Type GetEnumeratedType(this Type type)
        {
            Type elType = type.GetElementType();
            if (null != elType)
            {
                return elType;
            }
            if (type.GetGenericArguments().Length > 0)
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }
    }
}
