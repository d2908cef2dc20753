/*
 * Serializes a TicketData as "&NAME=value&" pairs after a leading "&", skipping null or empty
 * values: with only AUTHCODE set to 123 it gives "&AUTHCODE=123&", and an all-empty ticket gives
 * just "&".
 */
using System.Linq;
using System.Text;

namespace IcmPcl.TicketUtilities
{
    public static class TicketUtilities
    {
        public static string GetTicketData(TicketData ticketData)
        {
            var ticket = new StringBuilder();
            ticket.Append("&");
            foreach(var ticketElement in ticketData)
            {
                if(!string.IsNullOrEmpty(ticketElement.Value))
                {
                    string ticketElementString = string.Format("{0}={1}&", ticketElement.Key, ticketElement.Value);
                    ticket.Append(ticketElementString);
                }
            }
            return ticket.ToString();
        }
        
    }
}
