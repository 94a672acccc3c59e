/*
 * Registers attribute routes first and then one convention route that takes requests no attribute
 * route claims.
 */
using System.Web.Http;

namespace ellefen
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();  

            // For example, api/x/5 selects controller x with id 5, and api/x also matches because
            // id is optional.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
