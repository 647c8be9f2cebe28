/*
 * Static LINQ to XML helper: GetNodeText returns the value of the first direct child element with
 * the given name, or an empty string when node is null or has no such child; for
 * <a><b>x</b><b>y</b></a> and "b" it returns "x".
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Xmpp.Utility
{
    public sealed class XmlHelper
    {
        #region Constructors
        private XmlHelper()
        {
        }
        #endregion

        #region LINQ
        internal static string GetNodeText( XElement node, string name )
        {
            if ( node == null ) return String.Empty;

            IEnumerable<XElement> selected = node.Elements( name );
            if ( selected == null ) return String.Empty;

            foreach ( XElement result in selected )
            {
                return result.Value;
            }
            
            return String.Empty;
        }
        #endregion
    }
}
