using System;
using System.IO;
// Interop to Client.dll
using DSICLIENTXLib;
// Windows classes
using System.Windows.Forms;

namespace Mercury
{
    /// <summary>
    /// Runs one transaction per invocation: it reads the request record, builds the XML, sends it,
    /// then writes the response record or an admin report.
    /// </summary>
    class Program
    {
        // Global parameters
        static string sInputFile;
        static string sOutputFile;
        static bool bDebug;                 // true, enable log
        static bool bShow;                  // display xml request and response, only works when bDebug is true 
        static HLog log;

        /// <summary>
        /// Arguments are the input file, the output file and one optional switch. With fewer than
        /// two arguments it returns without writing anything.
        /// </summary>
        static void Main(string[] args)
        {
            log = new HLog();
            Console.WriteLine("\n--- Credit Card Client Test ---\n");

            // 1. Get Terminal Record 256 Bytes Array.  This record is a fixed length Binary structure of 256 bytes.
            byte[] tr = new byte[256];

            // This wraps an all-zero 256-byte buffer. The admin and test paths never read the
            // input file, so they build on this empty record.
            TerminalRecord.CTerminalRec cTermRec = new TerminalRecord.CTerminalRec(tr);
            TerminalRecord.CTerminalRec cResponseRec = new TerminalRecord.CTerminalRec();
            string sXMLRequest = null;                  // This string will be passed to Mercury
            bool bAdmin = false;
            bool bCheck = false;
            bool bGift = false;
            char cAdmin = '\0';
            char cCheck = '\0';

            // Other settings
            bDebug = true;
            // The request and response message boxes appear only when both bDebug and bShow are
            // true.
            bShow = false;

            // input .In file, .Out file, other optional parameters
            if (args.Length >= 2)
            {
                sInputFile = args[0];
                sOutputFile = args[1];
            }
            else
                return;

            // check the optional paramenters
            if (args.Length > 2)
            {
                // Only args[2] is examined, so at most one switch takes effect.
                if (args[2].ToUpper() == "-LOG")
                    bDebug = true;
                else if (args[2] == "-a")
                {
                    bAdmin = true;
                    // "-a" takes a fourth argument. Its first character selects 's' for summary,
                    // 'c' for close or 'e' for echo; any other character, or none, builds no request.
                    cAdmin = args.Length > 3 ? args[3].ToCharArray()[0] : '\0';
                }
                else if (args[2] == "B")        // Check or Gift Balance inquiry
                {
                    // The test switches skip reading the input file and fill the record with fixed
                    // values below.
                    bCheck = true;
                    cCheck = 'B';
                }
                else if (args[2] == "I")        // Check or Gift Issue
                {
                    bCheck = true;
                    cCheck = 'I';
                }
            }

            // 2. Read and Parse the registry for the server IP, serial number, merchant password, etc
            RegRead.CRegRead regread = new RegRead.CRegRead();
            regread.RegRead();

            // 3. Get a Request.In file from POS.
            // After receiving the response from Mercury, parse it to a Response.Out file.
            if (!bAdmin && !bCheck)
            {
                // A missing input file ends the run with no output file.
                if ((tr = Req_GetTerminalRecord()) == null)
                    return;

                // Parse the request record into structure fields
                cTermRec.PutTerminalRecord(tr);
            }

            if (bCheck)     // for check function test only, gift card need pass this check step
            {
                // The authorization type is set to cCheck, so the switch below reads 'B' or 'I'
                // back from the record and takes the gift path.
                cTermRec.Req_PutAccountNumber("6050110000010630429");
                if (cCheck == 'B')
                    cTermRec.Req_PutAmount("0.00");
                else
                    cTermRec.Req_PutAmount("500.00");
                cTermRec.Req_PutOrderNumber("0001");
                cTermRec.Req_PutRefNo("0001");
                cTermRec.Req_PutAuthorizationType(cCheck);
            }


            DSICLIENTXLib.DSICLientX DsiCli = new DSICLientX();

            // The requests and for their responses
            ccRequest creditCardRequest = new ccRequest();
            ccResponse creditCardResponse = new ccResponse();
            adminRequest adminReq = new adminRequest();
            adminResponse adminResp = new adminResponse();
            GiftCardRequest giftCardRequest = new GiftCardRequest();
            GiftCardResponse giftCardResponse = new GiftCardResponse();

            // -------------------------------------------------------------------------
            // Build an XML Request depending on request type and passing data arguments
            // -------------------------------------------------------------------------

            if (bAdmin)             // two admin requests, batch summary and batch close
                cCheck = 'a';
            else
                cCheck = cTermRec.Req_GetAuthorizationType();

            // pass the expect response type to giftCardResponse
            giftCardResponse.cReqType = cCheck;
            // Every case stores its XML in sXMLRequest and logs it when bDebug is set. The gift
            // cases also set bGift, which later chooses the gift server and the gift response
            // parser.
            switch (cCheck)
            {
                case 'A':       // Adjust Request
                    creditCardRequest.FormatAdjust(cTermRec, regread);
                    sXMLRequest = creditCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    break;

                // A blank authorization type, either zero or a space, is handled as PreAuth.
                case '\0':
                case ' ':
                case 'C':       // PreAuth Request
                    creditCardRequest.FormatPreAuth(cTermRec, regread);
                    sXMLRequest = creditCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    break;

                case 'P':       // VoiceAuth Request
                    creditCardRequest.FormatVoiceAuth(cTermRec, regread);
                    sXMLRequest = creditCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    break;

                case 'R':       // Return Request
                    creditCardRequest.FormatReturn(cTermRec, regread);
                    sXMLRequest = creditCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    break;

                case 'S':       // Sale Request
                    creditCardRequest.FormatSale(cTermRec, regread);
                    sXMLRequest = creditCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    break;

                case 'F':       // PreAuthCapture Request
                    creditCardRequest.FormatCapture(cTermRec, regread);
                    sXMLRequest = creditCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    break;

                case 'V':       // Void Request
                    creditCardRequest.FormatVoid(cTermRec, regread);
                    sXMLRequest = creditCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    break;

                case 'X':       // Query Request
                    creditCardRequest.FormatQuery(cTermRec, regread);
                    sXMLRequest = creditCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    break;

                case 'r':       // Reversal Request
                    creditCardRequest.FormatReversal(cTermRec, regread);
                    sXMLRequest = creditCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    break;

                case 'a':
                    switch (cAdmin)
                    {
                        case 's':   // Admin Summary Request
                            adminReq.FormatBSummary(regread);
                            sXMLRequest = adminReq.sXMLRequest;
                            if (bDebug == true)
                            {
                                log.Append(sXMLRequest);
                            }
                            break;

                        case 'c':   // Admin Close Batch Request
                            adminReq.FormatBSummaryClose(regread, adminResp);
                            sXMLRequest = adminReq.sXMLRequest;
                            if (bDebug == true)
                            {
                                log.Append(sXMLRequest);
                            }
                            break;

                        // Echo builds the same request as summary.
                        case 'e':   // Admin Echo Request
                            adminReq.FormatBSummary(regread);
                            sXMLRequest = adminReq.sXMLRequest;
                            if (bDebug == true)
                            {
                                log.Append(sXMLRequest);
                            }
                            break;

                        default:
                            break;
                    }
                    break;

                case 'I':       // Check/Gift Issue Request
                    giftCardRequest.FormatIssue(cTermRec, regread);
                    sXMLRequest = giftCardRequest.sXMLRequest;
                    if (bDebug == true)
                        log.Append(sXMLRequest);
                    // bGift is what routes this request to the gift server and to
                    // GiftCardResponse.
                    bGift = true;
                    break;

                case 'G':       // Check/Gift Reload Request
                    giftCardRequest.FormatReload(cTermRec, regread);
                    sXMLRequest = giftCardRequest.sXMLRequest;
                    if (bDebug == true)
                        log.Append(sXMLRequest);
                    bGift = true;
                    break;

                case 'O':       // Check/Gift Return Request
                    giftCardRequest.FormatReturn(cTermRec, regread);
                    sXMLRequest = giftCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    bGift = true;
                    break;

                case 'B':       // Check/Gift Balance Inquiry Request
                    giftCardRequest.FormatBalance(cTermRec, regread);
                    sXMLRequest = giftCardRequest.sXMLRequest;
                    if (bDebug == true)
                        log.Append(sXMLRequest);
                    bGift = true;
                    break;

                case 'N':       // Check/Gift NoNSF Sale Request
                    giftCardRequest.FormatNoNSFSale(cTermRec, regread);
                    sXMLRequest = giftCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    bGift = true;
                    break;

                case 'n':       // Void NoNSF Sale Request
                    giftCardRequest.FormatVoidSale(cTermRec, regread);
                    sXMLRequest = giftCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    bGift = true;
                    break;

                case 'i':       // Void Check/Gift Issue Request
                    giftCardRequest.FormatVoidIssue(cTermRec, regread);
                    sXMLRequest = giftCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    bGift = true;
                    break;

                case 'o':       // Void Check/Gift Return Request
                    giftCardRequest.FormatVoidReturn(cTermRec, regread);
                    sXMLRequest = giftCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    bGift = true;
                    break;

                case 'g':       // Void Check/Gift Reload Request
                    giftCardRequest.FormatVoidReload(cTermRec, regread);
                    sXMLRequest = giftCardRequest.sXMLRequest;
                    if (bDebug == true)
                    {
                        log.Append(sXMLRequest);
                    }
                    bGift = true;
                    break;

                default:
                    break;
            }

            // testing use only
            if (bDebug == true && bShow == true)
                MessageBox.Show(sXMLRequest, "Request", MessageBoxButtons.OK);


            // process transaction
            string sXMLServerConnection = regread.GetServerIP();
            if (bGift)
            {
                // Gift requests use the configured server string with these substrings swapped.
                // Replace changes every occurrence.
                sXMLServerConnection = sXMLServerConnection.Replace("x1", "g1");
                sXMLServerConnection = sXMLServerConnection.Replace("b2", "g2");
            }
            // The server configuration must be applied before ProcessTransaction for the request
            // to go to the chosen server.
            DsiCli.ServerIPConfig(sXMLServerConnection, 0);
            string sXMLResponse = DsiCli.ProcessTransaction(sXMLRequest, 0, "", "");


            // testing use only
            if (bDebug == true && bShow == true)
                MessageBox.Show(sXMLResponse, "Response", MessageBoxButtons.OK);

            // log response
            if (bDebug == true) log.Append(sXMLResponse);

            // ================================================================
            // ========= Parsing must be done after receiving info ============
            // ================================================================

            if (bAdmin)
            {
                // Admin runs write no response record. Only 's' and 'c' produce a report, and 'e'
                // is parsed without output.
                adminResp.sXMLResponse = sXMLResponse;

                adminResp.ParseXMLResponse();

                switch (cAdmin)
                {
                    case 's':       // summary
                        adminResp.WriteBatchSummaryReport();
                        break;

                    case 'c':       // close
                        adminResp.WriteBatchCloseReport();
                        break;

                    default:
                        break;
                }
            }       // end bAdmin
            else if (bGift)        // gift flag
            {
                giftCardResponse.sXMLResponse = sXMLResponse;

                giftCardResponse.ParseXMLResponse();
                giftCardResponse.PostResults(cResponseRec);
                // The response record is rebuilt from the parsed reply and replaces the output
                // file.
                Rsp_PutTerminalRecord(cResponseRec.GetTerminalRecord());
            }       // end bGift
            else    // neither bAdmin nor bGift
            {
                creditCardResponse.sXMLResponse = sXMLResponse;

                // Parse and populate the response into creditCardResponse
                creditCardResponse.ParseXMLResponse();
                creditCardResponse.PostResults(cResponseRec);
                Rsp_PutTerminalRecord(cResponseRec.GetTerminalRecord());
            } // end else
        }

