/*
 * Reads the first record of a DBF-format .pfh file named after the estimate's ciecaid and copies
 * its tax rates and adjustment values onto the dynamic estimate object j. Percentage fields are
 * divided by 100, while amount and discount fields are stored as read. Opening the file is retried
 * when it throws an IOException. The caller must set j.ciecaid first, and RootFilePath is joined
 * directly to the id, so it needs its own trailing separator.
 */
using System.IO;
using System.Text;
using DotNetDBF;
using Newtonsoft.Json;

namespace BodyshopPartner.Utils.Decoder
{
    partial class EstimateDecoder
    {

        public static partial class CIECAEstimateImport
        {
            public static void ParsePfhFile(ref dynamic j, string RootFilePath)
            {
                // With no usable id there is no file name to build, so j is left untouched.
                if (string.IsNullOrWhiteSpace(j.ciecaid.Value)) return;

                logger.Trace("Parsing PFH at: {0}{1}", RootFilePath, j.ciecaid.Value);

                // Up to 11 attempts with a 3-second wait after each IOException, about 33 seconds
                // in all; if every attempt fails the method returns with no fields set.
                for (var i = 0; i < 11; i++)
                    try
                    {
                        // FileShare.ReadWrite lets the file be opened while another process still
                        // has it open for writing.
                        using (Stream source = File.Open(RootFilePath + j.ciecaid.Value + ".pfh", FileMode.Open, FileAccess.Read,
                                   FileShare.ReadWrite))
                        {
                            var reader = new DBFReader(source);
                            // The record indexes used below follow this field order, so adding or
                            // reordering a name shifts every index.
                            reader.SetSelectFields("ID_PRO_NAM", "TAX_PRETHR", "TAX_THRAMT", "TAX_PSTTHR", "TAX_TOW_IN",
                                                   "TAX_TOW_RT", "TAX_STR_IN", "TAX_STR_RT", "TAX_SUB_IN", "TAX_SUB_RT",
                                                   "TAX_BTR_IN", "TAX_LBR_RT", "TAX_GST_RT", "TAX_GST_IN", "ADJ_G_DISC",
                                                   "ADJ_TOWDIS", "ADJ_STRDIS", "ADJ_BTR_IN", "TAX_PREDIS");
                            // Only the first record is read; parse or cast errors are not
                            // IOExceptions, so they escape the retry loop.
                            var record = reader.NextRecord();

                            //"ID_PRO_NAM" = ?, 0
                            //"TAX_PRETHR" = ?, 1
                            j.tax_prethr = float.Parse(record[1].ToString()) / 100; // %
                                                                                    //"TAX_THRAMT" = ?, 2
                            j.tax_thramt = record[2]; // $
                                                      //"TAX_PSTTHR" = ?, 3
                            j.tax_pstthr = float.Parse(record[3].ToString()) / 100; // %
                                                                                    //"TAX_TOW_IN" = ?, 4
                                                                                    //"TAX_TOW_RT" = ?, 5
                            j.tax_tow_rt = (bool)record[4] ? float.Parse(record[5].ToString()) / 100 : 0; //Check if the value exists
                                                                                                    //"TAX_STR_IN" = ?, 6
                                                                                                    //"TAX_STR_RT" = ?, 7
                            j.tax_str_rt = (bool)record[6] ? float.Parse(record[7].ToString()) / 100 : 0; //Check if the value exists                                                                          
                                                                                                    //"TAX_SUB_IN" = ?, 8
                                                                                                    //"TAX_SUB_RT" = ?, 9
                            j.tax_sub_rt = (bool)record[8] ? float.Parse(record[9].ToString()) / 100 : 0; //Check if the value exists
                                                                                                    //"TAX_BTR_IN" = ?, 10
                                                                                                    //"TAX_LBR_RT" = ?, 11
                            j.tax_lbr_rt = float.Parse(record[11].ToString()) / 100; // %
                                                                                     //"TAX_GST_RT" = ?, 12
                            j.federal_tax_rate = float.Parse(record[12].ToString()) / 100; // %
                                                                                           //"TAX_GST_IN" = ?, 13
                                                                                           //"ADJ_G_DISC" = ?, 14
                            j.adj_g_disc = record[14];
                            //"ADJ_TOWDIS" = ?, 15
                            j.adj_towdis = record[15];
                            //"ADJ_STRDIS" = ?, 16
                            j.adj_strdis = record[16];
                            //"ADJ_BTR_IN" = ?, 17
                            //"TAX_PREDIS" = ?, 18
                            j.tax_predis = record[18];
                            reader.Dispose();

                            // Leaves the retry loop after a successful read.
                            break;
                        }
                    }
                    catch (IOException ex)
                    {
                        logger.Trace(ex, "Unable to open PFH file. Retrying. ");
                        // Pauses before the next attempt to give the process holding the file time
                        // to release it.
                        System.Threading.Thread.Sleep(3000);
                    }
            }
        }
    }
}
