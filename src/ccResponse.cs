/*
 * Parses an XML reply string into string fields by element name and posts the non-null ones into a
 * CTerminalRec. The caller stores the reply in sXMLResponse, calls ParseXMLResponse, then calls
 * PostResults. PostResults writes the command status, text, reference data, auth code, ref number,
 * purchase and authorize amounts and process data. Parsing only overwrites what the reply
 * contains, so Clear must run between replies. Clear nulls the raw XML too, which must be stored
 * again before parsing.
 */
using TerminalRecord;
// Additional namespaces
using System.IO;
using System.Xml;


namespace Mercury
{
    /// <summary>
    /// A null field means absent and is skipped by PostResults; an empty string counts as a value
    /// and is posted.
    /// </summary>
    class ccResponse
    {
        char m_cReqType;
        string m_sResponseOrigin;
        string m_sDSIXReturnCode;
        string m_sCmdStatus;
        string m_sUserTraceData;
        string m_sMerchantID;
        string m_sTerminalID;
        string m_sAcctNo;
        string m_sExpDate;
        string m_sTranCode;
        string m_sRefNo;
        string m_sInvoiceNo;
        string m_sOperatorID;
        string m_sPurchase;
        string m_sAuthorize;
        string m_sResponseText;
        string m_sAuthCode;
        string m_sAcqRefData;
        /// <summary>
        /// Parse input. It must be non-null when ParseXMLResponse runs, since StringReader throws
        /// ArgumentNullException on null.
        /// </summary>
        string m_sXMLResponse;
        string m_sProcessData;

