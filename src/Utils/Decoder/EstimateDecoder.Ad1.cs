/*
 * Reads the first record of the .ad1 DBF file that sits next to an estimate and copies its
 * insurer, claim, payment, agent, loss, insured, owner and insurer-contact fields onto a dynamic
 * JSON estimate object. The file path is built from a root folder plus the estimate's ciecaid
 * value. Opening is retried on IO errors, so a file still held by another process can be read once
 * it is released. Owner fields are also grouped into a nested owner.data object, and both the
 * estimate and the owner get the active shop id.
 */
using DotNetDBF;
using Newtonsoft.Json.Linq;
using NLog;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace BodyshopPartner.Utils.Decoder
{
    partial class EstimateDecoder
    {
        public static partial class CIECAEstimateImport
        {
            /// <summary>
            /// j must expose a ciecaid token whose Value is a string, and fields are written onto
            /// that same object in place. RootFilePath is concatenated directly, so it must end
            /// with its separator: a root of C:\est\ with ciecaid E100 opens C:\est\E100A.ad1.
            /// </summary>
            public static void ParseAd1File(ref dynamic j, string RootFilePath)
            {
                // A null, empty or whitespace id leaves j untouched, because no file name could be
                // formed from it.
                if (string.IsNullOrWhiteSpace(j.ciecaid.Value)) {
                    return;
                }
                // Logged before any open attempt, so the trace shows the path even when every
                // retry later fails.
                logger.Trace("Parsing AD1 at: {0}{1}", RootFilePath, j.ciecaid.Value);

                // i counts failed opens and allows 11 attempts, each failure followed by a 3
                // second pause. A file that never becomes readable costs about 33 seconds, after
                // which the method returns with j unchanged and no error raised.
                int i = 0;
                while (i < 11)
                {
                    try
                    {
                        // FileShare.ReadWrite lets the open succeed while another process still
                        // has the file open for reading or writing. A missing file raises
                        // FileNotFoundException, which is an IOException, so it is retried just
                        // like a locked one.
                        using (Stream fileStream = File.Open(RootFilePath + j.ciecaid.Value + "A.ad1", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            //open the file
                            DBFReader reader = new DBFReader(fileStream);
                            //pull out only specific fields
                            reader.SetSelectFields("INS_CO_ID", "INS_CO_NM", "INS_ADDR1", "INS_ADDR2", "INS_CITY", "INS_ST", "INS_ZIP", "INS_CTRY", "INS_EA", "POLICY_NO", "DED_AMT", "DED_STATUS", "ASGN_NO", "ASGN_DATE", "ASGN_TYPE", "CLM_NO", "CLM_OFC_ID", "CLM_OFC_NM", "CLM_ADDR1", "CLM_ADDR2", "CLM_CITY", "CLM_ST", "CLM_ZIP", "CLM_CTRY", "CLM_PH1", "CLM_PH1X", "CLM_PH2", "CLM_PH2X", "CLM_FAX", "CLM_FAXX", "CLM_CT_LN", "CLM_CT_FN", "CLM_TITLE", "CLM_CT_PH", "CLM_CT_PHX", "CLM_EA", "PAYEE_NMS", "PAY_TYPE", "PAY_DATE", "PAY_CHKNM", "PAY_AMT", "AGT_CO_ID", "AGT_CO_NM", "AGT_ADDR1", "AGT_ADDR2", "AGT_CITY", "AGT_ST", "AGT_ZIP", "AGT_CTRY", "AGT_PH1", "AGT_PH1X", "AGT_PH2", "AGT_PH2X", "AGT_FAX", "AGT_FAXX", "AGT_CT_LN", "AGT_CT_FN", "AGT_CT_PH", "AGT_CT_PHX", "AGT_EA", "AGT_LIC_NO", "LOSS_DATE", "LOSS_TYPE", "LOSS_DESC", "THEFT_IND", "CAT_NO", "TLOS_IND", "CUST_PR", "INSD_LN", "INSD_FN", "INSD_TITLE", "INSD_CO_NM", "INSD_ADDR1", "INSD_ADDR2", "INSD_CITY", "INSD_ST", "INSD_ZIP", "INSD_CTRY", "INSD_PH1", "INSD_PH1X", "INSD_PH2", "INSD_PH2X", "INSD_FAX", "INSD_FAXX", "INSD_EA", "OWNR_LN", "OWNR_FN", "OWNR_TITLE", "OWNR_CO_NM", "OWNR_ADDR1", "OWNR_ADDR2", "OWNR_CITY", "OWNR_ST", "OWNR_ZIP", "OWNR_CTRY", "OWNR_PH1", "OWNR_PH1X", "OWNR_PH2", "OWNR_PH2X", "OWNR_FAX", "OWNR_FAXX", "OWNR_EA", "INS_PH1", "INS_PH1X", "INS_PH2", "INS_PH2X", "INS_FAX", "INS_FAXX", "INS_CT_LN", "INS_CT_FN", "INS_TITLE", "INS_CT_PH", "INS_CT_PHX", "LOSS_CAT");
                            //grab the values returned from the record parsing
                            object[] val = reader.NextRecord();
                            //create a dynamic object so that we set our own props
                            dynamic owner = new JObject();
                            // Each val index is the position of the name in the SetSelectFields
                            // list above, not the column's place in the file. For example, val[85]
                            // is OWNR_LN, the 86th name, so adding or reordering names shifts
                            // every index after it. Only the first record is read, and any later
                            // records are ignored.
                            j.ins_co_id = val[0];
                            j.ins_co_nm = val[1];
                            j.ins_addr1 = val[2];
                            j.ins_addr2 = val[3];
                            j.ins_city = val[4];
                            j.ins_st = val[5];
                            j.ins_zip = val[6];
                            j.ins_ctry = val[7];
                            j.ins_ea = val[8];
                            j.policy_no = val[9];
                            j.ded_amt = val[10];
                            j.ded_status = val[11];
                            j.asgn_no = val[12];
                            j.asgn_date = val[13];
                            j.asgn_type = val[14];
                            j.clm_no = val[15];
                            j.clm_ofc_id = val[16];
                            j.clm_ofc_nm = val[17];
                            j.clm_addr1 = val[18];
                            j.clm_addr2 = val[19];
                            j.clm_city = val[20];
                            j.clm_st = val[21];
                            j.clm_zip = val[22];
                            j.clm_ctry = val[23];
                            j.clm_ph1 = val[24];
                            j.clm_ph1x = val[25];
                            j.clm_ph2 = val[26];
                            j.clm_ph2x = val[27];
                            j.clm_fax = val[28];
                            j.clm_faxx = val[29];
                            j.clm_ct_ln = val[30];
                            j.clm_ct_fn = val[31];
                            j.clm_title = val[32];
                            j.clm_ct_ph = val[33];
                            j.clm_ct_phx = val[34];
                            j.clm_ea = val[35];
                            j.payee_nms = val[36];
                            j.pay_type = val[37];
                            j.pay_date = val[38];
                            j.pay_chknm = val[39];
                            j.pay_amt = val[40];
                            j.agt_co_id = val[41];
                            j.agt_co_nm = val[42];
                            j.agt_addr1 = val[43];
                            j.agt_addr2 = val[44];
                            j.agt_city = val[45];
                            j.agt_st = val[46];
                            j.agt_zip = val[47];
                            j.agt_ctry = val[48];
                            j.agt_ph1 = val[49];
                            j.agt_ph1x = val[50];
                            j.agt_ph2 = val[51];
                            j.agt_ph2x = val[52];
                            j.agt_fax = val[53];
                            j.agt_faxx = val[54];
                            j.agt_ct_ln = val[55];
                            j.agt_ct_fn = val[56];
                            j.agt_ct_ph = val[57];
                            j.agt_ct_phx = val[58];
                            j.agt_ea = val[59];
                            j.agt_lic_no = val[60];
                            j.loss_date = val[61];
                            j.loss_type = val[62];
                            j.loss_desc = val[63];
                            j.theft_ind = val[64];
                            j.cat_no = val[65];
                            j.tlos_ind = val[66];
                            j.cust_pr = val[67];
                            j.insd_ln = val[68];
                            j.insd_fn = val[69];
                            j.insd_title = val[70];
                            j.insd_co_nm = val[71];
                            j.insd_addr1 = val[72];
                            j.insd_addr2 = val[73];
                            j.insd_city = val[74];
                            j.insd_st = val[75];
                            j.insd_zip = val[76];
                            j.insd_ctry = val[77];
                            j.insd_ph1 = val[78];
                            j.insd_ph1x = val[79];
                            j.insd_ph2 = val[80];
                            j.insd_ph2x = val[81];
                            j.insd_fax = val[82];
                            j.insd_faxx = val[83];
                            j.insd_ea = val[84];
                            j.ownr_ln = val[85];
                            j.ownr_fn = val[86];
                            j.ownr_title = val[87];
                            j.ownr_co_nm = val[88];
                            j.ownr_addr1 = val[89];
                            j.ownr_addr2 = val[90];
                            j.ownr_city = val[91];
                            j.ownr_st = val[92];
                            j.ownr_zip = val[93];
                            j.ownr_ctry = val[94];
                            j.ownr_ph1 = val[95];
                            // In the select list val[97] is OWNR_PH2 and val[101] is OWNR_EA, so
                            // these gaps follow the positions of the owner extension and fax names
                            // that sit between them.
                            j.ownr_ph2 = val[97];
                            j.ownr_ea = val[101];
                            // These insurer phone and contact fields come last in the select list,
                            // which is why they use indices 102 to 112 rather than sitting next to
                            // the other INS_ fields at 0 to 8.
                            j.ins_ph1 = val[102];
                            j.ins_ph1x = val[103];
                            j.ins_ph2 = val[104];
                            j.ins_ph2x = val[105];
                            j.ins_fax = val[106];
                            j.ins_faxx = val[107];
                            j.ins_ct_ln = val[108];
                            j.ins_ct_fn = val[109];
                            j.ins_title = val[110];
                            j.ins_ct_ph = val[111];
                            j.ins_ct_phx = val[112];
                            j.loss_cat = val[113];
                            // shopid comes from application state rather than from the file, so
                            // the result depends on which shop is active when the import runs.
                            j.shopid = AppMetaData.ActiveShopId;
                            // The owner values are written a second time into the separate owner
                            // object so they can be carried as one nested unit under j.owner.data,
                            // next to the flat copies already on j.
                            owner.ownr_ln = val[85];
                            owner.ownr_fn = val[86];
                            owner.ownr_title = val[87];
                            owner.ownr_co_nm = val[88];
                            owner.ownr_addr1 = val[89];
                            owner.ownr_addr2 = val[90];
                            owner.ownr_city = val[91];
                            owner.ownr_st = val[92];
                            owner.ownr_zip = val[93];
                            owner.ownr_ctry = val[94];
                            owner.ownr_ph1 = val[95];
                            owner.ownr_ph2 = val[97];
                            owner.ownr_ea = val[101];
                            owner.shopid = AppMetaData.ActiveShopId;
                            // j.owner must exist as a JObject before data can be assigned through
                            // the dynamic member chain on the next line.
                            j.owner = new JObject();
                            j.owner.data = owner;

                            //close our reader and further reading of file
                            reader.Dispose();
                            // break ends the retry loop after a successful read. The using block
                            // then closes the stream, after the reader was disposed above.
                            break;
                        }
                    }
                    catch (IOException ex)
                    {
                        // Only IOException is caught here. Any other exception escapes to the
                        // caller at once, without a retry.
                        logger.Trace(ex, "Unable to open AD1 file. Retrying. ");
                        i++;
                        // Thread.Sleep blocks the calling thread for the full 3 seconds between
                        // attempts.
                        System.Threading.Thread.Sleep(3000);
                    }
                }
            }
        }
    }
}
