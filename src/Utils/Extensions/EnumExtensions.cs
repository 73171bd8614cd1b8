/*
 * Reads the DisplayAttribute on an enum value's member by reflection and returns its name or
 * description, or null when the attribute is absent.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Utils.Extensions
{
    public static class EnumExtensions
    {
        public static string GetDisplayName(this Enum enumValue)
        {
            // A value with no named member, such as an undefined number, gives an empty member
            // array and First throws.
            return enumValue.GetType()?
                   .GetMember(enumValue.ToString())?.First()?
                   .GetCustomAttribute<DisplayAttribute>()?
                   .GetName();
        }

        public static string GetDisplayDescription(this Enum enumValue)
        {
            return enumValue.GetType()?
                .GetMember(enumValue.ToString())?.First()?
                .GetCustomAttribute<DisplayAttribute>()?
                .GetDescription();
        }
    }
}
