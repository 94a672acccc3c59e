/*
 * Starts the Web API once at application start by passing WebApiConfig.Register to
 * GlobalConfiguration.Configure, which runs the route setup.
 */
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace ellefen
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
