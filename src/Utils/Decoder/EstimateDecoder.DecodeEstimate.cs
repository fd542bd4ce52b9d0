/*
 * Builds one estimate as a dynamic JSON object from the file path it is given. The id comes from
 * the file name, and a fixed sequence of parsers then fills in the rest. Each parser receives the
 * same object by reference, along with the file's directory.
 */
using System.IO;

using DotNetDBF;

using Firebase.Auth;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Windows;
using Microsoft.Win32;

using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using ToastNotifications.Messages;

namespace BodyshopPartner.Utils.Decoder
{
    partial class EstimateDecoder
    {

        
        public EstimateDecoder()
        {
        }
        public static partial class CIECAEstimateImport
        {



            public static dynamic DecodeEstimate(string FilePath, SourceSystem _source = SourceSystem.Mitchell)
            {

                dynamic ret;
                ret = new JObject();

                // The id is the file name without its extension, so "C:\est\ABC.env" gives "ABC".
                // It is set before any parser receives the object.
                ret.ciecaid = System.IO.Path.GetFileNameWithoutExtension(FilePath);

                // For a bare file name, GetDirectoryName returns an empty string, so FileDir
                // becomes just "\\".
                string FileDir = System.IO.Path.GetDirectoryName(FilePath) + "\\";
                ParseAd1File(ref ret, FileDir);
                ParseAd2File(ref ret, FileDir);
                ParseVehFile(ref ret, FileDir);
                ParsePfhFile(ref ret, FileDir);
                // Only the PFL parser is given the source system, which defaults to Mitchell.
                ParsePflFile(ref ret, FileDir, _source);
                ParsePfmFile(ref ret, FileDir);
                ParseStlFile(ref ret, FileDir);
                ParseTtlFile(ref ret, FileDir);
                ParseLinFile(ref ret, FileDir);
                ParsePfpFile(ref ret, FileDir);


                return ret;
            }
        }


    }
}
