/*
 * Reads labour rates from an estimate's .pfl dBASE file, found at RootFilePath plus the estimate's
 * ciecaid, and copies each rate onto the matching rate_* field of the dynamic estimate object j.
 * Each record's type code picks the target field. The source system only changes where LA1 and LA3
 * rates go. An IOException when opening or reading the file triggers a fixed-delay retry loop, and
 * any other exception reaches the caller.
 */
using DotNetDBF;
using NLog;
using System.IO;
using System.Threading;

namespace BodyshopPartner.Utils.Decoder
{
    partial class EstimateDecoder
    {
        public static partial class CIECAEstimateImport
        {
            public static void ParsePflFile(ref dynamic j, string RootFilePath, SourceSystem _source = SourceSystem.Mitchell)
            {
                // With a blank ciecaid no file name can be built, so j is returned unchanged.
                if (string.IsNullOrWhiteSpace(j.ciecaid.Value))
                {
                    return;
                }

                logger.Trace("Parsing PFl at: {0}{1}", RootFilePath, j.ciecaid.Value);

                // Allows 11 attempts 3 seconds apart. If all of them throw IOException the loop
                // ends quietly, with no rates set and only trace-level logging.
                int retries = 0;
                while (retries < 11)
                {
                    try
                    {
                        // The path is joined by plain concatenation, so RootFilePath must end with
                        // a directory separator. FileShare.ReadWrite lets the file open while
                        // another process still holds it for writing.
                        using (Stream stream = File.Open(RootFilePath + j.ciecaid.Value + ".pfl", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            DBFReader reader = new DBFReader(stream);
                            // The code reads index 0 as the type code and index 2 as the rate from
                            // each record.
                            reader.SetSelectFields("LBR_TYPE", "LBR_DESC",
                            "LBR_RATE", "LBR_TAX_IN", "LBR_TAXP",
                            "LBR_ADJP", "LBR_TX_TY1", "LBR_TX_IN1",
                            "LBR_TX_TY2", "LBR_TX_IN2", "LBR_TX_TY3",
                            "LBR_TX_IN3", "LBR_TX_TY4", "LBR_TX_IN4",
                            "LBR_TX_TY5", "LBR_TX_IN5");
                            // The loop runs RecordCount times, and each NextRecord call moves the
                            // reader forward one record.
                            for (int i = 0; i < reader.RecordCount; i++)
                            {
                                object[] recordObjects = reader.NextRecord();
                                // Check by 3 letter abbreviation, not labour description as alot of jobs have different descriptions
                                switch (recordObjects[0].ToString())
                                {
                                    //Body
                                    case "LAB":
                                        // Inside this switch, continue jumps to the next record of
                                        // the for loop, not out of the switch.
                                        j.rate_lab = recordObjects[2]; continue;
                                    //Bumper
                                    case "LAD":
                                        j.rate_lad = recordObjects[2]; continue;

                                    //Structural,Structural Analysis,Setup,Set Up,Pulling,Measure
                                    case "LAS":
                                        j.rate_las = recordObjects[2]; continue;

                                    //Refinish,Refinishing,Repaint,Repainting
                                    case "LAR":
                                        j.rate_lar = recordObjects[2]; continue;

                                    //Mechanical,Mechanical Rpr,Mechanical Repair,Mechanical Repairs,M Repairs,M Rpr,Mech Rpr,Mech Repair,Mech Repairs
                                    case "LAE":
                                        j.rate_lae = recordObjects[2]; continue;

                                    //Glass,Glasswork/Convertible top
                                    case "LAG":
                                        j.rate_lag = recordObjects[2]; continue;

                                    //Frame
                                    case "LAF":
                                        j.rate_laf = recordObjects[2]; continue;

                                    //Misc
                                    case "LAM":
                                        j.rate_lam = recordObjects[2]; continue;

                                    //Underhood
                                    case "LAU":
                                        j.rate_lau = recordObjects[2]; continue;

                                    //Body
                                    case "LA1":
                                        // LA1 is routed by source: an Audatex file puts its LA1
                                        // rate into rate_laa, while Mitchell and others use
                                        // rate_la1.
                                        if (_source == SourceSystem.Audatex)
                                            j.rate_laa = recordObjects[2];
                                        else
                                            j.rate_la1 = recordObjects[2];
                                        continue;
                                    //OTH
                                    case "LA2":
                                        j.rate_la2 = recordObjects[2]; continue;
                                    //GLS
                                    case "LA3":
                                        // LA3 is the mirror case: a Mitchell file (the default
                                        // source) sends LA3 to rate_laa, and other sources use
                                        // rate_la3.
                                        if (_source == SourceSystem.Mitchell)
                                            j.rate_laa = recordObjects[2];
                                        else
                                            j.rate_la3 = recordObjects[2];
                                        continue;
                                    //REF
                                    case "LA4":
                                        j.rate_la4 = recordObjects[2]; continue;
                                    default:
                                        // An unknown code is logged with its rate and skipped, and
                                        // the loop goes on to the next record.
                                        logger.Error("Unknown type value present in PFL file. {0}:{1}", recordObjects[0].ToString(), recordObjects[2]);
                                        break;
                                }

                            }
                            reader.Dispose();
                            // Leaving the while loop here ends the retries once all records are
                            // read.
                            break;
                        }
                    } catch (IOException ex) {
                        // Only IOException is retried, and each failure uses up one of the 11
                        // attempts.
                        logger.Trace(ex, "Unable to open PFl file. Retrying. ");
                        retries++;
                        Thread.Sleep(3000);
                    }
                }

            }
        }
    }
}
