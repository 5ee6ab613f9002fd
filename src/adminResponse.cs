/*
 * Holds the fields of an administrative reply, such as batch counts, amounts and totals, parsed
 * from an XML string, and saves or reloads that raw XML through fixed files under C:\POS.
 * ParseXMLResponse clears the fields first and then fills them by element name from sXMLResponse,
 * which Clear leaves in place. The summary reply can be written with WriteBatchSummaryReport and
 * later loaded back with ReadBatchSummaryReport. After loading, ParseXMLResponse must be called to
 * refresh the fields. The close reply is only written out.
 */
using System.IO;
using System.Xml;

namespace Mercury
{
    /// <summary>
    /// Every field is a string kept exactly as read from the reply; counts and amounts are never
    /// converted to numbers in this class.
    /// </summary>
    class adminResponse
    {

        private string m_sCreditPurchaseCount;
        public string sCreditPurchaseCount
        {
            get { return m_sCreditPurchaseCount; }
            set { m_sCreditPurchaseCount = value; }
        }
        private string m_sCreditPurchaseAmount;
        public string sCreditPurchaseAmount
        {
            get { return m_sCreditPurchaseAmount; }
            set { m_sCreditPurchaseAmount = value; }
        }
        private string m_sCreditReturnCount;
        public string sCreditReturnCount
        {
            get { return m_sCreditReturnCount; }
            set { m_sCreditReturnCount = value; }
        }
        private string m_sCreditReturnAmount;
        public string sCreditReturnAmount
        {
            get { return m_sCreditReturnAmount; }
            set { m_sCreditReturnAmount = value; }
        }
        private string m_sDebitPurchaseCount;
        public string sDebitPurchaseCount
        {
            get { return m_sDebitPurchaseCount; }
            set { m_sDebitPurchaseCount = value; }
        }
        private string m_sDebitPurchaseAmount;
        public string sDebitPurchaseAmount
        {
            get { return m_sDebitPurchaseAmount; }
            set { m_sDebitPurchaseAmount = value; }
        }
        private string m_sDebitReturnCount;
        public string sDebitReturnCount
        {
            get { return m_sDebitReturnCount; }
            set { m_sDebitReturnCount = value; }
        }
        private string m_sDebitReturnAmount;
        public string sDebitReturnAmount
        {
            get { return m_sDebitReturnAmount; }
            set { m_sDebitReturnAmount = value; }
        }
        private string m_sBatchNo;
        public string sBatchNo
        {
            get { return m_sBatchNo; }
            set { m_sBatchNo = value; }
        }
        private string m_sBatchItemCount;
        public string sBatchItemCount
        {
            get { return m_sBatchItemCount; }
            set { m_sBatchItemCount = value; }
        }
        private string m_sNetBatchTotal;
        public string sNetBatchTotal
        {
            get { return m_sNetBatchTotal; }
            set { m_sNetBatchTotal = value; }
        }
        private string m_sAcctNo;
        public string sAcctNo
        {
            get { return m_sAcctNo; }
            set { m_sAcctNo = value; }
        }
        private string m_sCmdStatus;
        public string sCmdStatus
        {
            get { return m_sCmdStatus; }
            set { m_sCmdStatus = value; }
        }
        private string m_sDSIXReturnCode;
        public string sDSIXReturnCode
        {
            get { return m_sDSIXReturnCode; }
            set { m_sDSIXReturnCode = value; }
        }
        private string m_sExpDate;
        public string sExpDate
        {
            get { return m_sExpDate; }
            set { m_sExpDate = value; }
        }
        private string m_sInvoiceNo;
        public string sInvoiceNo
        {
            get { return m_sInvoiceNo; }
            set { m_sInvoiceNo = value; }
        }
        private string m_sMerchantID;
        public string sMerchantID
        {
            get { return m_sMerchantID; }
            set { m_sMerchantID = value; }
        }
        private string m_sOperatorID;
        public string sOperatorID
        {
            get { return m_sOperatorID; }
            set { m_sOperatorID = value; }
        }
        private string m_sPurchase;
        public string sPurchase
        {
            get { return m_sPurchase; }
            set { m_sPurchase = value; }
        }
        private string m_sRefNo;
        public string sRefNo
        {
            get { return m_sRefNo; }
            set { m_sRefNo = value; }
        }
        private string m_sResponseOrigin;
        public string sResponseOrigin
        {
            get { return m_sResponseOrigin; }
            set { m_sResponseOrigin = value; }
        }
        private string m_sResponseText;
        public string sResponseText
        {
            get { return m_sResponseText; }
            set { m_sResponseText = value; }
        }
        private string m_sAuthCode;
        public string sAuthCode
        {
            get { return m_sAuthCode; }
            set { m_sAuthCode = value; }
        }
        private string m_sTerminalID;
        public string sTerminalID
        {
            get { return m_sTerminalID; }
            set { m_sTerminalID = value; }
        }
        private string m_sTranCode;
        public string sTranCode
        {
            get { return m_sTranCode; }
            set { m_sTranCode = value; }
        }
        private string m_sUserTraceData;
        public string sUserTraceData
        {
            get { return m_sUserTraceData; }
            set { m_sUserTraceData = value; }
        }
        /// <summary>
        /// Raw reply text and the only field Clear keeps. It is the parse input, is replaced by
        /// ReadBatchSummaryReport, and is what both Write methods save to disk.
        /// </summary>
        private string m_sXMLResponse;
        public string sXMLResponse
        {
            get { return m_sXMLResponse; }
            set { m_sXMLResponse = value; }
        }

