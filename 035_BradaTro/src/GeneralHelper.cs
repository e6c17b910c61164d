/*
 * Gets the FEHost stored in the current request's Items collection and uses its node tree to
 * decide whether a page is marked hidden. Host caches the host after the first successful lookup.
 * IsNonFramedPage builds an XPath query, and the page value is quoted by ToXPathLiteral.
 */
using System;
using System.Web;
using BradaTro.Web;
using System.Xml;
using System.Diagnostics;

public class GeneralHelper
{
    const string _cat = "WebHelper";
    private HttpContext context;
    private BradaTro.Web.FEHost _host;
    public GeneralHelper(HttpContext context)
    {
        this.context = context;
    }

    public BradaTro.Web.FEHost Host
    {
        get
        {
            Trace.WriteLine("Getting _host", _cat);
            // Items is read only while nothing is cached, so a value set through the setter or
            // found by an earlier read wins; if the entry is absent, the getter returns null and
            // tries again on the next call.
            if ((_host == null) && (context.Items["FEHost"] != null))
            {
                _host = ((BradaTro.Web.FEHost)context.Items["FEHost"]);

                if (_host == null)
                {
                    Trace.WriteLine("Warning: Host is null", _cat);
                }
            }
            return _host;
        }
        set
        {
            _host = value;
        }
    }

    public bool IsNonFramedPage(String page)
    {
        if (Host != null)
        {
            System.Xml.XmlNode today = Host.GetNode();
            if (today.SelectSingleNode("//Node[(@Page=" + ToXPathLiteral(page) + ") and (@Visible='false')]") != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Picks a quote that does not occur in the value: a'b becomes "a'b", and a value holding both
    /// kinds, such as a'b"c, becomes concat('a',"'",'b"c').
    /// </summary>
    private static string ToXPathLiteral(string value)
    {
        if (value == null)
        {
            return "''";
        }
        if (value.IndexOf('\'') < 0)
        {
            return "'" + value + "'";
        }
        if (value.IndexOf('"') < 0)
        {
            return "\"" + value + "\"";
        }
        return "concat('" + value.Replace("'", "',\"'\",'") + "')";
    }
}
