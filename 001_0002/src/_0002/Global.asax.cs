/*
 * ASP.NET application class whose start handler is empty, so startup does no setup.
 */
using System;

namespace _0002
{
    public partial class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
        }
    }
}
