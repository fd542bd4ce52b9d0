/*
 * Reads the estimate's STL table, a DBF file named by j.ciecaid, into j.cieca_stl.data as a JSON
 * array with one object per record, holding a subset of the selected columns. The file is opened
 * for sharing with writers, and an IOException leads to a retry after a three-second wait. There
 * are at most 11 attempts, and if all fail the method returns without setting cieca_stl.
 */
using NLog;
using System.Text;
using System.Threading;

namespace BodyshopPartner.Utils.Decoder
{
    partial class EstimateDecoder
    {
        public static partial class CIECAEstimateImport
        {
            public static void ParseStlFile(ref dynamic j, string RootFilePath)
            {
                // A blank id gives no file name, so j is left unchanged.
                if (string.IsNullOrWhiteSpace(j.ciecaid.Value))
                {
                    return;
                }

                logger.Trace("Parsing STL at: {0}{1}", RootFilePath, j.ciecaid.Value);

                int counter = 0;
                // Counter values 0 to 10 allow 11 attempts, about 30 seconds of waiting in all.
                while (counter < 11)
                {
                    try
                    {
                        // The path is plain concatenation, so RootFilePath must already end with a
                        // separator.
                        using (System.IO.Stream fs = System.IO.File.Open(RootFilePath + j.ciecaid.Value + ".stl", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                        {

                            var r = new DotNetDBF.DBFReader(fs);
                            r.SetSelectFields(
                "TTL_TYPE",
"TTL_TYPECD",
"T_AMT",
"T_HRS",
"T_ADDLBR",
"T_DISCAMT",
"T_MKUPAMT",
"T_GDISCAMT",
"TAX_AMT",
"NT_AMT",
"NT_HRS",
"NT_ADDLBR",
"NT_DISC",
"NT_MKUP",
"NT_GDIS",
"TTL_TYPAMT",
"TTL_HRS",
"TTL_AMT"
                );

                            int records = r.RecordCount;

                            var jarr = new Newtonsoft.Json.Linq.JArray();
                            for (int i = 0; i < records; i++)
                            {
                                object[] values = r.NextRecord();

                                dynamic jel = new Newtonsoft.Json.Linq.JObject();
                                // The indexes follow the select list above; for example, 8 is
                                // TAX_AMT and 17 is TTL_AMT.
                                jel.ttl_type = values[0];
                                jel.ttl_typecd = values[1];
                                jel.t_amt = values[2];

                                jel.t_hrs = values[3];
                                jel.tax_amt = values[8];
                                jel.ttl_hrs = values[16];
                                jel.ttl_amt = values[17];

                                jarr.Add(jel);
                            }

                            // This is set only after every record is read, so a failed attempt
                            // leaves no partial data.
                            j.cieca_stl = new Newtonsoft.Json.Linq.JObject();

                            j.cieca_stl.data = jarr;
                        }

                        break;
                    }
                    catch (System.IO.IOException ex)
                    {
                        // Only IOException is retried; any other exception leaves the method.
                        logger.Trace(ex, "Unable to open STL file. Retrying. ");
                        counter++;
                        Thread.Sleep(3000);
                        continue;
                    }

                }
            }
        }
    }
}
