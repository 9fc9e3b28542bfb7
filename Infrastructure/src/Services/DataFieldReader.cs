/*
 * Reads the limits of the settings a dialog checks from DataFields.xml beside the program: one
 * Module element per device kind, one Field element per setting with its absolute minimum and
 * maximum as attributes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Infrastructure.Services
{
    /// <summary>
    /// Which limit of a field to read; the name is the attribute's name in the file.
    /// </summary>
    public enum FieldsScop
    {
        AbsoluteMin,
        AbsoluteMax
    }

    public static class DataFieldReader
    {
        private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFields.xml");

        /// <summary>
        /// A missing module, field or limit throws, so a dialog never checks against a made-up
        /// limit.
        /// </summary>
        public static double GetXmlData(string module, FieldsScop scop, string field)
        {
            var element = XDocument.Load(FilePath).Root.Elements("Module")
                .First(m => (string)m.Attribute("Name") == module).Elements("Field")
                .First(f => (string)f.Attribute("Name") == field);
            return double.Parse(element.Attribute(scop.ToString()).Value, CultureInfo.InvariantCulture);
        }
    }
}
