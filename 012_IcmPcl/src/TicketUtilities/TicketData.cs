/*
 * Provides the ticket field names and a dictionary that starts with the first 33 of them,
 * ACQMERCHANTID through TVR, each mapped to an empty string. Because those keys already exist,
 * callers fill them through the indexer, and calling Add on one throws. The names after TVR start
 * absent and appear only once assigned. TicketUtilities.GetTicketData writes each non-empty entry
 * with the enum member's name as its key text, so renaming a member changes the produced ticket.
 */
using System.Collections.Generic;

namespace IcmPcl.TicketUtilities
{
    /// <summary>
    /// Underlying values follow declaration order, so inserting a member shifts the numbers of all
    /// later ones.
    /// </summary>
    public enum TicketFields
    {
        ACQMERCHANTID, 
        ADDRESS1, 
        ADDRESS2, 
        AID, 
        APPLABEL, 
        APPVERSION, 
        ARQC, 
        AUTHCODE, 
        BANKOPERATION,
        BATCHNUMBER, 
        CARDBRAND, 
        CARDEXPDATE, 
        CARDHNAME, 
        CARDISSUER, 
        CARDTYPE, 
        PAN,
        CONTROLNUMBER, 
        CURRENCYCODE, 
        CURRENCYCODEALPHA3, 
        DEVICEID, 
        INF, 
        MERCHNAME,
        NOKREASON, 
        REFERENCE, 
        SELECTEDSERVICE, 
        SUPPLEMENTARYAMOUNT, 
        TC, 
        TECHNOLOGYSELECTED,
        TRANSAMOUNT, 
        TRANSNUMBER, 
        TRANSRESULT, 
        TSI, 
        TVR,
        // Field names of the ticket pairs SylaRix builds (funcionesPinpad.createTicketPairs).
        AFFILICATION,
        AGREEMENT,
        AMOUNT,
        APPLET_VER,
        APP_LABEL,
        AUTH_CODE,
        BAT_NUMBER,
        BRANCH,
        CARDHOLDER_NAME,
        CARD_EXPIRATION,
        CARD_HOLDER,
        CONCEPT,
        CONFIGURATION,
        CONFIG_COUNTERS,
        COPY_TYPE,
        CURRENCY,
        CURRENCY_CODE,
        EVVATO_OPERATION,
        EVVATO_SERVICE,
        HEADER,
        HOST_MESSAGE,
        HOST_REFERENCE,
        INTERNAL_TRANSACTION_ID,
        LANGUAGE,
        OFFLINE,
        READ_MODE,
        TICKET_VERSION,
        TRANSACTION_ID,
        TRANSACTION_RESULT
    }

    /// <summary>
    /// Entries are written out in the dictionary's enumeration order, which Dictionary does not
    /// guarantee to match the order of the Add calls below.
    /// </summary>
    public class TicketData : Dictionary <TicketFields, string> 
    {
        public TicketData()
        {
            Add(TicketFields.ACQMERCHANTID, "");
            Add(TicketFields.ADDRESS1, "");
            Add(TicketFields.ADDRESS2, "");
            Add(TicketFields.AID, "");
            Add(TicketFields.APPLABEL, "");
            Add(TicketFields.APPVERSION, "");
            Add(TicketFields.ARQC, "");
            Add(TicketFields.AUTHCODE, "");
            Add(TicketFields.BANKOPERATION, "");
            Add(TicketFields.BATCHNUMBER, "");
            Add(TicketFields.CARDBRAND, "");
            Add(TicketFields.CARDEXPDATE, "");
            Add(TicketFields.CARDHNAME, "");
            Add(TicketFields.CARDISSUER, "");
            Add(TicketFields.CARDTYPE, "");
            Add(TicketFields.PAN, "");
            Add(TicketFields.CONTROLNUMBER, "");
            Add(TicketFields.CURRENCYCODE, "");
            Add(TicketFields.CURRENCYCODEALPHA3, "");
            Add(TicketFields.DEVICEID, "");
            Add(TicketFields.INF, "");
            Add(TicketFields.MERCHNAME, "");
            Add(TicketFields.NOKREASON, "");
            Add(TicketFields.REFERENCE, "");
            Add(TicketFields.SELECTEDSERVICE, "");
            Add(TicketFields.SUPPLEMENTARYAMOUNT, "");
            Add(TicketFields.TC, "");
            Add(TicketFields.TECHNOLOGYSELECTED, "");
            Add(TicketFields.TRANSAMOUNT, "");
            Add(TicketFields.TRANSNUMBER, "");
            Add(TicketFields.TRANSRESULT, "");
            Add(TicketFields.TSI, "");
            Add(TicketFields.TVR, "");
        }
    }
}