        // Read in a record from the POS terminal
        public static byte[] Req_GetTerminalRecord()
        {
            // Returns the request record, or null when the file does not exist. On access denied
            // it waits for a key and returns null too, so Main ends without a response file.
            // Set up some byte arrays
            byte[] bCTermRec = new byte[256];

            if (System.IO.File.Exists(sInputFile))
            {
                // Open the file
                FileStream fs;
                try
                {
                    fs = System.IO.File.Open(sInputFile, System.IO.FileMode.Open);
                }

                catch (UnauthorizedAccessException e)
                {
                    Console.WriteLine("File Exception: {0}", e);
                    Console.ReadKey();
                    return null;
                }
                // Create a reader on this file
                BinaryReader br = new BinaryReader(fs);
                try
                {
                    // Any more data available
                    if (br.PeekChar() != -1)
                    {
                        // A file shorter than 256 bytes gives a shorter array, holding only the
                        // bytes that were read.
                        bCTermRec = br.ReadBytes(256);
                        if (bCTermRec.Length < 1) // can't happen we would hit the eof
                            return null;
                    }
                    // For an empty file PeekChar returns -1, and the all-zero 256-byte buffer is
                    // returned.
                    return bCTermRec;
                }
                catch (EndOfStreamException)
                {
                    return bCTermRec;
                }
                finally
                {
                    br.Close();
                }
            }
            else
                return null;
        }

        // Write out transaction record to the POS terminal
        public static void Rsp_PutTerminalRecord(byte[] rec)
        {
            // FileMode.Create truncates any existing file. rec must hold at least 256 bytes, and
            // only the first 256 are written.
            // Create the file.
            using (BinaryWriter bw = new BinaryWriter(File.Open(sOutputFile, FileMode.Create)))
            {
                try
                {
                    bw.Write(rec, 0, 256);
                }
                catch (IOException e)
                {
                    Console.WriteLine("IO Error: {0}", e);
                }
                finally
                {
                    bw.Close();
                }
            }
        }
    }
}
