/*
 * A string-to-string map type with no behavior of its own.
 */
using System.Collections.Generic;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library.Models
{
    public class QuaviZoDictionary : Dictionary<string, string>
    {

    }
}
