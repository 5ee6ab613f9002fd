/*
 * Builds the XML request text for prepaid card transactions. Each Format method clears all fields
 * and fills merchant ID and memo from the registry reader. It takes amount, card, operator and
 * order data from the terminal record, sets a TranCode naming the operation, then calls FormatXML.
 * FormatXML serializes the fields into an indented TStream/Transaction document held in
 * sXMLRequest. Main in Program picks the Format method from the request's authorization type
 * character and then reads sXMLRequest. The void methods differ by sending the record's reference
 * number and authorization code instead of reusing the order number.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;

namespace Mercury
{
    /// <summary>
    /// Holds the fields of one prepaid request. Every Format method starts with Clear, so one
    /// instance can be reused and sXMLRequest holds only the latest request built.
    /// </summary>
    class GiftCardRequest
    {
        // All fields are of type string.
        public string sXMLRequest { get { return this.m_sXMLRequest; } set { this.m_sXMLRequest = value; } }
        public string sBankApprovalCode { get { return this.m_sBankApprovalCode; } set { this.m_sBankApprovalCode = value; } }
        public string sAuthorizeTotal { get { return this.m_sAuthorizeTotal; } set { this.m_sAuthorizeTotal = value; } }
        public string sPurchaseTotal { get { return this.m_sPurchaseTotal; } set { this.m_sPurchaseTotal = value; } }
        public string sRefNo { get { return this.m_sRefNo; } set { this.m_sRefNo = value; } }
        /// <summary>
        /// Backed by m_sTranType; FormatXML writes the TranType element from the fixed text PrePaid
        /// rather than from this value.
        /// </summary>
        public string sTransactionType { get { return this.m_sTranType; } set { this.m_sTranType = value; } }
        public string sCreditCardNumber { get { return this.m_sCreditCardNumber; } set { this.m_sCreditCardNumber = value; } }
        public string sCreditCardVerificationNumber { get { return this.m_sCreditCardVerificationNumber; } set { this.m_sCreditCardVerificationNumber = value; }}
        public string sExpireMonth { get { return this.m_sExpireMonth; } set { this.m_sExpireMonth = value; } }
        public string sExpireYear { get { return this.m_sExpireYear; } set { this.m_sExpireYear = value; } }
        /// <summary>
        /// Sent trimmed as InvoiceNo, so it must be non-null before FormatXML runs.
        /// </summary>
        public string sOrderID { get { return this.m_sOrderID; } set { this.m_sOrderID = value; } }
        public string sOperatorID { get { return this.m_sOperatorID; } set { this.m_sOperatorID = value; } }
        /// <summary>
        /// Sent trimmed as the RefNo element, so it must be non-null before FormatXML runs; the
        /// sRefNo property above is not written by FormatXML.
        /// </summary>
        public string sReferenceID { get { return this.m_sReferenceID; } set { this.m_sReferenceID = value; } }
        /// <summary>
        /// When non-null, FormatXML sends this in Account/Track2 and leaves out AcctNo.
        /// </summary>
        public string sTrack2 { get { return this.m_sTrack2; } set { this.m_sTrack2 = value; } }
        /// <summary>
        /// Sent as TranCode and selects the operation, for example Issue, VoidReload or Balance.
        /// </summary>
        public string sTransactionConditionCode { get { return this.m_sTransactionConditionCode; } set { this.m_sTransactionConditionCode = value; } }
        /// <summary>
        /// Sent as TranInfo/AuthCode; only the void Format methods set it.
        /// </summary>
        public string sAuthorizationCode { get { return this.m_sAuthorizationCode; } set { this.m_sAuthorizationCode = value; } }
        public string sMerchantID { get { return this.m_sMerchantID; } set { this.m_sMerchantID = value; } }
        public string sMemo { get { return this.m_sMemo; } set { this.m_sMemo = value; } }
        public string sAcqRefData { get { return this.m_sAcqRefData; } set { this.m_sAcqRefData = value; } }             // AcqrefData from PreAuth
        public string sProcessData { get { return this.m_sProcessData; } set { this.m_sProcessData = value; } }

        //Private strings
        private string m_sXMLRequest, m_sBankApprovalCode, m_sBillPostalCode, m_sAuthorizeTotal, m_sPurchaseTotal,
                       m_sGratuity, m_sRefNo, m_sTranType, m_sCreditCardNumber, m_sCreditCardVerificationNumber,
                       m_sExpireMonth, m_sExpireYear, m_sOrderID, m_sOperatorID, m_sReferenceID, m_sTrack2, m_sTransactionConditionCode,
                       m_sAuthorizationCode, m_sMerchantID, m_sMemo, m_sAcqRefData, m_sProcessData;

        /// <summary>
        /// Nulls every backing field, including the billing postal code and gratuity, which have no
        /// property. The Format methods call it first so that a Track2 or authorization code from
        /// an earlier request cannot carry into the next. Without it, a swiped card followed by a
        /// keyed one would still send Track2.
        /// </summary>
        public void Clear()
        {
            this.m_sTranType = this.m_sBankApprovalCode = this.m_sBillPostalCode = this.m_sPurchaseTotal = null;
            this.m_sExpireYear = this.m_sCreditCardNumber = this.m_sCreditCardVerificationNumber = this.m_sExpireMonth = null;
            this.m_sOrderID = this.m_sReferenceID = this.m_sTrack2 = this.m_sTransactionConditionCode = this.m_sAcqRefData = null;
            this.m_sXMLRequest = this.m_sMerchantID = this.m_sMemo = this.m_sAuthorizeTotal = this.m_sAuthorizationCode = null;
            this.m_sOperatorID = this.m_sGratuity = this.m_sRefNo = this.m_sProcessData = this.m_sBillPostalCode = null;
        }

        /// <summary>
        /// Serializes the current fields into sXMLRequest. OrderID, ReferenceID and PurchaseTotal
        /// are trimmed without a null check, so a null in any of them throws NullReferenceException
        /// and sXMLRequest is not updated.
        /// </summary>
        public void FormatXML()
        {
            StringBuilder sbx = new StringBuilder();

            // We use these options..
            XmlWriterSettings options = new XmlWriterSettings();
            // Indent puts each element on its own line; OmitXmlDeclaration stays false, so the
            // text begins with an XML declaration.
            options.Indent = true;

            // .. and this writer
            using (XmlWriter writer = XmlWriter.Create(sbx, options))
            {
                // A TStream root wraps a single Transaction element that holds every field.
                writer.WriteStartElement("TStream");
                writer.WriteStartElement("Transaction");

                // A null Memo, MerchantID, TranCode or AuthCode is still written, as an empty
                // element; only OperatorID is skipped when null.
                writer.WriteElementString("Memo", m_sMemo);
                // The port is always 9100, whatever the registry holds.
                writer.WriteElementString("IpPort", "9100");
                writer.WriteElementString("MerchantID", m_sMerchantID);

                if (m_sOperatorID != null)
                    writer.WriteElementString("OperatorID", m_sOperatorID.Trim());

                writer.WriteElementString("TranType", "PrePaid");
                writer.WriteElementString("TranCode", m_sTransactionConditionCode);
                // Trim drops surrounding whitespace, so an order number of "0001  " is sent as
                // 0001.
                writer.WriteElementString("InvoiceNo", m_sOrderID.Trim());
                writer.WriteElementString("RefNo", m_sReferenceID.Trim());
                writer.WriteStartElement("Account");
                // Exactly one account element is written: Track2 when set, otherwise AcctNo, which
                // is empty if the account number is null too.
                if (m_sTrack2 != null)
                    writer.WriteElementString("Track2", m_sTrack2);
                else
                    writer.WriteElementString("AcctNo", m_sCreditCardNumber);
                writer.WriteEndElement();

                writer.WriteStartElement("Amount");
                writer.WriteElementString("Purchase", m_sPurchaseTotal.Trim());
                writer.WriteEndElement();

                writer.WriteStartElement("TranInfo");
                writer.WriteElementString("AuthCode", m_sAuthorizationCode);
                writer.WriteEndElement();

                writer.WriteEndElement();   // Transaction
                writer.WriteEndElement();   // TStream
            }

            // Assigned after the using block, because disposing the writer flushes its output into
            // sbx.
            this.m_sXMLRequest = sbx.ToString();
        }

        // ==========================================================
        // ================= Format each request type ===============
        // ==========================================================

        public void FormatIssue(TerminalRecord.CTerminalRec tr, RegRead.CRegRead regread)
        {
            // Merchant information
            this.Clear();
            // Clear has already run, so only the fields set below reach the XML; Issue sets no
            // authorization code, which gives an empty AuthCode.
            this.sMerchantID = regread.GetMerchantID();
            this.sMemo = regread.GetMemo();

            // POS Information
            this.sPurchaseTotal = tr.Req_GetAmount();

            // Transaction TYpe
            this.sTransactionType = "PrePaid";
            this.sTransactionConditionCode = "Issue";
            // A false card-use flag means a keyed account number and true means swiped Track2
            // data. Only one is set, and that choice decides the Account element in FormatXML.
            if (tr.Req_GetCardUse() == false)
                this.sCreditCardNumber = tr.Req_GetAccountNumber();
            else
                this.sTrack2 = tr.Req_GetTrack2();
            this.sOperatorID = tr.Req_GetOperatorID();
            this.sOrderID = tr.Req_GetOrderNumber();
            // The order number fills both InvoiceNo and RefNo, so order 0001 sends 0001 in each.
            this.sReferenceID = tr.Req_GetOrderNumber();

            this.FormatXML();
        }

        /// <summary>
        /// Builds a VoidIssue request: like FormatIssue, but RefNo and AuthCode come from the
        /// terminal record's reference number and authorization code.
        /// </summary>
        public void FormatVoidIssue(TerminalRecord.CTerminalRec tr, RegRead.CRegRead regread)
        {
            // Merchant information
            this.Clear();
            this.sMerchantID = regread.GetMerchantID();
            this.sMemo = regread.GetMemo();

            // POS Information
            this.sPurchaseTotal = tr.Req_GetAmount();

            // Transaction TYpe
            this.sTransactionType = "PrePaid";
            this.sTransactionConditionCode = "VoidIssue";
            if (tr.Req_GetCardUse() == false)
                this.sCreditCardNumber = tr.Req_GetAccountNumber();
            else
                this.sTrack2 = tr.Req_GetTrack2();
            this.sOperatorID = tr.Req_GetOperatorID();
            this.sOrderID = tr.Req_GetOrderNumber();
            this.sReferenceID = tr.Req_GetOrderNumber();

            // Overwrites the order number assigned just above, so RefNo carries the record's
            // reference number while InvoiceNo keeps the order number.
            this.sReferenceID = tr.Req_GetRefNo();
            this.sAuthorizationCode = tr.Req_GetAuthorizationCode();

            this.FormatXML();
        }

        /// <summary>
        /// Builds a Return request with the same field mapping as FormatIssue; only TranCode
        /// differs.
        /// </summary>
        public void FormatReturn(TerminalRecord.CTerminalRec tr, RegRead.CRegRead regread)
        {
            // Merchant information
            this.Clear();
            this.sMerchantID = regread.GetMerchantID();
            this.sMemo = regread.GetMemo();

            // POS Information
            this.sPurchaseTotal = tr.Req_GetAmount();

            // Transaction TYpe
            this.sTransactionType = "PrePaid";
            this.sTransactionConditionCode = "Return";
            if (tr.Req_GetCardUse() == false)
                this.sCreditCardNumber = tr.Req_GetAccountNumber();
            else
                this.sTrack2 = tr.Req_GetTrack2();
            this.sOperatorID = tr.Req_GetOperatorID();
            this.sOrderID = tr.Req_GetOrderNumber();
            this.sReferenceID = tr.Req_GetOrderNumber();

            this.FormatXML();
        }

        /// <summary>
        /// Builds a VoidReturn request; RefNo and AuthCode come from the terminal record instead of
        /// the order number.
        /// </summary>
        public void FormatVoidReturn(TerminalRecord.CTerminalRec tr, RegRead.CRegRead regread)
        {
            // Merchant information
            this.Clear();
            this.sMerchantID = regread.GetMerchantID();
            this.sMemo = regread.GetMemo();

            // POS Information
            this.sPurchaseTotal = tr.Req_GetAmount();

            // Transaction TYpe
            this.sTransactionType = "PrePaid";
            this.sTransactionConditionCode = "VoidReturn";
            if (tr.Req_GetCardUse() == false)
                this.sCreditCardNumber = tr.Req_GetAccountNumber();
            else
                this.sTrack2 = tr.Req_GetTrack2();
            this.sOperatorID = tr.Req_GetOperatorID();
            this.sOrderID = tr.Req_GetOrderNumber();
            this.sReferenceID = tr.Req_GetRefNo();
            this.sAuthorizationCode = tr.Req_GetAuthorizationCode();

            this.FormatXML();
        }

        /// <summary>
        /// Builds a Reload request, mapped like FormatIssue apart from TranCode.
        /// </summary>
        public void FormatReload(TerminalRecord.CTerminalRec tr, RegRead.CRegRead regread)
        {
            // Merchant information
            this.Clear();
            this.sMerchantID = regread.GetMerchantID();
            this.sMemo = regread.GetMemo();

            // POS Information
            this.sPurchaseTotal = tr.Req_GetAmount();

            // Transaction TYpe
            this.sTransactionType = "PrePaid";
            this.sTransactionConditionCode = "Reload";
            if (tr.Req_GetCardUse() == false)
                this.sCreditCardNumber = tr.Req_GetAccountNumber();
            else
                this.sTrack2 = tr.Req_GetTrack2();
            this.sOperatorID = tr.Req_GetOperatorID();
            this.sOrderID = tr.Req_GetOrderNumber();
            this.sReferenceID = tr.Req_GetOrderNumber();

            this.FormatXML();
        }

        /// <summary>
        /// Builds a VoidReload request, mapped like FormatVoidReturn apart from TranCode.
        /// </summary>
        public void FormatVoidReload(TerminalRecord.CTerminalRec tr, RegRead.CRegRead regread)
        {
            // Merchant information
            this.Clear();
            this.sMerchantID = regread.GetMerchantID();
            this.sMemo = regread.GetMemo();

            // POS Information
            this.sPurchaseTotal = tr.Req_GetAmount();

            // Transaction TYpe
            this.sTransactionType = "PrePaid";
            this.sTransactionConditionCode = "VoidReload";
            if (tr.Req_GetCardUse() == false)
                this.sCreditCardNumber = tr.Req_GetAccountNumber();
            else
                this.sTrack2 = tr.Req_GetTrack2();
            this.sOperatorID = tr.Req_GetOperatorID();
            this.sOrderID = tr.Req_GetOrderNumber();
            this.sReferenceID = tr.Req_GetRefNo();
            this.sAuthorizationCode = tr.Req_GetAuthorizationCode();

            this.FormatXML();
        }

        /// <summary>
        /// Builds a Balance inquiry. The amount is still copied and sent as Purchase, so it must be
        /// non-null even though only a balance is asked for.
        /// </summary>
        public void FormatBalance(TerminalRecord.CTerminalRec tr, RegRead.CRegRead regread)
        {
            // Merchant information
            this.Clear();
            this.sMerchantID = regread.GetMerchantID();
            this.sMemo = regread.GetMemo();

            // POS Information
            this.sPurchaseTotal = tr.Req_GetAmount();

            // Transaction TYpe
            this.sTransactionType = "PrePaid";
            this.sTransactionConditionCode = "Balance";
            if (tr.Req_GetCardUse() == false)
                this.sCreditCardNumber = tr.Req_GetAccountNumber();
            else
                this.sTrack2 = tr.Req_GetTrack2();

            this.sOperatorID = tr.Req_GetOperatorID();
            this.sOrderID = tr.Req_GetOrderNumber();
            // Copies the order number already read into sOrderID, with the same result as the
            // other non-void methods.
            this.sReferenceID = this.sOrderID;

            this.FormatXML();
        }

        /// <summary>
        /// Builds a NoNSFSale request, mapped like FormatIssue apart from TranCode.
        /// </summary>
        public void FormatNoNSFSale(TerminalRecord.CTerminalRec tr, RegRead.CRegRead regread)
        {
            // Merchant information
            this.Clear();
            this.sMerchantID = regread.GetMerchantID();
            this.sMemo = regread.GetMemo();

            // POS Information
            this.sPurchaseTotal = tr.Req_GetAmount();

            // Transaction TYpe
            this.sTransactionType = "PrePaid";
            this.sTransactionConditionCode = "NoNSFSale";
            if (tr.Req_GetCardUse() == false)
                this.sCreditCardNumber = tr.Req_GetAccountNumber();
            else
                this.sTrack2 = tr.Req_GetTrack2();
            this.sOperatorID = tr.Req_GetOperatorID();
            this.sOrderID = tr.Req_GetOrderNumber();
            this.sReferenceID = tr.Req_GetOrderNumber();

            this.FormatXML();
        }

        /// <summary>
        /// Builds a VoidSale request; Main uses it for the 'n' code, which undoes a NoNSFSale.
        /// </summary>
        public void FormatVoidSale(TerminalRecord.CTerminalRec tr, RegRead.CRegRead regread)
        {
            // Merchant information
            this.Clear();
            this.sMerchantID = regread.GetMerchantID();
            this.sMemo = regread.GetMemo();

            // POS Information
            this.sPurchaseTotal = tr.Req_GetAmount();

            // Transaction TYpe
            this.sTransactionType = "PrePaid";
            this.sTransactionConditionCode = "VoidSale";
            if (tr.Req_GetCardUse() == false)
                this.sCreditCardNumber = tr.Req_GetAccountNumber();
            else
                this.sTrack2 = tr.Req_GetTrack2();
            this.sOperatorID = tr.Req_GetOperatorID();
            this.sOrderID = tr.Req_GetOrderNumber();
            // As in the other void methods, the reference number and authorization code come from
            // the terminal record.
            this.sReferenceID = tr.Req_GetRefNo();
            this.sAuthorizationCode = tr.Req_GetAuthorizationCode();

            this.FormatXML();
        }
    }
}
