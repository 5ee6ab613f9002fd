/*
 * These tests check request building and record access without running the program. Each test
 * fills a 256-byte record through Terminal.Record and Terminal.Put at fixed offsets, wraps it in
 * CTerminalRec, formats a ccRequest and reads the Transaction element back. The later tests write
 * and read CTerminalRec fields directly. They also post a parsed ccResponse into a record and
 * check the bytes at the offsets that the run tests read.
 */
using System.Linq;
using System.Xml.Linq;
using TerminalRecord;
using Xunit;

namespace Mercury.Tests
{
    /// <summary>
    /// The rules that credit runs rest on: ccRequest's branches, CTerminalRec's fields and
    /// ccResponse's posting.
    /// </summary>
    public class CreditRecordTests
    {
        private static XElement Transaction(ccRequest req)
        {
            // Every format method leaves its XML in sXMLRequest, and this returns the Transaction
            // child of the root, or null if there is none.
            return XDocument.Parse(req.sXMLRequest).Root.Element("Transaction");
        }

        [Fact]
        public void KeyedSendsAccountAndExpiryAsMMYYAndSwipedSendsTrack2Only()
        {
            byte[] rec = Terminal.Record('S', "12.50", "1001");
            // A RefNo is put at 250 only so the test can show that a sale ignores it and sends the
            // order number "1001" as RefNo instead.
            Terminal.Put(rec, 250, "R77");
            ccRequest req = new ccRequest();
            req.FormatSale(new CTerminalRec(rec), Terminal.ReadSettings());
            XElement tx = Transaction(req);
            Assert.Equal("4111111111111111", (string) tx.Element("Account").Element("AcctNo"));
            // A keyed record sends its account number and an MMYY expiry, with no Track2.
            Assert.Equal("1226", (string) tx.Element("Account").Element("ExpDate"));
            Assert.Null(tx.Element("Account").Element("Track2"));
            Assert.Equal("1001", (string) tx.Element("RefNo"));

            // The rest of the Track2 field padded with spaces, as in a record filled with them.
            Terminal.Put(Terminal.Swiped(rec), 95, "  ");
            req.FormatSale(new CTerminalRec(rec), Terminal.ReadSettings());
            tx = Transaction(req);
            // The Track2 that is sent carries none of the trailing spaces. Once the record is
            // swiped, AcctNo and ExpDate are left out.
            Assert.Equal(";4111111111111111=26121010000000000000?", (string) tx.Element("Account").Element("Track2"));
            Assert.Null(tx.Element("Account").Element("AcctNo"));
            Assert.Null(tx.Element("Account").Element("ExpDate"));
        }

        [Fact]
        public void PreAuthAllowsPartialAuthOnceAndSendsAvs()
        {
            byte[] rec = Terminal.Record('C', "12.50", "1001");
            Terminal.Put(rec, 180, "60601");
            Terminal.Put(rec, 189, "123");
            ccRequest req = new ccRequest();
            req.FormatPreAuth(new CTerminalRec(rec), Terminal.ReadSettings());
            XElement tx = Transaction(req);
            // Elements("PartialAuth") collects every PartialAuth, so the one-item array fails if
            // the element is duplicated or missing.
            Assert.Equal(new[] { "Allow" }, tx.Elements("PartialAuth").Select(e => e.Value));
            Assert.Equal("12.50", (string) tx.Element("Amount").Element("Authorize"));
            // The Zip put at 180 and the CVVData put at 189 are both sent under AVS.
            Assert.Equal("60601", (string) tx.Element("AVS").Element("Zip"));
            Assert.Equal("123", (string) tx.Element("AVS").Element("CVVData"));
        }

        [Fact]
        public void ReversalDropsTheGratuityThatAVoidSendsAndAddsAcqRefAndProcessData()
        {
            byte[] rec = Terminal.Record('r', "12.50", "1001");
            Terminal.Put(rec, 171, "2.00");
            Terminal.Put(rec, 199, "PD1");
            Terminal.Put(rec, 79, "ACQ1");
            ccRequest req = new ccRequest();
            req.FormatVoid(new CTerminalRec(rec), Terminal.ReadSettings());
            // A void sends the 2.00 gratuity that was put at 171.
            Assert.Equal("2.00", (string) Transaction(req).Element("Amount").Element("Gratuity"));

            // The same record formatted as a reversal also uses TranCode VoidSale, but it drops
            // Gratuity, sends Authorize 12.50 and fills TranInfo. TranInfo takes AcqRefData from
            // 79 and ProcessData from 199.
            req.FormatReversal(new CTerminalRec(rec), Terminal.ReadSettings());
            XElement tx = Transaction(req);
            Assert.Equal("VoidSale", (string) tx.Element("TranCode"));
            Assert.Null(tx.Element("Amount").Element("Gratuity"));
            Assert.Equal("12.50", (string) tx.Element("Amount").Element("Authorize"));
            Assert.Equal("ACQ1", (string) tx.Element("TranInfo").Element("AcqRefData"));
            Assert.Equal("PD1", (string) tx.Element("TranInfo").Element("ProcessData"));
        }

