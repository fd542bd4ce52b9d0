/*
 * Loads material rate and tax values from a dBASE ".pfm" file into the estimate object `j`. The
 * file name comes from `j.ciecaid`, and each record's first field picks which `rate_*` property
 * (and, for three types, which `tax_*` rate) gets set. An IOException on open or read triggers a
 * retry after a 3 second pause, up to 11 attempts. Any other exception propagates to the caller.
 */
using DotNetDBF;
using NLog;
using System.IO;
using System.Text;
using System.Threading;
using Xml = System.Xml.Linq;

namespace BodyshopPartner.Utils.Decoder
{
    partial class EstimateDecoder
    {
        public static partial class CIECAEstimateImport
        {
            public static void ParsePfmFile(ref dynamic j, string RootFilePath)
            {
                // An empty or whitespace id returns at once, leaving `j` unchanged.
                if (string.IsNullOrWhiteSpace(j.ciecaid.Value)) return;
                logger.Trace("Parsing PFM at: {0}{1}", RootFilePath, j.ciecaid.Value);

                // Counts from 0 to 10, so 11 attempts. If every attempt fails, the method returns
                // silently after about 33 seconds with no rates set.
                int attemps_count = 0;
                while (attemps_count < 11)
                {
                    try
                    {
                        // The path is plain concatenation, so `RootFilePath` must end with a
                        // separator. For example, "C:\est\" + "ABC" gives "C:\est\ABC.pfm".
                        // `FileShare.ReadWrite` lets the open succeed while another process still
                        // holds the file for writing.
                        using (Stream s = File.Open(RootFilePath + j.ciecaid.Value + ".pfm", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            DBFReader reader = new DBFReader(s);
                            reader.SetSelectFields(
                            "MATL_TYPE",
                            "CAL_CODE",
                            "CAL_DESC",
                            "CAL_MAXDLR",
                            "CAL_PRIP",
                            "CAL_SECP",
                            "MAT_CALP",
                            "CAL_PRETHR",
                            "CAL_PSTTHR",
                            "CAL_THRAMT",
                            "CAL_LBRMIN",
                            "CAL_LBRRTE",
                            "CAL_OPCODE",
                            "TAX_IND",
                            "MAT_TAXP",
                            "MAT_ADJP",
                            "MAT_TX_TY1", "MAT_TX_IN1",
                            "MAT_TX_TY2", "MAT_TX_IN2",
                            "MAT_TX_TY3", "MAT_TX_IN3",
                            "MAT_TX_TY4", "MAT_TX_IN4",
                            "MAT_TX_TY5", "MAT_TX_IN5");

                            // Each record is fetched with `NextRecord`, in file order. A later
                            // record of the same type overwrites the earlier value.
                            for (int i = 0; i < reader.RecordCount; i++)
                            {
                                object[] objects = reader.NextRecord();
                                switch (objects[0].ToString())
                                {
                                    case "MAPA":
                                        // Position 7 of the record is stored as the raw field
                                        // object, without conversion.
                                        j.rate_mapa = objects[7];
                                        // The percentage is turned into a fraction, so "6.5"
                                        // becomes 0.065. Parsing follows the current culture.
                                        j.tax_paint_mat_rt = (float.Parse(objects[14].ToString()) / 100);
                                        break;
                                    case "MASH":
                                        j.rate_mash = objects[7];
                                        j.tax_shop_mat_rt = (float.Parse(objects[14].ToString()) / 100);
                                        break;
                                    case "MAHW":
                                        j.rate_mahw = objects[7];
                                        j.tax_levies_rt = (float.Parse(objects[14].ToString()) / 100);
                                        break;
                                    case "MA2S":
                                        j.rate_ma2s = objects[7];
                                        break;
                                    case "MA2T":
                                        j.rate_ma2t = objects[7];
                                        break;
                                    case "MA3S":
                                        j.rate_ma3s = objects[7];
                                        break;
                                    case "MACS":
                                        j.rate_macs = objects[7];
                                        break;
                                    case "MABL":
                                        j.rate_mabl = objects[7];
                                        break;
                                    default:
                                        // Unrecognised types are logged with their description
                                        // field and skipped, so the remaining records still load.
                                        logger.Error("Unknown type value present in PFM file. {0}:{1}", objects[0].ToString(), objects[2]);
                                        break;
                                }
                            }
                            reader.Dispose();
                            // Leaves the retry loop after a full read. Without it, a successful
                            // file would be parsed again.
                            break;
                        }
                    }
                    catch (IOException exception)
                    {
                        // Only IOException is retried here.
                        logger.Trace(exception, "Unable to open PFM file. Retrying. ");
                        attemps_count++;
                        Thread.Sleep(3000);
                    }
                }
            }
        }
    }
}
