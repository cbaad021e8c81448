// The agent's API, JSON over HTTP. Errors are left to throw.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Lormedor.AgentSetup
{
    /// <summary>
    /// JavaScriptSerializer fills these properties by matching JSON keys to property names; any key
    /// absent from the reply leaves its property null, and an empty Token is what WizardForm reads
    /// as a staff account that needs a customer ID.
    /// </summary>
    class EnrollResult { public string Token { get; set; } public string CustomerId { get; set; } public string CustomerName { get; set; } }
    class Customer { public string Id { get; set; } public string Name { get; set; } }

    static class Api
    {
        /// <summary>
        /// Each call gets its own WebClient, which the caller disposes; with a null token no
        /// Authorization header is set, so Enroll goes unauthenticated.
        /// </summary>
        static WebClient Client(string token)
        {
            var w = new WebClient { Encoding = Encoding.UTF8 };
            w.Headers["Content-Type"] = "application/json";
            if (token != null) w.Headers["Authorization"] = "Bearer " + token;
            return w;
        }

        /// <summary>
        /// The anonymous object's member names become the JSON keys (email, password, customerId),
        /// and a null customerId is sent as JSON null.
        /// </summary>
        public static EnrollResult Enroll(string apiBase, string user, string password, string customerId)
        {
            var js = new JavaScriptSerializer();
            using (var w = Client(null))
                return js.Deserialize<EnrollResult>(w.UploadString(apiBase + "/enroll",
                    js.Serialize(new { email = user, password, customerId })));
        }

        /// <summary>
        /// GET with the bearer token from Enroll, with the reply read as a JSON array of id and
        /// name objects.
        /// </summary>
        public static List<Customer> Customers(string apiBase, string token)
        {
            using (var w = Client(token))
                return new JavaScriptSerializer().Deserialize<List<Customer>>(w.DownloadString(apiBase + "/customers"));
        }
    }
}
