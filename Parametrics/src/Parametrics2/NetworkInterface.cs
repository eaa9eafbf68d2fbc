/*
 * Holds one network interface's settings read from a JSON token and sends change requests for
 * them. The constructor copies the name and operational status. It also splits the first mask, IP,
 * gateway and DNS strings on dots into string arrays. Apply packs new values into a TXT record on
 * a DNS update message and sends it over mDNS, named by the canonical name given at construction.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Parametrics2
{
    public class NetworkInterface
    {
        private readonly string _canonicalName;
        public string Name { get; set; } = "";

        public NetworkInterface(string canonicalName, JToken data)
        {
            _canonicalName = canonicalName;
            if (data["name"] != null) Name = data["name"].Value<string>();

            // Only the first array entry is used, and a three-dot string yields four parts. A
            // missing, empty or non-string mask leaves four null parts, so the array still has
            // four slots.
            if (data["mask"] is JArray mask && mask.Count > 0)
            {
                JToken m = mask.First;
                if (m.Type == JTokenType.String) Mask = m.Value<string>().Split('.');
                else Mask = new string[4];
            }
            else Mask = new string[4];

            // Dns and AlternateDns stay null unless the matching entry is a string; Gateway
            // likewise stays null when its key is missing or its array is empty.
            if (data["dns"] is JArray dns)
            {
                if (dns.Count > 0 && dns[0].Type == JTokenType.String) Dns = dns[0].Value<string>().Split('.');
                if (dns.Count > 1 && dns[1].Type == JTokenType.String) AlternateDns = dns[1].Value<string>().Split('.');
            }

            if (data["ip"] is JArray ip && ip.Count > 0)
            {
                JToken i = ip.First;
                if (i.Type == JTokenType.String) IpAddress = i.Value<string>().Split('.');
                else IpAddress = new string[4];
            }
            else IpAddress = new string[4];

            if (data["gateway"] is JArray gateway && gateway.Count > 0)
            {
                if (gateway[0].Type == JTokenType.String) Gateway = gateway[0].Value<string>().Split('.');
                else Gateway = new string[4];
            }

            if (data["OperationalStatus"] != null) Operationalstatus = data["OperationalStatus"].Value<string>();
        }

        public string[] Mask { get; set; }

        public string[] IpAddress { get; set; }

        public string[] Dns { get; set; }

        public string[] AlternateDns { get; set; }

        public string[] Gateway { get; set; }

        public string Operationalstatus { get; set; }

        /// <summary>
        /// After the request keyword and the name, the record strings go out as IP, mask, gateway,
        /// DNS and alternate DNS; that order differs from the parameter order.
        /// </summary>
        public void Apply(string newMask, string newIP, string newGateway, string newDns, string newAltDns)
        {
            //Send DNS-Update
            var message = new RAW_Protocols.DNS.Message { Opcode = RAW_Protocols.DNS.MessageOperation.Update, QR = true };
            message.AdditionalRecords.Add(new RAW_Protocols.DNS.TXTRecord
            {
                Name = _canonicalName,
                Strings = { "ChangeIPSettingsRequest", "name=" + Name, newIP, newMask, newGateway, newDns, newAltDns }
            });
            RAW_Protocols.MDNS.MDNSAddress.SendMessage(message);
        }
    }

}
