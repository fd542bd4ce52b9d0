// Stand-in for the DotNetDBF package (not served here): reads dBASE tables through NetTopologySuite's DbfReader.
using NetTopologySuite.IO.Esri.Dbf;
using System;
using System.IO;
using System.Linq;

namespace DotNetDBF
{
    public class DBFReader : IDisposable
    {
        private readonly DbfReader reader;
        private string[] selectFields;

        public DBFReader(Stream stream)
        {
            reader = new DbfReader(stream);
            selectFields = reader.Fields.Select(f => f.Name).ToArray();
        }

        public int RecordCount => reader.RecordCount;

        public void SetSelectFields(params string[] fields)
        {
            selectFields = fields;
        }

        public object[] NextRecord()
        {
            if (!reader.Read())
            {
                return null;
            }

            return selectFields.Select(name => Read(reader.Fields[name])).ToArray();
        }

        private static object Read(NetTopologySuite.IO.Esri.Dbf.Fields.DbfField field)
        {
            return field?.Value is string s ? s.Trim() : field?.Value;
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
