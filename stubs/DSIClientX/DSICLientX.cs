// STAND-IN for the DSIClientX control and for the payment host behind it. The real control is
// outside code that can't be had here, and the card processor is not rebuilt. This class makes no
// network call: it answers each TStream request itself, from a small book kept in one plain file
// in the working directory, named after the host, so that later runs see earlier ones.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace DSICLIENTXLib
{
    /// <summary>
    /// Takes a TStream request and returns an RStream reply. Credit requests count auth codes and
    /// the open batch, PrePaid requests keep each gift card's balance, and Admin requests report
    /// or close the batch.
    /// </summary>
    public class DSICLientX
    {
        private string m_sServerIPs;
        private string m_sBookFile;
        private Dictionary<string, string> m_Book;

        /// <summary>
        /// Remembers the host list. The first host names the book that later requests use.
        /// </summary>
        public string ServerIPConfig(string sServerIPs, short nControl)
        {
            m_sServerIPs = sServerIPs;
            return "Success";
        }

        /// <summary>
        /// Answers one request. A request that is null, empty or not a TStream gets CmdStatus
        /// Error, and so does an unknown TranType or admin TranCode.
        /// </summary>
        public string ProcessTransaction(string sXMLRequest, short nControl, string sPassword, string sUserTrace)
        {
            Dictionary<string, string> request = ReadRequest(sXMLRequest);
            if (request == null)
                return Reply("Error", "Request is not a TStream", null);

            LoadBook();
            string sReply;
            if (request.ContainsKey("Admin"))
                sReply = Admin(request);
            else if (Field(request, "TranType") == "Credit")
                sReply = Credit(request);
            else if (Field(request, "TranType") == "PrePaid")
                sReply = PrePaid(request);
            else
                sReply = Reply("Error", "Unknown TranType", null);
            SaveBook();
            return sReply;
        }

        // Approves every credit request and posts Sale, PreAuthCapture, Return and VoidSale to
        // the open batch.
        private string Credit(Dictionary<string, string> request)
        {
            string sPurchase = Field(request, "Purchase");
            string sAuthorize = Field(request, "Authorize");
            if (sAuthorize == "")
                sAuthorize = sPurchase;

            switch (Field(request, "TranCode"))
            {
                case "Sale":
                case "PreAuthCapture":
                    AddToBook("CreditPurchase", 1, Amount(sPurchase));
                    break;
                case "Return":
                    AddToBook("CreditReturn", 1, Amount(sPurchase));
                    break;
                case "VoidSale":
                    AddToBook("CreditPurchase", -1, -Amount(sPurchase));
                    break;
            }
            return Reply("Approved", "Approved", TranResponse(request, NextAuthCode(), sPurchase, sAuthorize, null));
        }

        // Keeps the balance of the card named by AcctNo or by the card number in Track2.
        private string PrePaid(Dictionary<string, string> request)
        {
            string sKey = "Balance." + CardNumber(request);
            string sPurchase = Field(request, "Purchase");
            decimal dAmount = Amount(sPurchase);
            decimal dBalance = m_Book.ContainsKey(sKey) ? Amount(m_Book[sKey]) : 0m;
            decimal dApplied;

            switch (Field(request, "TranCode"))
            {
                case "Issue":
                case "Reload":
                case "Return":
                case "VoidSale":
                    dApplied = dAmount;
                    break;
                case "NoNSFSale":
                    if (dBalance < dAmount)
                        return Reply("Declined", "Insufficient balance",
                            TranResponse(request, null, sPurchase, Money(0m), Money(dBalance)));
                    dApplied = -dAmount;
                    break;
                case "VoidIssue":
                case "VoidReload":
                case "VoidReturn":
                    dApplied = -dAmount;
                    break;
                default:
                    dApplied = 0m;
                    break;
            }
            m_Book[sKey] = Money(dBalance + dApplied);
            return Reply("Approved", "Approved",
                TranResponse(request, NextAuthCode(), sPurchase, Money(Math.Abs(dApplied)), m_Book[sKey]));
        }

        // Reports the open batch; BatchClose also starts the next batch with no purchases or returns,
        // and leaves the auth code count and any card balances as they are.
        private string Admin(Dictionary<string, string> request)
        {
            string sTranCode = Field(request, "TranCode");
            if (sTranCode != "BatchSummary" && sTranCode != "BatchClose")
                return Reply("Error", "Unknown admin TranCode", null);

            string sMerchantID = Field(request, "MerchantID");
            string sBatchNo = m_Book.ContainsKey("BatchNo") ? m_Book["BatchNo"] : "1";
            string sPurchaseCount = BookValue("CreditPurchaseCount");
            string sReturnCount = BookValue("CreditReturnCount");
            decimal dPurchase = Amount(BookValue("CreditPurchaseAmount"));
            decimal dReturn = Amount(BookValue("CreditReturnAmount"));

            if (sTranCode == "BatchClose")
            {
                foreach (string sKey in new string[] { "CreditPurchaseCount", "CreditPurchaseAmount", "CreditReturnCount", "CreditReturnAmount" })
                    m_Book.Remove(sKey);
                m_Book["BatchNo"] = (int.Parse(sBatchNo) + 1).ToString();
            }
            return Reply("Success", sTranCode == "BatchClose" ? "Batch closed" : "Batch summary", delegate (XmlWriter writer)
            {
                writer.WriteStartElement(sTranCode);
                writer.WriteElementString("MerchantID", sMerchantID);
                writer.WriteElementString("BatchNo", sBatchNo);
                writer.WriteElementString("BatchItemCount", (int.Parse(sPurchaseCount) + int.Parse(sReturnCount)).ToString());
                writer.WriteElementString("NetBatchTotal", Money(dPurchase - dReturn));
                writer.WriteElementString("CreditPurchaseCount", sPurchaseCount);
                writer.WriteElementString("CreditPurchaseAmount", Money(dPurchase));
                writer.WriteElementString("CreditReturnCount", sReturnCount);
                writer.WriteElementString("CreditReturnAmount", Money(dReturn));
                writer.WriteElementString("DebitPurchaseCount", "0");
                writer.WriteElementString("DebitPurchaseAmount", Money(0m));
                writer.WriteElementString("DebitReturnCount", "0");
                writer.WriteElementString("DebitReturnAmount", Money(0m));
                writer.WriteEndElement();
            });
        }

        // Writes TranResponse. An AuthCode of null leaves out AuthCode, AcqRefData and
        // ProcessData, a Balance of null leaves out Balance, and an empty field is left out.
        private static Action<XmlWriter> TranResponse(Dictionary<string, string> request, string sAuthCode,
            string sPurchase, string sAuthorize, string sBalance)
        {
            string sAcctNo = CardNumber(request);
            if (sAcctNo.Length > 4)
                sAcctNo = new string('X', sAcctNo.Length - 4) + sAcctNo.Substring(sAcctNo.Length - 4);

            return delegate (XmlWriter writer)
            {
                writer.WriteStartElement("TranResponse");
                WriteField(writer, "MerchantID", Field(request, "MerchantID"));
                WriteField(writer, "AcctNo", sAcctNo);
                WriteField(writer, "TranCode", Field(request, "TranCode"));
                WriteField(writer, "AuthCode", sAuthCode);
                WriteField(writer, "RefNo", Field(request, "RefNo"));
                WriteField(writer, "InvoiceNo", Field(request, "InvoiceNo"));
                WriteField(writer, "OperatorID", Field(request, "OperatorID"));
                writer.WriteStartElement("Amount");
                WriteField(writer, "Purchase", sPurchase);
                WriteField(writer, "Authorize", sAuthorize);
                WriteField(writer, "Balance", sBalance);
                writer.WriteEndElement();   // Amount
                if (sAuthCode != null)
                {
                    WriteField(writer, "AcqRefData", "aA" + sAuthCode + "bR" + Field(request, "RefNo"));
                    WriteField(writer, "ProcessData", "|" + sAuthCode + "|");
                }
                writer.WriteEndElement();   // TranResponse
            };
        }

        private static void WriteField(XmlWriter writer, string sName, string sValue)
        {
            if (!string.IsNullOrEmpty(sValue))
                writer.WriteElementString(sName, sValue);
        }

        /// <summary>
        /// Writes RStream, indented so that each start tag is followed by its text or by
        /// whitespace, which the client's parsers read as the element's value.
        /// </summary>
        private static string Reply(string sCmdStatus, string sTextResponse, Action<XmlWriter> writeBlock)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("RStream");
                writer.WriteStartElement("CmdResponse");
                writer.WriteElementString("ResponseOrigin", sCmdStatus == "Error" ? "Client" : "Processor");
                writer.WriteElementString("DSIXReturnCode", sCmdStatus == "Error" ? "100000" : "000000");
                writer.WriteElementString("CmdStatus", sCmdStatus);
                writer.WriteElementString("TextResponse", sTextResponse);
                writer.WriteEndElement();   // CmdResponse
                if (writeBlock != null)
                    writeBlock(writer);
                writer.WriteEndElement();   // RStream
            }
            return sb.ToString();
        }

        // The keyed AcctNo, else the card number in Track2 (between the start sentinel and '=').
        private static string CardNumber(Dictionary<string, string> request)
        {
            string sCard = Field(request, "AcctNo");
            return sCard != "" ? sCard : Field(request, "Track2").TrimStart(';').Split('=')[0];
        }

        // Reads the text of every element by name, or returns null when the request is not a
        // TStream. Elements with no text are kept with an empty value.
        private static Dictionary<string, string> ReadRequest(string sXMLRequest)
        {
            if (string.IsNullOrEmpty(sXMLRequest))
                return null;
            Dictionary<string, string> request = new Dictionary<string, string>();
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(sXMLRequest)))
                {
                    if (reader.MoveToContent() != XmlNodeType.Element || reader.Name != "TStream")
                        return null;
                    string sName = null;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            sName = reader.Name;
                            if (!request.ContainsKey(sName))
                                request[sName] = "";
                        }
                        else if (reader.NodeType == XmlNodeType.Text)
                            request[sName] = reader.Value.Trim();
                    }
                }
            }
            catch (XmlException)
            {
                return null;
            }
            return request;
        }

        private static string Field(Dictionary<string, string> request, string sName)
        {
            return request.ContainsKey(sName) ? request[sName] : "";
        }

        private static decimal Amount(string sAmount)
        {
            return sAmount.Trim() == "" ? 0m : decimal.Parse(sAmount, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        private static string Money(decimal dAmount)
        {
            return dAmount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private string BookValue(string sKey)
        {
            return m_Book.ContainsKey(sKey) ? m_Book[sKey] : "0";
        }

        private void AddToBook(string sKind, int nCount, decimal dAmount)
        {
            m_Book[sKind + "Count"] = (int.Parse(BookValue(sKind + "Count")) + nCount).ToString();
            m_Book[sKind + "Amount"] = Money(Amount(BookValue(sKind + "Amount")) + dAmount);
        }

        private string NextAuthCode()
        {
            m_Book["AuthCode"] = ((int.Parse(BookValue("AuthCode")) + 1) % 1000000).ToString("000000");
            return m_Book["AuthCode"];
        }

        // The book holds one "key=value" a line, in a file named after the first host.
        private void LoadBook()
        {
            m_sBookFile = m_sServerIPs.Split(';', ',')[0].Trim() + ".book";
            m_Book = new Dictionary<string, string>();
            if (!File.Exists(m_sBookFile))
                return;
            foreach (string sLine in File.ReadAllLines(m_sBookFile))
            {
                int nAt = sLine.IndexOf('=');
                if (nAt > 0)
                    m_Book[sLine.Substring(0, nAt)] = sLine.Substring(nAt + 1);
            }
        }

        private void SaveBook()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> entry in m_Book)
                lines.Add(entry.Key + "=" + entry.Value);
            File.WriteAllLines(m_sBookFile, lines.ToArray());
        }
    }
}