        // properties
        public char cReqType
        {
            get { return m_cReqType; }
            set { m_cReqType = value; }
        }
        public string sResponseOrigin
        {
            get { return m_sResponseOrigin; }
            set { m_sResponseOrigin = value; }
        }
        public string sDSIXReturnCode
        {
            get { return m_sDSIXReturnCode; }
            set { m_sDSIXReturnCode = value; }
        }
        public string sCmdStatus
        {
            get { return m_sCmdStatus; }
            set { m_sCmdStatus = value; }
        }
        public string sUserTraceData
        {
            get { return m_sUserTraceData; }
            set { m_sUserTraceData = value; }
        }
        public string sMerchantID
        {
            get { return m_sMerchantID; }
            set { m_sMerchantID = value; }
        }
        public string sTerminalID
        {
            get { return m_sTerminalID; }
            set { m_sTerminalID = value; }
        }
        public string sAcctNo
        {
            get { return m_sAcctNo; }
            set { m_sAcctNo = value; }
        }
        public string sExpDate
        {
            get { return m_sExpDate; }
            set { m_sExpDate = value; }
        }
        public string sTranCode
        {
            get { return m_sTranCode; }
            set { m_sTranCode = value; }
        }
        public string sRefNo
        {
            get { return m_sRefNo; }
            set { m_sRefNo = value; }
        }
        public string sInvoiceNo
        {
            get { return m_sInvoiceNo; }
            set { m_sInvoiceNo = value; }
        }
        public string sOperatorID
        {
            get { return m_sOperatorID; }
            set { m_sOperatorID = value; }
        }
        public string sPurchase
        {
            get { return m_sPurchase; }
            set { m_sPurchase = value; }
        }
        public string sAuthorize
        {
            get { return m_sAuthorize; }
            set { m_sAuthorize = value; }
        }
        public string sResponseText
        {
            get { return m_sResponseText; }
            set { m_sResponseText = value; }
        }
        public string sAuthCode
        {
            get { return m_sAuthCode; }
            set { m_sAuthCode = value; }
        }
        public string sAcqRefData
        {
            get { return m_sAcqRefData; }
            set { m_sAcqRefData = value; }
        }
        public string sProcessData
        {
            get { return m_sProcessData; }
            set { m_sProcessData = value; }
        }
        public string sXMLResponse
        {
            get { return m_sXMLResponse; }
            set { m_sXMLResponse = value; }
        }
        /// <summary>
        /// Visits each node in document order and stores the text after any start tag whose name
        /// matches a case, wherever it is nested. Matching is ordinal, so a difference in case or
        /// namespace prefix is a miss. It does not clear first, so fields whose elements are absent
        /// keep older values, and a repeated element keeps its last value.
        /// </summary>
        public void ParseXMLResponse()
        {
            // Default reader settings keep whitespace nodes and throw XmlException on malformed
            // markup; fields assigned up to that point stay changed.
            using (XmlReader reader = XmlReader.Create(new StringReader(m_sXMLResponse)))
            {
                // An element that ReadStartElement has already moved onto is taken without
                // another Read, so a first child or the sibling of an empty element is parsed.
                while (reader.NodeType == XmlNodeType.Element || reader.Read())
                {
                    // Everything other than a start tag is stepped over by the Read in the loop
                    // condition.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Taken before ReadStartElement, which moves the reader off the element.
                        string elementString = reader.Name;
                        reader.ReadStartElement();
                        // Value is that of the next node. <AuthCode>123456</AuthCode> gives
                        // "123456" from its text node, and <AuthCode></AuthCode> gives "" from the
                        // end tag.
                        string contentString = reader.Value;
                        // Names without a case, such as the root and other containers, are
                        // ignored; TextResponse is the element that fills m_sResponseText.
                        switch (elementString)
                        {
                            case "ResponseOrigin":
                                m_sResponseOrigin = contentString;
                                break;
                            case "DSIXReturnCode":
                                m_sDSIXReturnCode = contentString;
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
                            case "AcctNo":
                                m_sAcctNo = contentString;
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
                            case "Authorize":
                                m_sAuthorize = contentString;
                                break;
                            case "AuthCode":
                                m_sAuthCode = contentString;
                                break;
                            case "AcqRefData":
                                m_sAcqRefData = contentString;
                                break;
                            case "ProcessData":
                                m_sProcessData = contentString;
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Nulls every string field and the raw XML but leaves m_cReqType. After it, sXMLResponse
        /// must be assigned before ParseXMLResponse is called.
        /// </summary>
        public void Clear()
        {
            m_sAcctNo = m_sAuthorize = m_sAuthCode = m_sCmdStatus = m_sDSIXReturnCode = m_sExpDate = m_sInvoiceNo = m_sMerchantID = 
                m_sOperatorID = m_sPurchase = m_sRefNo = m_sAcqRefData = m_sResponseOrigin = m_sResponseText = m_sTerminalID = m_sTranCode = 
                m_sUserTraceData = m_sXMLResponse = m_sProcessData = null;
        }
        /// <summary>
        /// Copies each non-null parsed field to the record in a fixed order and always returns
        /// true. Null fields are skipped, so the record keeps whatever it held for them, while
        /// empty strings are written. Neither the request type nor a balance is posted here.
        /// </summary>
        public bool PostResults(CTerminalRec tr)
        {
            // The command status becomes the record's authorization code; the AuthCode element is
            // posted as the authorization number.
            if (sCmdStatus != null)
                tr.Rsp_PutAuthorizationCode(sCmdStatus);
            if (sResponseText != null)
                tr.Rsp_PutAuthorizationMessage(sResponseText);
            if (sAcqRefData != null)
                tr.Rsp_PutAuthResponseImage(sAcqRefData);
            if (sAuthCode != null)
                tr.Rsp_PutAuthorizationNumber(sAuthCode);
            if (sRefNo != null)
                tr.Rsp_PutAuthorizationRefNo(sRefNo);
            // Amounts are passed through as the strings received; no numeric check happens here.
            if(sPurchase != null)
                tr.Rsp_PutCreditPurchaseAmount(sPurchase);
            if (sAuthorize != null)
                tr.Rsp_PutCreditAuthorizationAmount(sAuthorize);
            if (sProcessData != null)
                tr.Rsp_PutProcessData(sProcessData);
            return true;
        }
    }
}
