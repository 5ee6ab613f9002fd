using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Mercury
{
    /// <summary>
    /// Appends timestamped lines to a fixed log file and echoes them to the console.
    /// </summary>
    class HLog
    {
        public HLog()
        {
            return;
        }

        // Appends a string to the file with the current date and time
        public void Append(string s)
        {
            // Masking happens before both the file write and the console write.
            s = MaskAccountData(s);
            // The directory must already exist. AppendText creates only the file.
            using (StreamWriter w = File.AppendText("C:\\POS\\MPS.log"))
            {
                string date = DateTime.Now.ToShortDateString();
                string time = DateTime.Now.ToShortTimeString();
                w.WriteLine("{0} {1} : {2}", date, time, s);
                Console.WriteLine("{0} {1} : {2}", date, time, s);
            }
        }

        // Masks account numbers (all but the last four digits) and track data
        private static string MaskAccountData(string s)
        {
            if (s == null)
                return s;
            return Regex.Replace(s, "<(AcctNo|Track2)>([^<]*)</\\1>", m =>
            {
                string name = m.Groups[1].Value;
                string v = m.Groups[2].Value;
                // For AcctNo "1234567890" the output is "XXXXXX7890". Track2, and any AcctNo of
                // four or fewer characters, is masked in full.
                int keep = (name == "AcctNo" && v.Length > 4) ? 4 : 0;
                return "<" + name + ">" + new string('X', v.Length - keep) + v.Substring(v.Length - keep) + "</" + name + ">";
            });
        }
    }
}
