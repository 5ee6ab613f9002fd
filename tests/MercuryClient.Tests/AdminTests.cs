/*
 * Each end-to-end test here opens a Terminal in a using block and then reads the report files
 * under C:\POS and the text in t.Log. The last two tests build adminResponse and adminRequest
 * directly, with no run at all. The batch figures come from DSICLientX. It keeps purchase and
 * return counts and amounts for the open batch, and it answers BatchSummary and BatchClose from
 * them.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Mercury.Tests
{
    /// <summary>
    /// Batch summary, close and echo through Program.Main, then adminResponse's parsing and
    /// adminRequest's optional elements.
    /// </summary>
    public class AdminTests
    {
        [Fact]
        public void SummaryThenCloseReportTheBatchAndStartTheNext()
        {
            using (Terminal t = new Terminal())
            {
                // These are two sales and one return. DSICLientX books them as 2 purchases
                // totalling 30.00 and 1 return of 5.00, so the batch holds 3 items and nets 30.00
                // - 5.00 = 25.00.
                t.Run(Terminal.Record('S', "10.00", "3001"));
                t.Run(Terminal.Record('S', "20.00", "3002"));
                t.Run(Terminal.Record('R', "5.00", "3003"));

                // A summary run returns no response record. Running it twice also shows that the
                // second report replaces the first, because XDocument.Parse would throw on a file
                // with two RStream roots.
                Assert.Null(t.Run(null, "-a", "s"));
                Assert.Null(t.Run(null, "-a", "s"));
                string sSummary = File.ReadAllText("C:\\POS\\BATCHS.XML");
                Assert.Contains("<BatchItemCount>3</BatchItemCount>", sSummary);
                Assert.Contains("<CreditPurchaseCount>2</CreditPurchaseCount>", sSummary);
                Assert.Contains("<CreditReturnCount>1</CreditReturnCount>", sSummary);
                Assert.Contains("<NetBatchTotal>25.00</NetBatchTotal>", sSummary);
                Assert.Single(XDocument.Parse(sSummary).Elements("RStream"));

                // The close sends what the saved summary says.
                t.Run(null, "-a", "c");
                // BatchNo is 1 because nothing has closed a batch yet. The \s* lets the match hold
                // whether or not whitespace separates the elements.
                Assert.Matches("<TranCode>BatchClose</TranCode>\\s*<BatchNo>1</BatchNo>\\s*<BatchItemCount>3</BatchItemCount>\\s*<NetBatchTotal>25.00</NetBatchTotal>", t.Log);
                Assert.Contains("<CmdStatus>Success</CmdStatus>", File.ReadAllText("C:\\POS\\BATCHCLOSE.XML"));

                // BatchClose removed the counts and amounts and raised BatchNo from 1 to 2, so
                // this summary reports batch 2 with 0 items.
                t.Run(null, "-a", "s");
                sSummary = File.ReadAllText("C:\\POS\\BATCHS.XML");
                Assert.Contains("<BatchNo>2</BatchNo>", sSummary);
                Assert.Contains("<BatchItemCount>0</BatchItemCount>", sSummary);
            }
        }

        [Fact]
        public void EchoSendsTheSummaryRequestAndWritesNoReport()
        {
            using (Terminal t = new Terminal())
            {
                // Echo sends a BatchSummary and gets Success back, but it writes neither report
                // file.
                Assert.Null(t.Run(null, "-a", "e"));
                Assert.Contains("<TranCode>BatchSummary</TranCode>", t.Log);
                Assert.Contains("<CmdStatus>Success</CmdStatus>", t.Log);
                Assert.False(File.Exists("C:\\POS\\BATCHS.XML"));
                Assert.False(File.Exists("C:\\POS\\BATCHCLOSE.XML"));
            }
        }

        [Fact]
        public void FieldsAreMatchedByNameWhereverTheyStandAndANullReplyClearsThem()
        {
            adminResponse rsp = new adminResponse();
            // NetBatchTotal sits directly under RStream and BatchNo sits two levels deeper, yet
            // the parser finds both by name. The self-closing DebitReturnCount reads as "".
            rsp.sXMLResponse = "<RStream><NetBatchTotal>4.00</NetBatchTotal><A><B><BatchNo>9</BatchNo>"
                + "<DebitReturnCount/><CreditReturnCount>1</CreditReturnCount></B></A></RStream>";
            rsp.ParseXMLResponse();
            Assert.Equal("9", rsp.sBatchNo);
            Assert.Equal("4.00", rsp.sNetBatchTotal);
            Assert.Equal("", rsp.sDebitReturnCount);
            Assert.Equal("1", rsp.sCreditReturnCount);

            // A null response resets every field to null, not to "".
            rsp.sXMLResponse = null;
            rsp.ParseXMLResponse();
            Assert.Null(rsp.sBatchNo);
            Assert.Null(rsp.sNetBatchTotal);
        }

        [Fact]
        public void OptionalElementsAreWrittenOnlyWhenSetAndExpDateOnlyWithBothParts()
        {
            adminRequest req = new adminRequest();
            req.sChargeTotal = "7.00";
            req.FormatBSummary(Terminal.ReadSettings());
            XElement admin = XDocument.Parse(req.sXMLRequest).Root.Element("Admin");
            // Only Memo, MerchantID and TranCode appear, in that order. The ChargeTotal set above
            // is not written into a batch summary request.
            Assert.Equal(new[] { "Memo", "MerchantID", "TranCode" }, admin.Elements().Select(e => e.Name.LocalName));

            req.sOrderID = "3001";
            req.sExpireMonth = "12";
            req.FormatXML();
            admin = XDocument.Parse(req.sXMLRequest).Root.Element("Admin");
            Assert.Equal("3001", (string) admin.Element("InvoiceNo"));
            // A month alone gives no ExpDate. The Account element is still written, since calling
            // Element on a null Account would throw.
            Assert.Null(admin.Element("Account").Element("ExpDate"));

            // With month 12 and year 25, ExpDate is written month first: "1225".
            req.sExpireYear = "25";
            req.FormatXML();
            Assert.Equal("1225", (string) XDocument.Parse(req.sXMLRequest).Root.Element("Admin").Element("Account").Element("ExpDate"));
        }
    }
}
