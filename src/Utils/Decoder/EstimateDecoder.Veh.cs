/*
 * Reads the vehicle record from a CIECA estimate's VEH dBASE file, named from RootFilePath, the
 * estimate's ciecaid and "v.veh", and copies its columns onto the dynamic estimate object j. Only
 * the first record is used. The values go to three places: area_of_damage holds the two impact
 * codes, vehicle.data holds the vehicle columns with nested paint codes and the active shop id,
 * and a few columns are also copied as top-level properties of j. Opening and reading are retried
 * while they throw IOException.
 */
using DotNetDBF;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System.IO;
using System.Threading;

namespace BodyshopPartner.Utils.Decoder
{
    internal partial class EstimateDecoder
    {
        public static partial class CIECAEstimateImport
        {
            public static void ParseVehFile(ref dynamic j, string RootFilePath)
            {
                // Without a ciecaid there is no file name to build, so j is left unchanged.
                if (string.IsNullOrWhiteSpace(j.ciecaid.Value))
                    return;
                logger.Trace("Parsing Veh at: {0}{1}", RootFilePath, j.ciecaid.Value);
                // Allows up to 11 attempts with a 3-second wait after each failure, about 33
                // seconds in all. If every attempt fails, the method returns without throwing and
                // without setting any vehicle fields.
                for (int i = 0; i < 11; i++)
                {
                    try
                    {
                        // FileShare.ReadWrite allows the file to be opened while another process
                        // still has it open for writing. A locked or missing file raises an
                        // IOException, which is retried.
                        using (Stream stream = File.Open(RootFilePath + j.ciecaid.Value + "v.veh", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            JObject vehicle = new JObject();
                            var file = new DBFReader(stream);
                            // Get only the selected fields you want from the Database rows

                            file.SetSelectFields(
                                "IMPACT_1", "IMPACT_2", "DB_V_CODE", "PLATE_NO", "PLATE_ST", "V_VIN", "V_COND", "V_PROD_DT",
                                "V_MODEL_YR", "V_MAKECODE", "V_MAKEDESC", "V_MODEL", "V_TYPE", "V_BSTYLE",
                                "V_TRIMCODE", "TRIM_COLOR", "V_MLDGCODE", "V_ENGINE", "V_COLOR", "V_TONE",
                                "V_STAGE", "PAINT_CD1", "PAINT_CD2", "PAINT_CD3"
                            );

                            object[] fieldValues = file.NextRecord();
                            var areaOfDamage = new JObject();
                            // The null-conditional ToString keeps an empty column as a null JSON
                            // value and does not throw.
                            areaOfDamage["impact1"] = fieldValues[0]?.ToString();
                            areaOfDamage["impact2"] = fieldValues[1]?.ToString();
                            j.area_of_damage = areaOfDamage;

                            vehicle["db_v_code"] = fieldValues[2]?.ToString();
                            vehicle["plate_no"] = fieldValues[3]?.ToString();
                            vehicle["plate_st"] = fieldValues[4]?.ToString();
                            vehicle["v_vin"] = fieldValues[5]?.ToString();
                            vehicle["v_cond"] = fieldValues[6]?.ToString();
                            vehicle["v_prod_dt"] = fieldValues[7]?.ToString();
                            vehicle["v_model_yr"] = fieldValues[8]?.ToString();
                            vehicle["v_makecode"] = fieldValues[9]?.ToString();
                            // The JSON keys do not always match the column names: V_MAKEDESC is
                            // stored as v_make_desc and V_MODEL as v_model_desc.
                            vehicle["v_make_desc"] = fieldValues[10]?.ToString();
                            vehicle["v_model_desc"] = fieldValues[11]?.ToString();
                            vehicle["v_type"] = fieldValues[12]?.ToString();
                            vehicle["v_bstyle"] = fieldValues[13]?.ToString();
                            vehicle["v_trimcode"] = fieldValues[14]?.ToString();
                            vehicle["trim_color"] = fieldValues[15]?.ToString();
                            vehicle["v_mldgcode"] = fieldValues[16]?.ToString();
                            vehicle["v_engine"] = fieldValues[17]?.ToString();
                            vehicle["v_color"] = fieldValues[18]?.ToString();
                            vehicle["v_tone"] = fieldValues[19]?.ToString();
                            vehicle["v_stage"] = fieldValues[20]?.ToString();

                            var paintTypes = new JObject();
                            paintTypes["paint_cd1"] = fieldValues[21]?.ToString();
                            paintTypes["paint_cd2"] = fieldValues[22]?.ToString();
                            paintTypes["paint_cd3"] = fieldValues[23]?.ToString();

                            vehicle["v_paint_codes"] = paintTypes;
                            // Any vehicle object already on j is replaced, not merged.
                            j.vehicle = new JObject();
                            j.vehicle.data = vehicle;
                            // These top-level properties repeat values that are already in
                            // vehicle.data, using the same field indexes.
                            j.plate_no = fieldValues[3]?.ToString();
                            j.plate_st = fieldValues[4]?.ToString();
                            j.v_vin = fieldValues[5]?.ToString();
                            j.v_model_yr = fieldValues[8]?.ToString();
                            j.v_make_desc = fieldValues[10]?.ToString();
                            j.v_model_desc = fieldValues[11]?.ToString();
                            j.v_color = fieldValues[18]?.ToString();

                            vehicle["shopid"] = AppMetaData.ActiveShopId;
                        }
                    }
                    catch (IOException ex)
                    {
                        logger.Trace(ex, "Unable to open VEH file. Retrying. ");
                        Thread.Sleep(3000);
                        continue;
                    }

                    // This line is reached only after a successful read, and it ends the retry
                    // loop. Exceptions other than IOException are not caught and propagate to the
                    // caller.
                    break;
                }

            }
        }
    }
}
