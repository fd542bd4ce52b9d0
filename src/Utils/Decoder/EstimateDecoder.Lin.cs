using DotNetDBF;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace BodyshopPartner.Utils.Decoder
{
    partial class EstimateDecoder
    {
        public static partial class CIECAEstimateImport
        {
            /// <summary>
            /// Reads every row of &lt;ciecaid&gt;.lin into j.joblines.data, one JObject per
            /// estimate line.
            /// </summary>
            public static void ParseLinFile(ref dynamic j, string RootFilePath)
            {
                if (string.IsNullOrWhiteSpace(j.ciecaid.Value)) return;

                logger.Trace("Parsing LIN at: {0}{1}", RootFilePath, j.ciecaid.Value);
                int nTries = 0;

                // Up to 11 opens, 3 seconds apart. If every attempt fails, j.joblines is never
                // set.
                while (nTries < 11)
                {
                    try
                    {
                        using (Stream f = File.Open(RootFilePath + j.ciecaid.Value + ".lin", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            var reader = new DBFReader(f);
                            // Record indices follow this list. TRAN_CODE (3), WHO_PAYS (6) and
                            // PART_DESCJ (9) are selected but not copied, which is why those
                            // indices are skipped below.
                            reader.SetSelectFields("LINE_NO", "LINE_IND", "LINE_REF", "TRAN_CODE", "DB_REF", "UNQ_SEQ", "WHO_PAYS", "LINE_DESC", "PART_TYPE",
                                 "PART_DESCJ", "GLASS_FLAG", "OEM_PARTNO", "PRICE_INC", "ALT_PART_I", "TAX_PART", "DB_PRICE",
                                 "ACT_PRICE", "PRICE_J", "CERT_PART", "PART_QTY", "ALT_CO_ID", "ALT_PARTNO", "ALT_OVERRD", "ALT_PARTM",
                                 "PRT_DSMK_P", "PRT_DSMK_M", "MOD_LBR_TY", "DB_HRS", "MOD_LB_HRS", "LBR_INC", "LBR_OP", "LBR_HRS_J", "LBR_TYP_J", "LBR_OP_J",
                                 "PAINT_STG", "PAINT_TONE", "LBR_TAX", "LBR_AMT", "MISC_AMT", "MISC_SUBLT", "MISC_TAX", "BETT_TYPE", "BETT_PCTG", "BETT_AMT", "BETT_TAX");

                            JArray oJobLines = new JArray();
                            // NextRecord is called exactly once per row, so the loop count must
                            // match RecordCount.
                            for (var i = 0; i < reader.RecordCount; i++)
                            {
                                object[] record = reader.NextRecord();
                                dynamic oJobLine = new JObject();

                                oJobLine.line_no = record[0];
                                oJobLine.line_ind = record[1];
                                oJobLine.line_ref = record[2];
                                oJobLine.db_ref = record[4];
                                oJobLine.unq_seq = record[5];
                                oJobLine.line_desc = record[7];
                                oJobLine.part_type = record[8];
                                oJobLine.glass_flag = record[10];
                                oJobLine.oem_partno = record[11];
                                oJobLine.price_inc = record[12];
                                oJobLine.alt_part_i = record[13];
                                oJobLine.tax_part = record[14];
                                oJobLine.db_price = record[15];
                                oJobLine.act_price = record[16];
                                oJobLine.price_j = record[17];
                                oJobLine.cert_part = record[18];
                                oJobLine.part_qty = record[19];
                                oJobLine.alt_co_id = record[20];
                                oJobLine.alt_partno = record[21];
                                oJobLine.alt_overrd = record[22];
                                oJobLine.alt_partm = record[23];
                                oJobLine.prt_dsmk_p = record[24];
                                oJobLine.prt_dsmk_m = record[25];
                                oJobLine.mod_lbr_ty = record[26];
                                oJobLine.db_hrs = record[27];
                                oJobLine.mod_lb_hrs = record[28];
                                oJobLine.lbr_inc = record[29];
                                oJobLine.lbr_op = record[30];
                                oJobLine.lbr_hrs_j = record[31];
                                oJobLine.lbr_typ_j = record[32];
                                oJobLine.lbr_op_j = record[33];
                                oJobLine.paint_stg = record[34];
                                oJobLine.paint_tone = record[35];
                                oJobLine.lbr_tax = record[36];
                                oJobLine.lbr_amt = record[37];
                                oJobLine.misc_amt = record[38];
                                oJobLine.misc_sublt = record[39];
                                oJobLine.misc_tax = record[40];
                                oJobLine.bett_type = record[41];
                                oJobLine.bett_pctg = record[42];
                                oJobLine.bett_amt = record[43];
                                oJobLine.bett_tax = record[44];

                                // Only lines with no OEM part number get an operation description,
                                // looked up by LBR_OP in the op-code table the queue loads before
                                // decoding. A missing code only logs a warning, and the line is
                                // kept without op_code_desc.
                                if (string.IsNullOrEmpty(oJobLine.oem_partno.Value))
                                {
                                    try
                                    {
                                        oJobLine.op_code_desc = AppMetaData.CiecaOpCodes[oJobLine.lbr_op.Value]["desc"].Value;
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Warn(ex, "Couldnt find OpCodeDesc from {0} ", oJobLine.lbr_op.Value);
                                    }
                                }

                                oJobLines.Add(oJobLine);
                            }
                            // j.joblines is assigned only after every row has been read, so a read
                            // failure leaves no partial list on j.
                            j.joblines = new JObject();
                            j.joblines.data = oJobLines;
                            reader.Dispose();
                            break;
                        }
                    }
                    catch (IOException exc)
                    {
                        logger.Trace(exc, "Unable to open LIN file. Retrying. ");
                        // The counter only advances on IOException; any other exception leaves the
                        // method.
                        nTries++;
                        System.Threading.Thread.Sleep(3000);
                    }
                }

            }
        }


    }



}