        [Fact]
        public void CaptureAllowsPartialAuthAndSendsTheRequestAcqRefDataWithoutAvs()
        {
            byte[] rec = Terminal.Record('F', "12.50", "1001");
            // A capture reads AcqRefData from 130, not from the 79 that a reversal uses.
            Terminal.Put(rec, 130, "ACQ9");
            ccRequest req = new ccRequest();
            req.FormatCapture(new CTerminalRec(rec), Terminal.ReadSettings());
            XElement tx = Transaction(req);
            Assert.Equal("PreAuthCapture", (string) tx.Element("TranCode"));
            Assert.Equal("Allow", (string) tx.Element("PartialAuth"));
            Assert.Equal("ACQ9", (string) tx.Element("TranInfo").Element("AcqRefData"));
            // Unlike a preauth, a capture sends no AVS.
            Assert.Null(tx.Element("AVS"));
        }

        [Theory]
        [InlineData('A')]
        [InlineData('V')]
        [InlineData('X')]
        public void AdjustVoidAndQuerySendTheRecordsRefNo(char cType)
        {
            byte[] rec = Terminal.Record(cType, "12.50", "1001");
            // Adjust, void and query send this R77 as RefNo and the order number as InvoiceNo,
            // whereas a sale sends the order number as RefNo.
            Terminal.Put(rec, 250, "R77");
            CTerminalRec tr = new CTerminalRec(rec);
            ccRequest req = new ccRequest();
            if (cType == 'A')
                req.FormatAdjust(tr, Terminal.ReadSettings());
            else if (cType == 'V')
                req.FormatVoid(tr, Terminal.ReadSettings());
            else
                req.FormatQuery(tr, Terminal.ReadSettings());
            Assert.Equal("R77", (string) Transaction(req).Element("RefNo"));
            Assert.Equal("1001", (string) Transaction(req).Element("InvoiceNo"));
        }

        [Fact]
        public void FieldsArePaddedWithNulCutToLengthAndReadUpToTheFirstNul()
        {
            // Every byte starts as 'Z', so any byte the put leaves alone stays visible.
            byte[] rec = Enumerable.Repeat((byte) 'Z', 256).ToArray();
            CTerminalRec tr = new CTerminalRec(rec);
            tr.Req_PutOrderNumber("12");
            // The field starts at 115 and spans 7 bytes: "12" followed by five NULs, while byte
            // 122 keeps its 'Z'. The getter stops at the first NUL and returns "12".
            Assert.Equal(new byte[] { (byte) '1', (byte) '2', 0, 0, 0, 0, 0, (byte) 'Z' }, rec.Skip(115).Take(8));
            Assert.Equal("12", tr.Req_GetOrderNumber());
            // Nine characters are cut to the field's seven, "1234567", and nothing is written into
            // byte 122.
            tr.Req_PutOrderNumber("123456789");
            Assert.Equal("1234567", tr.Req_GetOrderNumber());
            Assert.Equal((byte) 'Z', rec[122]);
        }

        [Fact]
        public void TxIDIsStoredLowByteFirst()
        {
            byte[] rec = new byte[256];
            CTerminalRec tr = new CTerminalRec(rec);
            tr.Req_PutTxID(0x01020304);
            // 0x01020304 lands at 251 to 254 as 4, 3, 2, 1, least significant byte first, and it
            // reads back as the same int.
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, rec.Skip(251).Take(4));
            Assert.Equal(0x01020304, tr.Req_GetTxID());
        }

        [Fact]
        public void DecimalAmountsDropThePointAndShortFieldsAreZero()
        {
            byte[] rec = new byte[256];
            CTerminalRec tr = new CTerminalRec(rec);
            // "00012.34" reads back as 12.34, while the short "5" reads back as 0.
            tr.Req_PutAmount("00012.34");
            Assert.Equal(12.34m, tr.Req_GetDecimalAmount());
            tr.Req_PutAmount("5");
            Assert.Equal(0m, tr.Req_GetDecimalAmount());
        }

        [Fact]
        public void PostingLeavesTheRecordsFieldWhereTheReplyHasNoElement()
        {
            CTerminalRec tr = new CTerminalRec();
            // The auth number is set first so that the test can show posting keeps it.
            tr.Rsp_PutAuthorizationNumber("OLD123");
            ccResponse rsp = new ccResponse();
            // This reply carries a status, a RefNo and a Purchase, but no AuthCode and no
            // Authorize.
            rsp.sXMLResponse = "<RStream><CmdResponse><CmdStatus>Declined</CmdStatus></CmdResponse>"
                + "<TranResponse><RefNo>77</RefNo><Amount><Purchase>7.00</Purchase></Amount></TranResponse></RStream>";
            rsp.ParseXMLResponse();
            rsp.PostResults(tr);
            byte[] rec = tr.GetTerminalRecord();
            // The bytes at 25 take the first two letters of CmdStatus. Purchase lands at 230 and
            // RefNo at 240.
            Assert.Equal("De", Terminal.Get(rec, 25, 2));
            Assert.Equal("7.00", Terminal.Get(rec, 230, 8));
            Assert.Equal("77", Terminal.Get(rec, 240, 6));
            // With no AuthCode element, the auth number at 57 keeps OLD123. With no Authorize
            // element, 220 stays empty.
            Assert.Equal("OLD123", Terminal.Get(rec, 57, 6));
            Assert.Equal("", Terminal.Get(rec, 220, 8));
        }
    }
}
