// Stand-in for the purchase-check server (PurchaseBillingHelper.Check posts receipts to it): every
// receipt is answered unpaid (code 1); only a test's own MarkPaid may make a receipt count as paid.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Json.Nodes;

namespace Servers
{
    public class PurchaseCheckServer : LocalHttpServer
    {
        public const int Paid = 0, Unpaid = 1;
        static PurchaseCheckServer _server;
        public static PurchaseCheckServer Current => _server;
        public static string Start(int port) { Stop(); _server = new PurchaseCheckServer(); _server.Open(port); return _server.Url; }
        public static void Stop() { _server?.Close(); _server = null; }

        /// <summary>Every receipt checked, in order.</summary>
        public readonly List<string> Checked = new List<string>();
        readonly HashSet<string> _paid = new HashSet<string>();
        /// <summary>A test's own call: the purchase of this iap key counts as paid from now on.</summary>
        public void MarkPaid(string iapKey) { lock (this) _paid.Add(iapKey); }

        protected override string Answer(string path, NameValueCollection query, string body, string sign)
        {
            var msg = JsonNode.Parse(body).AsObject();
            string key = (string)msg["iapKey"] ?? "";
            Checked.Add(key);
            return new JsonObject { ["code"] = _paid.Contains(key) ? Paid : Unpaid, ["iapKey"] = key, ["orderId"] = (string)msg["orderId"] }.ToJsonString();
        }
    }
}
