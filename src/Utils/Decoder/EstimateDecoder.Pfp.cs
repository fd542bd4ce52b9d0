/*
 * Reads the parts-tax DBF file for an estimate and attaches a table of tax rate, markup and
 * discount settings, keyed by part type, to the dynamic estimate object. The file path is
 * RootFilePath followed by the ciecaid value and ".pfp". Opening is retried after an IOException,
 * and the loop stops after the first successful read.
 */
using DotNetDBF;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using NLog;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.IO;
using System.Threading;
using System.Runtime;
using Microsoft.CSharp.RuntimeBinder;

namespace BodyshopPartner.Utils.Decoder
{
    partial class EstimateDecoder
    {
        public static partial class CIECAEstimateImport
        {
            private static Logger logger = LogManager.GetCurrentClassLogger();
            public static void ParsePfpFile(ref dynamic j, string RootFilePath)
            {
                // Without an id there is no file name to build, so j is left unchanged.
                if (string.IsNullOrWhiteSpace(j.ciecaid.Value))
                {
                    return;
                }

                logger.Trace("Parsing PFP at: {0}{1}", RootFilePath, j.ciecaid.Value);


                // Patch in parts taxes.
                for (int i = 0; i < 11; i++)
                {
                    // Only IOException is caught, and each failure waits 3 seconds. If all 11
                    // attempts fail, about 33 seconds pass and j gets no parts_tax_rates.
                    try
                    {
                        // FileShare.ReadWrite lets the file open even while another process has it
                        // open for writing.
                        using (var lFile = File.Open(RootFilePath + j.ciecaid.Value + ".pfp", FileMode.Open,
                            FileAccess.Read, FileShare.ReadWrite))
                        {
                            DBFReader dr = new DBFReader(lFile);
                            // The order of these names sets the indexes read below: values[0] is
                            // PRT_TYPE, values[1] is PRT_TAX_IN, values[2] is PRT_TAX_RT, and so
                            // on.
                            dr.SetSelectFields("PRT_TYPE", "PRT_TAX_IN", "PRT_TAX_RT", "PRT_MKUPP", "PRT_MKTYP", "PRT_DISCP", "PRT_TX_TY1", "PRT_TX_IN1", "PRT_TX_TY2", "PRT_TX_IN2", "PRT_TX_TY3", "PRT_TX_IN3", "PRT_TX_TY4", "PRT_TX_IN4", "PRT_TX_TY5", "PRT_TX_IN5");

                            JObject lPartsTaxRates = new JObject();

                            for (int lCurRecord = 0; lCurRecord < dr.RecordCount; lCurRecord++)
                            {
                                object[] values = dr.NextRecord();

                                dynamic lPartInfo = new JObject();

                                lPartInfo.prt_type = values[0];
                                lPartInfo.prt_tax_in = values[1];

                                // The percentage becomes a fraction only when the tax-in flag is
                                // true. For example, 8.25 is stored as 0.0825, and a false flag
                                // gives 0.
                                lPartInfo.prt_tax_rt = (bool)values[1] ?
                                    float.Parse(values[2].ToString()) / 100 : 0f;


                                lPartInfo.prt_mkupp = values[3];
                                lPartInfo.prt_mktyp = values[4];

                                lPartInfo.prt_discp = values[5];


                                // A later record with the same part type replaces an earlier one.
                                lPartsTaxRates[values[0]] = lPartInfo;
                            }

                            j.parts_tax_rates = lPartsTaxRates;

                            dr.Dispose();
                            break;
                        }
                    }
                    catch (IOException ex)
                    {
                        logger.Trace(ex, "Unable to open PFP file. Retrying. ");
                        Thread.Sleep(3 * 1000);
                    }
                }
            }
        }
    }
}
