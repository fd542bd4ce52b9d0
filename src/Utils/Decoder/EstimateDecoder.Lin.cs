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
            public static void ParseLinFile(ref dynamic j, string RootFilePath)
            {
                if (string.IsNullOrWhiteSpace(j.ciecaid.Value)) return;

                logger.Trace("Parsing LIN at: {0}{1}", RootFilePath, j.ciecaid.Value);
                int nTries = 0;

                while (nTries < 11)
                {
                    try
                    {
                        using (Stream f = File.Open(RootFilePath + j.ciecaid.Value + ".lin", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            var reader = new DBFReader(f);
                            reader.SetSelectFields("LINE_NO", "LINE_IND", "LINE_REF", "TRAN_CODE", "DB_REF", "UNQ_SEQ", "WHO_PAYS", "LINE_DESC", "PART_TYPE",
                                 "PART_DESCJ", "GLASS_FLAG", "OEM_PARTNO", "PRICE_INC", "ALT_PART_I", "TAX_PART", "DB_PRICE",
                                 "ACT_PRICE", "PRICE_J", "CERT_PART", "PART_QTY", "ALT_CO_ID", "ALT_PARTNO", "ALT_OVERRD", "ALT_PARTM",
                                 "PRT_DSMK_P", "PRT_DSMK_M", "MOD_LBR_TY", "DB_HRS", "MOD_LB_HRS", "LBR_INC", "LBR_OP", "LBR_HRS_J", "LBR_TYP_J", "LBR_OP_J",
                                 "PAINT_STG", "PAINT_TONE", "LBR_TAX", "LBR_AMT", "MISC_AMT", "MISC_SUBLT", "MISC_TAX", "BETT_TYPE", "BETT_PCTG", "BETT_AMT", "BETT_TAX");

                            JArray oJobLines = new JArray();
                            for (var i = 0; i < reader.RecordCount; i++)
                            {
                                object[] reserved = reader.NextRecord();
                                dynamic oJobLine = new JObject();

                                oJobLine.line_no = reserved[0];
                                oJobLine.line_ind = reserved[1];
                                oJobLine.line_ref = reserved[2];
                                oJobLine.db_ref = reserved[4];
                                oJobLine.unq_seq = reserved[5];
                                oJobLine.line_desc = reserved[7];
                                oJobLine.part_type = reserved[8];
                                oJobLine.glass_flag = reserved[10];
                                oJobLine.oem_partno = reserved[11];
                                oJobLine.price_inc = reserved[12];
                                oJobLine.alt_part_i = reserved[13];
                                oJobLine.tax_part = reserved[14];
                                oJobLine.db_price = reserved[15];
                                oJobLine.act_price = reserved[16];
                                oJobLine.price_j = reserved[17];
                                oJobLine.cert_part = reserved[18];
                                oJobLine.part_qty = reserved[19];
                                oJobLine.alt_co_id = reserved[20];
                                oJobLine.alt_partno = reserved[21];
                                oJobLine.alt_overrd = reserved[22];
                                oJobLine.alt_partm = reserved[23];
                                oJobLine.prt_dsmk_p = reserved[24];
                                oJobLine.prt_dsmk_m = reserved[25];
                                oJobLine.mod_lbr_ty = reserved[26];
                                oJobLine.db_hrs = reserved[27];
                                oJobLine.mod_lb_hrs = reserved[28];
                                oJobLine.lbr_inc = reserved[29];
                                oJobLine.lbr_op = reserved[30];
                                oJobLine.lbr_hrs_j = reserved[31];
                                oJobLine.lbr_typ_j = reserved[32];
                                oJobLine.lbr_op_j = reserved[33];
                                oJobLine.paint_stg = reserved[34];
                                oJobLine.paint_tone = reserved[35];
                                oJobLine.lbr_tax = reserved[36];
                                oJobLine.lbr_amt = reserved[37];
                                oJobLine.misc_amt = reserved[38];
                                oJobLine.misc_sublt = reserved[39];
                                oJobLine.misc_tax = reserved[40];
                                oJobLine.bett_type = reserved[41];
                                oJobLine.bett_pctg = reserved[42];
                                oJobLine.bett_amt = reserved[43];
                                oJobLine.bett_tax = reserved[44];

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
                            j.joblines = new JObject();
                            j.joblines.data = oJobLines;
                            reader.Dispose();
                            break;
                        }
                    }
                    catch (IOException exc)
                    {
                        logger.Trace(exc, "Unable to open LIN file. Retrying. ");
                        nTries++;
                        System.Threading.Thread.Sleep(3000);
                    }
                }

            }
        }


    }



}
