/*
 * Builds the XML text of an administrative request from a set of string fields. Callers fill the
 * fields either through the properties or through FormatBSummary and FormatBSummaryClose. Those
 * two methods take the merchant ID and memo from a RegRead.CRegRead and set the transaction code.
 * FormatXML then serializes the fields into a TStream/Admin document stored in sXMLRequest. A null
 * field means absent: FormatXML skips each optional element whose field is null, which is why
 * Clear resets every field to null before a fresh request.
 */
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace Mercury
{
    class adminRequest
    {
        /// <summary>
        /// Backing fields for the properties below. Null means the matching optional element is
        /// left out of the request, and m_sXMLRequest holds the last output of FormatXML.
        /// </summary>
        private string m_sXMLRequest, m_sMerchantID, m_sMemo, m_sChargeType;
        private string m_sPartialAuth, m_sOrderID, m_sReferenceID, m_sExpireMonth, m_sExpireYear;
        private string m_sAuthorizationCode, m_sBatchNo, m_sBatchItemCount, m_sAcctNo;
        private string m_sCreditPurchaseAmount, m_sCreditPurchaseCount, m_sCreditReturnAmount, m_sCreditReturnCount;
        private string m_sRefNo, m_sOperatorID, m_sDebitPurchaseAmount, m_sDebitPurchaseCount, m_sDebitReturnAmount;
        private string m_sDebitReturnCount, m_sNetBatchTotal, m_sChargeTotal;

        public string sXMLRequest  { get { return m_sXMLRequest; } set { m_sXMLRequest = value; }}
        public string sMerchantID  { get { return m_sMerchantID; } set { m_sMerchantID = value; }}
        public string sMemo        { get { return m_sMemo;       } set { m_sMemo       = value; }}
        public string sChargeType  { get { return m_sChargeType; } set { m_sChargeType = value; }}
        public string sPartialAuth { get { return m_sPartialAuth;} set { m_sPartialAuth= value; }}
        public string sOrderID     { get { return m_sOrderID;    } set { m_sOrderID    = value; }}
        public string sReferenceID { get { return m_sReferenceID;} set { m_sReferenceID= value; }}
        public string sExpireMonth { get { return m_sExpireMonth;} set { m_sExpireMonth= value; }}
        public string sExpireYear  { get { return m_sExpireYear; } set { m_sExpireYear = value; }}
        public string sAuthorizationCode { get { return m_sAuthorizationCode; } set { m_sAuthorizationCode = value; } }
        public string sBatchNo     { get { return m_sBatchNo; }     set { m_sBatchNo     = value; } }
        public string sBatchItemCount {get { return m_sBatchItemCount; } set { m_sBatchItemCount = value; }}
        public string sAcctNo      { get { return m_sAcctNo; }      set { m_sAcctNo      = value; } }
        public string sCreditPurchaseAmount {get { return m_sCreditPurchaseAmount; } set { m_sCreditPurchaseAmount = value; }}
        public string sCreditPurchaseCount {get { return m_sCreditPurchaseCount; } set { m_sCreditPurchaseCount = value; }}
        public string sCreditReturnAmount {get { return m_sCreditReturnAmount; } set { m_sCreditReturnAmount = value; }}
        public string sCreditReturnCount {get { return m_sCreditReturnCount; } set { m_sCreditReturnCount = value; }}
        public string sRefNo {get { return m_sRefNo; } set { m_sRefNo = value;}}
        public string sOperatorID {get { return m_sOperatorID; } set { m_sOperatorID = value; }}
        public string sDebitPurchaseAmount {get { return m_sDebitPurchaseAmount; } set { m_sDebitPurchaseAmount = value; }}
        public string sDebitPurchaseCount {get { return m_sDebitPurchaseCount; } set { m_sDebitPurchaseCount = value; }}
        public string sDebitReturnAmount {get { return m_sDebitReturnAmount; } set { m_sDebitReturnAmount = value; }}
        public string sDebitReturnCount {get { return m_sDebitReturnCount; } set { m_sDebitReturnCount = value; }}
        public string sNetBatchTotal {get { return m_sNetBatchTotal; } set { m_sNetBatchTotal = value; }}
        public string sChargeTotal {get { return m_sChargeTotal; } set { m_sChargeTotal = value; }}

        /// <summary>
        /// Sets all 25 fields, the output string included, to null through their properties. After
        /// this, FormatXML writes only its three unconditional elements until other fields are set.
        /// </summary>
        public void Clear()
        {   //always rig clear to start each format proc.
            sXMLRequest = sBatchNo = sBatchItemCount = sNetBatchTotal = sCreditPurchaseCount = sCreditPurchaseAmount =
            sCreditReturnCount = sCreditReturnAmount = sDebitPurchaseCount = sDebitPurchaseAmount =
            sDebitReturnCount = sDebitReturnAmount = sMerchantID = sOrderID = sRefNo = sAcctNo = sExpireMonth = sExpireYear = 
             sOperatorID = sPartialAuth = sReferenceID = sChargeType = sMemo = sAuthorizationCode = sChargeTotal = null;

        }
        /// <summary>
        /// Clears first so no field from an earlier request is written into this one. It then sets
        /// only the three always-written values, builds the XML, and always returns true.
        /// </summary>
        public bool FormatBSummary(RegRead.CRegRead reg)
        {   //works with "Get Batch Summary" and "Close Batch"
            Clear();
            sMerchantID = reg.GetMerchantID();
            sMemo = reg.GetMemo();
            sChargeType = "BatchSummary";
            FormatXML();
            return true;
        }

        /// <summary>
        /// Builds a BatchClose request that echoes the batch totals held by adRsp. Clear is not
        /// called, so fields not assigned here keep their values from before the call, and
        /// FormatXML writes any of them that are non-null.
        /// </summary>
        public bool FormatBSummaryClose(RegRead.CRegRead reg, adminResponse adRsp)
        {   //closes current batch
            sMerchantID = reg.GetMerchantID();
            sMemo = reg.GetMemo(); //"001L2K3" for example
            sChargeType = "BatchClose";
            // Both adRsp calls run before any total is copied, so the values copied below are
            // whatever adRsp holds once these calls return.
            adRsp.ReadBatchSummaryReport();
            adRsp.ParseXMLResponse();
            sBatchNo = adRsp.sBatchNo;
            sBatchItemCount = adRsp.sBatchItemCount;
            sNetBatchTotal = adRsp.sNetBatchTotal;              
            sCreditPurchaseCount = adRsp.sCreditPurchaseCount;  
            sCreditPurchaseAmount = adRsp.sCreditPurchaseAmount;
            sCreditReturnCount = adRsp.sCreditReturnCount;
            sCreditReturnAmount = adRsp.sCreditReturnAmount;
            sDebitPurchaseCount = adRsp.sDebitPurchaseCount;
            sDebitPurchaseAmount = adRsp.sDebitPurchaseAmount;
            sDebitReturnCount = adRsp.sDebitReturnCount;                
            sDebitReturnAmount = adRsp.sDebitReturnAmount;
            FormatXML();
            return true;
        }

        /// <summary>
        /// Serializes the current field values into m_sXMLRequest, replacing its previous content.
        /// The element order is fixed by the order of the writes below, not by which fields are
        /// set.
        /// </summary>
        public void FormatXML()
        {
            StringBuilder sb = new StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings();
            // Indent makes the output multi-line; the other default settings keep the XML
            // declaration, which is written ahead of TStream.
            settings.Indent = true;

            using (XmlWriter fw = XmlWriter.Create(sb, settings))
            {
                fw.WriteStartElement("TStream");    //Request root node
                    fw.WriteStartElement("Admin");
                        // These three are written unconditionally, unlike the null-checked
                        // elements after them.
                        fw.WriteElementString("Memo", m_sMemo);
                        fw.WriteElementString("MerchantID", m_sMerchantID);
                        fw.WriteElementString("TranCode", m_sChargeType);
                        if (sBatchNo != null) fw.WriteElementString("BatchNo", sBatchNo);
                        if (sBatchItemCount != null) fw.WriteElementString("BatchItemCount", sBatchItemCount);
                        if (sNetBatchTotal != null) fw.WriteElementString("NetBatchTotal", sNetBatchTotal);
                        if (sCreditPurchaseCount != null) fw.WriteElementString("CreditPurchaseCount", sCreditPurchaseCount);
                        if (sCreditPurchaseAmount != null) fw.WriteElementString("CreditPurchaseAmount", sCreditPurchaseAmount);
                        if (sCreditReturnCount != null) fw.WriteElementString("CreditReturnCount", sCreditReturnCount);
                        if (sCreditReturnAmount != null) fw.WriteElementString("CreditReturnAmount", sCreditReturnAmount);
                        if (sDebitPurchaseCount != null) fw.WriteElementString("DebitPurchaseCount", sDebitPurchaseCount);
                        if (sDebitPurchaseAmount != null) fw.WriteElementString("DebitPurchaseAmount", sDebitPurchaseAmount);
                        if (sDebitReturnCount != null) fw.WriteElementString("DebitReturnCount", sDebitReturnCount);
                        if (sDebitReturnAmount != null) fw.WriteElementString("DebitReturnAmount", sDebitReturnAmount);
                        if (sOrderID != null) fw.WriteElementString("InvoiceNo", sOrderID);
                        if (sOperatorID != null) fw.WriteElementString("OperatorID", sOperatorID);
                        if (sRefNo != null) fw.WriteElementString("RefNo", sRefNo);   
                        // Account is opened when any one of the three fields is set. It can
                        // therefore hold AcctNo only, ExpDate only, or no child at all when just
                        // one of month and year is set.
                        if (sAcctNo != null || sExpireMonth != null || sExpireYear != null)
                        {
                            fw.WriteStartElement("Account");
                            if (sAcctNo != null) fw.WriteElementString("AcctNo", sAcctNo);
                            // ExpDate joins month then year with no separator, so month "12" and
                            // year "25" give "1225". It is skipped unless both parts are set.
                            if (sExpireYear != null && sExpireMonth != null) fw.WriteElementString("ExpDate", sExpireMonth + sExpireYear);
                            fw.WriteEndElement();   //Account
                        }
                        // The charge total is nested as Purchase inside an Amount wrapper, not
                        // written at the Admin level.
                        if (sChargeTotal != null)
                        {
                            fw.WriteStartElement("Amount");
                            fw.WriteElementString("Purchase", sChargeTotal);
                            fw.WriteEndElement();
                        }
                        // Likewise, the authorization code goes in as AuthCode nested inside
                        // TranInfo.
                        if (sAuthorizationCode != null)
                        {
                            fw.WriteStartElement("TranInfo");
                            fw.WriteElementString("AuthCode", sAuthorizationCode);
                            fw.WriteEndElement();
                        }
                    fw.WriteEndElement();   //Admin
                fw.WriteEndElement();       //TStream
            }
            // Read after the using block, so the writer has been disposed and has flushed all of
            // its output into sb.
            m_sXMLRequest = sb.ToString();
        }   //FormatXML
    }       //adminRequest class
}           //namespace
