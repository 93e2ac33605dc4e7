using System;
using DataHolder.Containers;
using fwptt.Data;

namespace RequestsPlayer
{
    /// <summary>
    /// Base of the request player.
    /// </summary>
    public class BaseTemplateExecuteClass
    {
        /// <summary>
        /// Splits query or POST data such as a=1&amp;b=x%20y at '&amp;' and at the first '=' of each
        /// pair. Nothing is decoded; a pair without '=' gets an empty value.
        /// </summary>
        public static GenericDataCollection<RequestParam> ParseRequestData(string p_Data)
        {
            GenericDataCollection<RequestParam> l_Params = new GenericDataCollection<RequestParam>();
            if (p_Data == null)
                return l_Params;

            foreach (string l_Pair in p_Data.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int l_Eq = l_Pair.IndexOf('=');
                RequestParam l_Param = (RequestParam)l_Params.AddNew();
                l_Param.ParamName = l_Eq < 0 ? l_Pair : l_Pair.Substring(0, l_Eq);
                l_Param.ParamValue = l_Eq < 0 ? String.Empty : l_Pair.Substring(l_Eq + 1);
                l_Param.EndEdit();
            }
            return l_Params;
        }
    }
}
