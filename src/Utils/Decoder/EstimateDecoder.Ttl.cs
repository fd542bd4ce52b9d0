/*
 * Reads the estimate totals file named by the estimate's ciecaid and copies its first record onto
 * the dynamic estimate object `j`. The fourteen selected amount fields go into `j.cieca_ttl.data`,
 * and the first of them also becomes `j.clm_total`. An IOException when opening or reading
 * triggers a 3-second wait and another attempt. After 11 failed attempts the method returns
 * without setting either property.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Text;
using System.Threading;
using DotNetDBF;
using GraphQL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace BodyshopPartner.Utils.Decoder
{
    partial class EstimateDecoder
    {

        public static partial class CIECAEstimateImport
        {
            /// <summary>
            /// RootFilePath is joined directly to ciecaid and ".ttl", so it must end with a path
            /// separator, e.g. "C:\est\" + "A1" gives "C:\est\A1.ttl".
            /// </summary>
            public static void ParseTtlFile(ref dynamic j, string RootFilePath)
            {
                // With an empty or whitespace id the method returns and leaves `j` unchanged.
                if (string.IsNullOrWhiteSpace(j.ciecaid.Value)) return;
                logger.Trace("Parsing Ttl at: {0}{1}", RootFilePath, j.ciecaid.Value);

                // At most 11 attempts with 3-second waits between them, so the method can wait
                // about 30 seconds in total.
                for (var i = 0; i < 11; i++)
                {
                    try
                    {
                        // FileShare.ReadWrite lets the file open while another process still has
                        // it open for writing.
                        using (var fs = File.Open(RootFilePath + j.ciecaid.Value + ".ttl", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            DBFReader dbf = new DBFReader(fs);
                            // The order of these names sets the indexes in the record, so v[0] is
                            // G_TTL_AMT and v[13] is GST_AMT.
                            dbf.SetSelectFields(
                                "G_TTL_AMT",
                                "G_BETT_AMT",
                                "G_RPD_AMT",
                                "G_DED_AMT",
                                "G_CUST_AMT",
                                "G_AA_AMT",
                                "N_TTL_AMT",
                                "PREV_NET",
                                "SUPP_AMT",
                                "N_SUPP_AMT",
                                "G_UPD_AMT",
                                "G_TTL_DISC",
                                "G_TAX",
                                "GST_AMT"
                            );
                            // Only the first record is read.
                            var v = dbf.NextRecord();

                            dynamic pFinancialLines = new JObject();
                            pFinancialLines.g_ttl_amt = v[0];
                            pFinancialLines.g_bett_amt = v[1];
                            pFinancialLines.g_rpd_amt = v[2];
                            pFinancialLines.g_ded_amt = v[3];
                            pFinancialLines.g_cust_amt = v[4];
                            pFinancialLines.g_aa_amt = v[5];
                            pFinancialLines.n_ttl_amt = v[6];
                            pFinancialLines.prev_net = v[7];
                            pFinancialLines.supp_amt = v[8];
                            pFinancialLines.n_supp_amt = v[9];
                            pFinancialLines.g_upd_amt = v[10];
                            pFinancialLines.g_ttl_disc = v[11];
                            pFinancialLines.g_tax = v[12];
                            pFinancialLines.gst_amt = v[13];



                            // The claim total is parsed from G_TTL_AMT through its string form.
                            j.clm_total = Convert.ToDecimal(v[0].ToString());
                            j.cieca_ttl = new JObject();
                            j.cieca_ttl.data = pFinancialLines;
                        }

                    }
                    catch (IOException ex)
                    {
                        logger.Trace(ex, "Unable to open TTL file. Retrying. ");
                        Thread.Sleep(3000);
                        continue;
                    }
                    // This line is reached only after success; any exception other than
                    // IOException leaves the method instead.
                    break;
                }


            }
        }
    }
}
