using System.IO;
using Microsoft.Win32;
using NLog;
using BodyshopPartner.Models;
using BodyshopPartner.Views;

namespace BodyshopPartner.Utils.Decoder
{
    partial class EstimateDecoder
    {
        public static partial class CIECAEstimateImport
        {
            /// <summary>
            /// Copies the estimator company and contact fields from the first record of
            /// &lt;ciecaid&gt;B.ad2 onto j. Nothing happens when ciecaid is blank.
            /// </summary>
            public static void ParseAd2File(ref dynamic j, string RootFilePath)
            {
                if (!string.IsNullOrWhiteSpace(j.ciecaid.Value))
                {
                    logger.Trace("Parsing AD2 at: {0}{1}", RootFilePath, j.ciecaid.Value);
                    // Up to 11 opens, 3 seconds apart, while another process may hold the file. If
                    // all fail, j simply lacks these fields and no error is raised.
                    for (var i = 0; i < 11; i++)
                    {
                        try
                        {
                            // FileShare.ReadWrite lets the open succeed while another process
                            // still has the file open for writing.
                            using (Stream f = File.Open(RootFilePath + j.ciecaid.Value + @"B.ad2",
                                FileMode.Open,
                                FileAccess.Read,
                                FileShare.ReadWrite))
                            {
                                var dbfTable = new DotNetDBF.DBFReader(f);
                                // Record indices follow the order of this list, so inserting or
                                // reordering a name shifts every index used below.
                                dbfTable.SetSelectFields(
                                    "CLMT_LN", "CLMT_FN", "CLMT_TITLE", "CLMT_CO_NM", "CLMT_ADDR1", "CLMT_ADDR2",
                                    "CLMT_CITY", "CLMT_ST", "CLMT_ZIP", "CLMT_CTRY", "CLMT_PH1", "CLMT_PH1X",
                                    "CLMT_PH2", "CLMT_PH2X", "CLMT_FAX", "CLMT_FAXX", "CLMT_EA",
                                    "EST_CO_ID", "EST_CO_NM", "EST_ADDR1", "EST_ADDR2", "EST_CITY", "EST_ST",
                                    "EST_ZIP", "EST_CTRY", "EST_PH1", "EST_PH1X", "EST_PH2", "EST_PH2X", "EST_FAX",
                                    "EST_FAXX", "EST_CT_LN", "EST_CT_FN", "EST_EA", "EST_LIC_NO", "EST_FILENO",
                                    "INSP_CT_LN", "INSP_CT_FN", "INSP_ADDR1", "INSP_ADDR2", "INSP_CITY", "INSP_ST",
                                    "INSP_ZIP", "INSP_CTRY", "INSP_PH1", "INSP_PH1X", "INSP_PH2", "INSP_PH2X",
                                    "INSP_FAX", "INSP_FAXX", "INSP_EA", "INSP_CODE", "INSP_DESC", "INSP_DATE",
                                    "INSP_TIME",
                                    "RF_CO_ID", "RF_CO_NM", "RF_ADDR1", "RF_ADDR2", "RF_CITY", "RF_ST", "RF_ZIP",
                                    "RF_CTRY", "RF_PH1", "RF_PH1X", "RF_PH2", "RF_PH2X", "RF_FAX", "RF_FAXX", "RF_CT_LN",
                                    "RF_CT_FN", "RF_EA", "RF_TAX_ID", "RF_LIC_NO", "RF_BAR_NO", "RO_IN_DATE",
                                    "RO_IN_TIME",
                                    "TAR_DATE", "TAR_TIME", "RO_CMPDATE", "RO_CMPTIME", "DATE_OUT", "TIME_OUT",
                                    "RF_ESTIMTR",
                                    "MKTG_TYPE", "MKTG_SRC",
                                    "LOC_NM", "LOC_ADDR1", "LOC_ADDR2", "LOC_CITY", "LOC_ST", "LOC_ZIP", "LOC_CTRY",
                                    "LOC_PH1", "LOC_PH1X", "LOC_PH2", "LOC_PH2X", "LOC_FAX", "LOC_FAXX", "LOC_CT_LN",
                                    "LOC_CT_FN", "LOC_TITLE", "LOC_PH", "LOC_PHX", "LOC_EA"
                                );
                                // Only the first record is read; the file is treated as a single
                                // row.
                                var record = dbfTable.NextRecord();
                                // Indices 18 to 33 are the EST_* entries above: for example 18 is
                                // EST_CO_NM, 25 is EST_PH1 and 31 is EST_CT_LN.
                                j.est_co_nm = record[18];
                                j.est_addr1 = record[19];
                                j.est_addr2 = record[20];
                                j.est_city = record[21];
                                j.est_st = record[22];
                                j.est_zip = record[23];
                                j.est_ctry = record[24];
                                j.est_ph1 = record[25];
                                j.est_ct_ln = record[31];
                                j.est_ct_fn = record[32];
                                j.est_ea = record[33];

                                dbfTable.Dispose();
                                // The loop ends only after a successful read. Only IOException is
                                // retried; any other exception goes to the caller.
                                break;
                            }
                        }
                        catch (IOException ex)
                        {
                            logger.Trace(ex, "Unable to open AD2 file. Retrying. ");
                            System.Threading.Thread.Sleep(3000);
                        }
                    }
                }
            }
        }
    }
}