        private string m_sOrderID;
        public string sOrderID
        {
            get { return m_sOrderID; }
            set { m_sOrderID = value; }
        }
        private string m_sReferenceID;
        public string sReferenceID
        {
            get { return m_sReferenceID; }
            set { m_sReferenceID = value; }
        }

        /// <summary>
        /// Nulls every field except m_sXMLResponse. ParseXMLResponse depends on that: it calls
        /// Clear and then reads m_sXMLResponse. If this also nulled the raw XML, every parse would
        /// end at the null check with all fields empty.
        /// </summary>
        public void Clear()
        {
            m_sCreditPurchaseAmount = m_sAcctNo = m_sAuthCode = m_sBatchItemCount = m_sBatchNo = m_sCmdStatus = m_sCreditPurchaseCount = m_sCreditReturnAmount = m_sCreditReturnCount = m_sDebitPurchaseAmount =
            m_sDebitPurchaseCount = m_sDebitReturnAmount = m_sDebitReturnCount = m_sDSIXReturnCode = m_sExpDate = m_sInvoiceNo = m_sMerchantID = m_sNetBatchTotal = m_sOperatorID =
            m_sPurchase = m_sRefNo = m_sResponseOrigin = m_sResponseText = m_sTerminalID = m_sTranCode = m_sUserTraceData = m_sOrderID = m_sReferenceID = null;
        }
        /// <summary>
        /// Rebuilds the fields from m_sXMLResponse alone, so after this call each field holds the
        /// value from the current reply or null, never a value from an earlier parse. Elements are
        /// matched by exact ordinal name anywhere in the tree, nesting ignored, and a repeated
        /// element leaves its last value.
        /// </summary>
        public void ParseXMLResponse()
        {
            // Runs before the null check, so a null reply still leaves every field null.
            Clear();
            // Without this return, new StringReader(null) would throw ArgumentNullException.
            if (m_sXMLResponse == null)
                return;

            // Default settings keep whitespace nodes. Malformed markup throws XmlException,
            // leaving the fields assigned so far set and the rest null because of the earlier
            // Clear.
            using (XmlReader reader = XmlReader.Create(new StringReader(m_sXMLResponse)))
            {
                // An element that ReadStartElement has already moved onto is taken without
                // another Read, so a first child or the sibling of an empty element is parsed.
                while (reader.NodeType == XmlNodeType.Element || reader.Read())
                {
                    // Only start tags are handled; text, whitespace and end tags are stepped over
                    // by the Read in the loop condition.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Read before ReadStartElement moves the reader past the element. The name
                        // keeps any prefix, so a prefixed element matches no case.
                        string elementString = reader.Name;
                        reader.ReadStartElement();
                        // Value belongs to the node after the start tag: the text in
                        // <BatchNo>12</BatchNo> gives "12", while an end tag or child element
                        // gives "".
                        string contentString = reader.Value;
                        // Unmatched names, including container elements, are ignored. Some cases
                        // assign through the property and some through the field; the properties
                        // are plain wrappers, so both paths store the same value.
                        switch (elementString)
                        {
                            case "ResponseOrigin":
                                sResponseOrigin = contentString;
                                break;
                            case "DSIXReturnCode":
                                sDSIXReturnCode = contentString;
                                break;
                            case "CmdStatus":
                                m_sCmdStatus = contentString;
                                break;
                            case "TextResponse":
                                m_sResponseText = contentString;
                                break;
                            case "UserTraceData":
                                m_sUserTraceData = contentString;
                                break;
                            case "MerchantID":
                                m_sMerchantID = contentString;
                                break;
                            case "TerminalID":
                                m_sTerminalID = contentString;
                                break;
                            case "ExpDate":
                                m_sExpDate = contentString;
                                break;
                            case "TranCode":
                                m_sTranCode = contentString;
                                break;
                            case "RefNo":
                                m_sRefNo = contentString;
                                break;
                            case "InvoiceNo":
                                m_sInvoiceNo = contentString;
                                break;
                            case "OperatorID":
                                m_sOperatorID = contentString;
                                break;
                            case "Purchase":
                                m_sPurchase = contentString;
                                break;
                            case "AcctNo":
                                sAcctNo = contentString;
                                break;
                            case "AuthCode":
                                sAuthCode = contentString;
                                break;
                            case "BatchItemCount":
                                sBatchItemCount = contentString;
                                break;
                            case "BatchNo":
                                sBatchNo = contentString;
                                break;
                            case "CreditPurchaseAmount":
                                sCreditPurchaseAmount = contentString;
                                break;
                            case "CreditPurchaseCount":
                                sCreditPurchaseCount = contentString;
                                break;
                            case "CreditReturnAmount":
                                sCreditReturnAmount = contentString;
                                break;
                            case "CreditReturnCount":
                                sCreditReturnCount = contentString;
                                break;
                            case "DebitPurchaseAmount":
                                sDebitPurchaseAmount = contentString;
                                break;
                            case "DebitPurchaseCount":
                                sDebitPurchaseCount = contentString;
                                break;
                            case "DebitReturnAmount":
                                sDebitReturnAmount = contentString;
                                break;
                            case "DebitReturnCount":
                                sDebitReturnCount = contentString;
                                break;
                            case "NetBatchTotal":
                                sNetBatchTotal = contentString;
                                break;
                            case "OrderID":
                                sOrderID = contentString;
                                break;
                            case "ReferenceID":
                                sReferenceID = contentString;
                                break;
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Replaces the saved summary with the current raw reply. File.Delete does nothing when the
        /// file is absent, and deleting first makes AppendText start an empty file instead of
        /// adding to an old one. The folder must already exist, otherwise a
        /// DirectoryNotFoundException is thrown. WriteLine adds a line break after the XML, and a
        /// null reply writes just that line break.
        /// </summary>
        public void WriteBatchSummaryReport()
        {
            File.Delete("C:\\POS\\BATCHS.XML");
            using (StreamWriter w = File.AppendText("C:\\POS\\BATCHS.XML"))
            {
                w.WriteLine(m_sXMLResponse);
            }
        }
        /// <summary>
        /// Same delete-then-append overwrite as the summary report, aimed at the batch close file;
        /// nothing in this class reads that file back.
        /// </summary>
        public void WriteBatchCloseReport()
        {
            File.Delete("C:\\POS\\BATCHCLOSE.XML");
            using (StreamWriter w = File.AppendText("C:\\POS\\BATCHCLOSE.XML"))
            {
                w.WriteLine(m_sXMLResponse);
            }
        }
        /// <summary>
        /// Loads the saved summary into sXMLResponse without parsing it, so ParseXMLResponse must
        /// follow before the fields reflect the file. Throws FileNotFoundException if
        /// WriteBatchSummaryReport has not produced the file. The trailing line break written by
        /// WriteLine is whitespace after the root element, which XmlReader accepts.
        /// </summary>
        public void ReadBatchSummaryReport()
        {
            using (StreamReader r = new StreamReader("C:\\POS\\BATCHS.XML"))
            {
                // Only the raw XML is replaced here; every parsed field keeps its previous value
                // until the next parse.
                sXMLResponse = r.ReadToEnd();
            }
        }
    }
}
