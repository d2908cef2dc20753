/*
 * Plain data record for one transaction: its type, timestamp, authorization number, decimal
 * amount, card number and product. Every member can be set.
 */
using System;

namespace SylaRix
{
    public class transactions
    {
        public string tipoTrans { get; set; }

        public DateTime fecha { get; set; }

        public string authNumber { get; set; }

        public decimal amount { get; set; }

        public string cardNumber { get; set; }

        public string producto { get; set; }
    }
}
