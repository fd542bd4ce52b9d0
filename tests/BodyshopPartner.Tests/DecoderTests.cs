/*
 * Builds a small fileset of dBASE tables sharing the base name EST1 with NetTopologySuite's
 * DbfWriter, plus an empty EST1.env, and checks what CIECAEstimateImport.DecodeEstimate returns
 * for it. The constructor writes every table and sets AppMetaData.CiecaOpCodes before each test,
 * and Dispose deletes the files afterwards; the decoded job is read through dynamic and cast in
 * each assertion.
 */
using BodyshopPartner;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using Xunit;
using static BodyshopPartner.Utils.Decoder.EstimateDecoder;

namespace BodyshopPartner.Tests
{
    public class DecoderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder with a
        /// random 32-hex-digit name.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private string EnvPath => Path.Combine(folder, "EST1.env");

        public DecoderTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(EnvPath, "");
            // The suffix follows EST1 directly, so "A.ad1" gives EST1A.ad1 and ".pfh" gives
            // EST1.pfh.
            Write("A.ad1", new[] { "INS_CO_NM", "CLM_NO", "OWNR_LN", "OWNR_FN", "OWNR_PH1" }, new object[] { "Acme Insurance", "CLM-1001", "Smith", "Jane", "555-0100" });
            Write("B.ad2", new[] { "EST_CO_NM", "EST_CT_FN" }, new object[] { "Sample Collision", "Sam" });
            Write("v.veh", new[] { "IMPACT_1", "V_VIN", "V_MODEL_YR", "V_MAKEDESC", "V_MODEL", "PAINT_CD1" }, new object[] { "12", "1HGCM82633A004352", "2018", "Honda", "Accord", "NH731P" });
            // Rates are written as percentages and expected back as fractions, e.g. TAX_TOW_RT 5.0
            // as tax_tow_rt 0.05; with no TAX_STR_RT column and TAX_STR_IN false, tax_str_rt is
            // expected to be 0.
            Write(".pfh", new[] { "TAX_PRETHR", "TAX_PSTTHR", "TAX_TOW_IN", "TAX_TOW_RT", "TAX_STR_IN", "TAX_SUB_IN", "TAX_LBR_RT", "TAX_GST_RT" }, new object[] { 7.0, 0.0, true, 5.0, false, false, 7.0, 5.0 });
            // The LA1 and LA3 rows are filed under different names for each source system, which
            // the second test checks.
            Write(".pfl", new[] { "LBR_TYPE", "LBR_RATE" }, new object[] { "LAB", 52.0 }, new object[] { "LA1", 61.0 }, new object[] { "LA3", 73.0 });
            Write(".pfm", new[] { "MATL_TYPE", "CAL_PRETHR", "MAT_TAXP" }, new object[] { "MAPA", 38.0, 7.0 }, new object[] { "MASH", 4.0, 5.0 });
            Write(".stl", new[] { "TTL_TYPE", "TTL_TYPECD", "T_AMT" }, new object[] { "LABOR", "LAB", 260.0 });
            Write(".ttl", new[] { "G_TTL_AMT", "N_TTL_AMT" }, new object[] { 1234.56, 1000.0 });
            Write(".lin", new[] { "LINE_NO", "LINE_DESC", "OEM_PARTNO", "LBR_OP" }, new object[] { 1.0, "Bumper cover", "", "OP11" }, new object[] { 2.0, "Headlamp", "33100-TVA", "OP11" });
            Write(".pfp", new[] { "PRT_TYPE", "PRT_TAX_IN", "PRT_TAX_RT" }, new object[] { "PAN", true, 7.0 });
            AppMetaData.CiecaOpCodes = JObject.Parse(@"{""OP11"": {""desc"": ""REMOVE / REPLACE""}}");
        }

        private void Write(string suffix, string[] names, params object[][] rows)
        {
            // Each column's dBASE type comes from its value in the first row, so every later row
            // must hold the same .NET type in that column.
            var fields = names.Select((name, i) => DbfField.Create(name, rows[0][i].GetType())).ToList();
            // The path joins the folder and EST1 with a backslash; where that is not a path
            // separator, the file lands beside the folder under a name that starts with the
            // folder's, and Dispose removes that file as well.
            using (var stream = File.Create(folder + "\\EST1" + suffix))
            using (var writer = new DbfWriter(stream, fields))
            {
                foreach (var row in rows)
                {
                    writer.Write(names.Select((name, i) => new { name, value = row[i] }).ToDictionary(f => f.name, f => f.value));
                }
            }
        }

        [Fact]
        public void DecodeEstimateReadsEveryTable()
        {
            dynamic job = CIECAEstimateImport.DecodeEstimate(EnvPath, SourceSystem.Mitchell);

            // The ciecaid is expected to be the base name of the .env file.
            Assert.Equal("EST1", (string)job.ciecaid);
            Assert.Equal("Acme Insurance", (string)job.ins_co_nm);
            Assert.Equal("Jane", (string)job.owner.data.ownr_fn);
            Assert.Equal("Sample Collision", (string)job.est_co_nm);
            Assert.Equal("1HGCM82633A004352", (string)job.vehicle.data.v_vin);
            Assert.Equal("NH731P", (string)job.vehicle.data.v_paint_codes.paint_cd1);
            Assert.Equal(0.05f, (float)job.tax_tow_rt);
            Assert.Equal(0f, (float)job.tax_str_rt);
            Assert.Equal(52.0, (double)job.rate_lab);
            Assert.Equal(38.0, (double)job.rate_mapa);
            Assert.Equal(0.05f, (float)job.tax_shop_mat_rt);
            Assert.Equal(260.0, (double)job.cieca_stl.data[0].t_amt);
            Assert.Equal(1234.56m, (decimal)job.clm_total);
            Assert.Equal(0.07f, (float)job.parts_tax_rates.PAN.prt_tax_rt);
            Assert.Equal(2, job.joblines.data.Count);
            Assert.Equal("REMOVE / REPLACE", (string)job.joblines.data[0].op_code_desc);
            Assert.Null(job.joblines.data[1].op_code_desc);
        }

        [Fact]
        public void LabourRatesAreFiledByEstimatingSystem()
        {
            dynamic mitchell = CIECAEstimateImport.DecodeEstimate(EnvPath, SourceSystem.Mitchell);
            dynamic audatex = CIECAEstimateImport.DecodeEstimate(EnvPath, SourceSystem.Audatex);

            // From LA1 61.0 and LA3 73.0, a Mitchell estimate is expected to give rate_la1 and
            // rate_laa, and an Audatex one rate_laa and rate_la3.
            Assert.Equal(61.0, (double)mitchell.rate_la1);
            Assert.Equal(73.0, (double)mitchell.rate_laa);
            Assert.Equal(61.0, (double)audatex.rate_laa);
            Assert.Equal(73.0, (double)audatex.rate_la3);
        }

        public void Dispose()
        {
            // Deletes files in the parent whose names start with the folder's name, then the
            // folder itself.
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(folder), Path.GetFileName(folder) + "*"))
            {
                File.Delete(file);
            }
            Directory.Delete(folder, true);
        }
    }
}
